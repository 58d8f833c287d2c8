using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class FramerateUI : MonoBehaviour
{
    Text text;
    float lastDelta;

    // Start is called before the first frame update
    void Start()
    {
        text = this.GetComponent<UnityEngine.UI.Text>();
    }

    // Update is called once per frame
    void Update()
    {
        // Unscaled times ignore timeScale; 0.016 and 0.017 average 0.0165, shown as 60.6.
        text.text = (1/((lastDelta+Time.unscaledDeltaTime)/2)).ToString("#.#");
        lastDelta = Time.unscaledDeltaTime;
    }
}
