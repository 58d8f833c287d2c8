/*
 * Survives scene changes and, whenever a scene-index asset changes, plays a loading sequence. It
 * fades the overlay in, loads the scene asynchronously while filling a bar, waits for any key or
 * the gamepad A button, then fades out. Start switches to the scene at build index 1.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class LoadingScreen : MonoBehaviour
{
    private const int LOADING_SCENE = 1;

    [SerializeField] private IntegerSO loadScene;

    [SerializeField] private Color fillCol = new Color(1,0,0);
    [SerializeField] private CanvasGroup loadingSceneGroup;
    [SerializeField] private Slider loadingBar;
    [SerializeField] private Image fill;

    [Space]
    [SerializeField] private HintsUI hints;
    [SerializeField] private GameObject pressToContinue;

    private void Start()
    {
        DontDestroyOnLoad(gameObject);

        loadScene.ChangedByAmount += _ =>
        {
            StartCoroutine(StartLoading(loadScene.Value));
        };

        SceneManager.LoadScene(LOADING_SCENE);
    }

    IEnumerator StartLoading(int scene)
    {
        pressToContinue.SetActive(false);
        hints.NewHint();

        // Time is frozen during the load, so the fade-in counts unscaled time and lasts about one
        // second.
        Time.timeScale = 0;
        loadingBar.value = 0;

        float t = 0;
        while (t <= 1)
        {
            t += Time.unscaledDeltaTime;
            loadingSceneGroup.alpha = t;
            yield return null;
        }

        var operation = SceneManager.LoadSceneAsync(scene);

        while (!operation.isDone)
        {
            // Async progress stops at 0.9 until activation, so the division maps 0.45 to a
            // half-full bar and 0.9 to a full one.
            loadingBar.value = operation.progress / 0.9f;
            yield return null;
        }

        Time.timeScale = 0;
        pressToContinue.SetActive(true);

        t = 0;
        var init = fill.color;
        // With no keyboard, only the gamepad A button ends the wait. Meanwhile the fill colour
        // drifts toward fillCol.
        while (Keyboard.current == null || Keyboard.current.anyKey.wasPressedThisFrame == false)
        {
            if (Gamepad.current != null &&
                Gamepad.current.aButton.wasPressedThisFrame)
            {
                break;
            }

            t += Time.unscaledDeltaTime;
            fill.color = Color.Lerp(init, fillCol, t);
            yield return null;
        }

        pressToContinue.SetActive(false);
        Time.timeScale = 1;

        t = 0;
        while (t <= 1)
        {
            // Time is running again here, so this fade-out uses scaled time and also lasts about a
            // second.
            t += Time.deltaTime;
            loadingSceneGroup.alpha = 1 - t;
            yield return null;
        }

        fill.color = init;
    }
}
