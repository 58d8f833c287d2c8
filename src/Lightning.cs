/*
 * Pooled lightning flash: Initialise turns the object about the vertical axis to face away from a
 * point and starts a coroutine. That coroutine stamps the spawn time into both materials, fades
 * the light, plays thunder after a delay and returns the object to the pool recorded by OnPush.
 */
using System.Collections;
using UnityEngine;

public class Lightning : MonoBehaviour, IGeneralPoolable
{
    [SerializeField] private OneShotData audioData;

    [SerializeField] private float duration = 0.1f;
    [SerializeField] private float thunderDelay = 0.1f;
    [SerializeField] private Light lightningLight;
    [SerializeField] private float lightIntensity = 3f;
    [SerializeField] private MeshRenderer cloud;

    private static readonly int SpawnTime = Shader.PropertyToID("_SpawnTime");

    private Pool<GameObject> pool;

    public void Initialise(Vector3 lookAt)
    {
        Vector3 direction = transform.position - lookAt;
        transform.eulerAngles = new Vector3(0f, Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg, 0f);

        StartCoroutine(Hide());
    }

    private IEnumerator Hide()
    {
        GetComponent<MeshRenderer>().material.SetFloat(SpawnTime, Time.time);
        cloud.material.SetFloat(SpawnTime, Time.time);

        float t = 0f;

        while (t <= 1f)
        {
            // With duration 0.1 the light reaches zero in about 0.1 s, whatever the frame rate.
            t += Time.deltaTime / duration;
            lightningLight.intensity = Mathf.Lerp(lightIntensity, 0f, t);
            yield return null;
        }

        yield return new WaitForSeconds(thunderDelay);
        AudioPool.Instance.PopOneShot().PlayOneShot(audioData, transform.position);

        // OnPush must already have run so that pool is set.
        pool.Push(gameObject);
        gameObject.SetActive(false);
    }

    public void OnPush(Pool<GameObject> pool)
    {
        this.pool = pool;
    }

    public void OnPop()
    {
        
    }
}
