/*
 * Builds a branching lightning bolt out of LineRenderer objects and flickers it out. Each segment
 * is drawn toward the ground and recursively takes child objects from the spawner that start at
 * its end point. Every segment shares the root's material, so the root's fade coroutine drives the
 * whole tree. When the fade ends, the light and every segment go back to the spawner and thunder
 * plays.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LineLightning : MonoBehaviour
{
    private static int colourID = Shader.PropertyToID("_Color");

    [SerializeField] private int minDepth = 3;
    [SerializeField] private int maxDepth = 6;

    [Space]
    [SerializeField] private float minVariation = 0.1f;
    [SerializeField] private float maxVariation = 0.4f;

    [Space]
    [SerializeField] private float minDistance = 0.4f;
    [SerializeField] private float maxDistance = 0.75f;

    [Space]
    [SerializeField] private int numberOfBranches = 2;
    [SerializeField] private float branchChance = 0.6f;

    [Space]
    [SerializeField] private float spawnIntensity = 3f;
    [SerializeField] private float fadeTime = 1f;
    [SerializeField] private float lightIntensity = 3f;
    [SerializeField] private float width = 2f;

    [Space]
    [SerializeField] private float segmentVariation = 10f;
    [SerializeField] private int maxSegments = 4;
    [SerializeField] private float segmentMult = 0.15f;

    [SerializeField] private OneShotData thunder;

    private LineRenderer lineRenderer;

    public void StartLightning(LightningSpawner spawner, Light lightningLight, int index)
    {
        lineRenderer = GetComponent<LineRenderer>();
        Material mat = lineRenderer.material;

        Initialise(0, mat, spawner);

        StartCoroutine(Hide(spawner, mat, lightningLight, index));
    }

    private void Initialise(int currentDepth, Material mat, LightningSpawner spawner)
    {
        if (lineRenderer == null)
            lineRenderer = GetComponent<LineRenderer>();

        lineRenderer.material = mat;
        DrawLightning(currentDepth, mat, spawner);
    }

    private void DrawLightning(int currentDepth, Material mat, LightningSpawner spawner)
    {
        // Down plus a random offset of length minVariation to maxVariation, so with defaults dir.y
        // lies between -1.4 and -0.6; maxVariation must stay below 1 to keep it negative for the
        // division below.
        Vector3 dir = (Vector3.down + Random.onUnitSphere * Random.Range(minVariation, maxVariation));

        Vector3 spawnPos = transform.position;
        // Distance along dir to the world plane y = 0: from height 50 with dir.y = -1 it is 50.
        float dist = -spawnPos.y / dir.y;
        Vector3 hitPos = spawnPos + dir * dist;

        Vector3 targetPos = Vector3.Lerp(spawnPos, hitPos, Random.Range(minDistance, maxDistance));

        bool isLeaf = true;

        // With segmentMult 0.15, a distance of 50 gives 7.5, clamped to 4 points; a distance of 10
        // gives 1.5, raised to 2.
        lineRenderer.positionCount = (int)Mathf.Clamp(segmentMult * dist, 2, maxSegments);

        Vector3[] linePoints = new Vector3[lineRenderer.positionCount];
        linePoints[0] = Vector3.zero;

        Vector3 localTargetPos = transform.InverseTransformPoint(targetPos);

        for (int i = 1; i < linePoints.Length - 1; i++)
        {
            float t = (float)i / (linePoints.Length - 1);

            linePoints[i] = localTargetPos * t + Random.insideUnitSphere * segmentVariation;
        }
        linePoints[linePoints.Length - 1] = localTargetPos;

        lineRenderer.SetPositions(linePoints);

        if (currentDepth < maxDepth)
        {
            for (int i = 0; i < numberOfBranches; i++)
            {
                // Below minDepth every branch is made, from there up to maxDepth each has
                // branchChance, and at maxDepth none are made; with the defaults, depths 0 to 2
                // always split in two.
                if (currentDepth < minDepth || Random.value < branchChance)
                {
                    CreateBranch(targetPos, currentDepth, mat, spawner);
                    isLeaf = false;
                }
            }
        }

        // Only a segment with no children tapers to zero width, so a parent stays full width where
        // its branches start.
        lineRenderer.widthCurve = AnimationCurve.Linear(0f, width, 1f, isLeaf ? 0f : width);
    }

    private void CreateBranch(Vector3 pos, int currentDepth, Material mat, LightningSpawner spawner)
    {
        GameObject obj = spawner.GetLineLightning();
        obj.transform.parent = transform;
        obj.transform.position = pos;

        // Branches never pass through StartLightning, so Initialise fetches the LineRenderer
        // itself before the object is activated.
        obj.GetComponent<LineLightning>().Initialise(currentDepth + 1, mat, spawner);

        obj.SetActive(true);
    }

    private IEnumerator Hide(LightningSpawner spawner, Material mat, Light lightningLight, int index)
    {
        Color spawnColour = Color.white * spawnIntensity;
        mat.SetColor(colourID, spawnColour);

        float t = 0f;
        lightningLight.transform.parent = transform;
        // Subtracts half the height from every axis, so from (10, 60, 20) the light goes to (-20,
        // 30, -10).
        lightningLight.transform.position = transform.position - transform.position.y * Vector3.one / 2f;
        lightningLight.gameObject.SetActive(true);

        float seed = Random.Range(0, 100);

        while (t <= 1f)
        {
            t += Time.deltaTime / fadeTime;

            // Noise times 3, raised to the fourth power and clamped: noise 0.5 gives 5.06, clamped
            // to 1, while 0.2 gives 0.13, so the bolt mostly shines fully with sharp dips, all
            // scaled by the remaining 1 - t.
            float d = Mathf.PerlinNoise(seed, t*2) * 3f;
            d = d * d * d * d;
            d = Mathf.Clamp01(d) * (1f-t);

            spawner.ChangeLightSettings(new Vector3(transform.position.x, 100f, transform.position.z), d, index);

            mat.color = Color.Lerp(Color.clear, spawnColour, d);

            lightningLight.intensity = (lightIntensity * d);
            yield return null;
        }

        spawner.PushLight(lightningLight.gameObject);

        AudioPool.Instance.PopOneShot().PlayOneShot(thunder, transform.position);

        // Includes this root object, so the whole tree goes back to the spawner.
        foreach (var branch in GetComponentsInChildren<LineLightning>())
        {
            spawner.Push(branch.gameObject);
        }
    }
}
