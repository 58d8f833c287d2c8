/*
 * Tracks registered beacons around the boat as a singleton. While the boat survives, each frame
 * places a pooled UI point per beacon by its boat-local position over RadarRange, and packs nearby
 * beacons into a vector array for the pulse material. Increment steps the zoom, widening
 * RadarRange.
 */
using System.Collections.Generic;
using UnityEngine;

public class Radar : MonoBehaviour
{
    public static Radar Instance { get { return instance; } }
    /// <summary>
    /// Example: range 100, RadarDistancePerLevel 0.5, zoomIndex 2 gives 100 + 2 × 1.5 × 100 = 400.
    /// </summary>
    public float RadarRange { get { return radarRange + zoomIndex * (1 + upgrades.RadarDistancePerLevel) * radarRange; } }

    private static Radar instance;

    [SerializeField] private float radarRange = 100;
    [SerializeField] private Material pulseMaterial;
    [SerializeField] private Transform boat;
    [Space]
    [SerializeField] private Camera radarCamera;
    [SerializeField] private Transform radarPointParent;
    [SerializeField] private GameObject radarPointPrefab;
    [SerializeField] private Upgrades upgrades;
    [SerializeField][Range(1, 2)] private float killDistance = 1.5f;
    [SerializeField] private MeshRenderer[] radarMaterials;

    private int zoomIndex;
    private List<Beacon> beacons = new List<Beacon>();
    private Dictionary<Beacon, RectTransform> radarPoints = new Dictionary<Beacon, RectTransform>();
    private GameObjectPool pointPool;

    private Vector4[] positions = new Vector4[8];
    private bool active = true;

    private int positionsID = Shader.PropertyToID("_Positions");

    private void Awake() 
    {
        instance = this;
        pointPool = new GameObjectPool(radarPointPrefab, radarPointParent, 5, 10);
        // After the boat is destroyed, updates stop and the points and pulse freeze in place.
        boat.GetComponent<PlayerBoatController>().OnBoatDestroy += delegate { active = false; };
        radarMaterials[zoomIndex].material.SetColor("_EmissionColor", Color.white);
    }

    private void Update() 
    {
        if (active) 
        {
            foreach(KeyValuePair<Beacon, RectTransform> query in radarPoints)
            {
                // Dividing by RadarRange puts the range edge at 1; boat-local x and z become
                // viewport x and y.
                Vector3 radarPos = boat.InverseTransformPoint(query.Key.transform.position) / RadarRange;
                query.Value.anchoredPosition = radarCamera.ViewportToScreenPoint(new Vector3(radarPos.x, radarPos.z, 0));
            }

            int index = 0, resIndex = 0;
            while (index < beacons.Count && resIndex < positions.Length)
            {
                Vector3 radarPos = boat.InverseTransformPoint(beacons[index].transform.position) / RadarRange;
                // Keeps a square of half-width killDistance in range units; each entry holds x, z
                // and the red and green of the beacon's colour.
                if (Mathf.Abs(radarPos.x) < killDistance && Mathf.Abs(radarPos.z) < killDistance)
                {
                    positions[resIndex++] = new Vector4(radarPos.x, radarPos.z, beacons[index].Colour.r, beacons[index].Colour.g);
                }

                index++;
            }

            // Zeroing the rest clears entries left from the previous frame.
            while (resIndex < positions.Length) 
            {
                positions[resIndex++] = Vector4.zero;
            }

            pulseMaterial.SetVectorArray(positionsID, positions);
        }
    }

    public void Increment()
    {
        radarMaterials[zoomIndex].material.SetColor("_EmissionColor", Color.black);
        // Cycles through RadarDistanceLevel + 1 steps; at level 2 the indices run 0, 1, 2, 0, so
        // radarMaterials needs that many entries.
        zoomIndex = (zoomIndex + 1) % (upgrades.RadarDistanceLevel + 1);
        radarMaterials[zoomIndex].material.SetColor("_EmissionColor", Color.white);
    }

    public void AddBeacon(Beacon beacon) 
    {
        beacons.Add(beacon);
        radarPoints.Add(beacon, pointPool.Pop().GetComponent<RectTransform>());
    }

    public void RemoveBeacon(Beacon beacon)
    {
        // Expects a beacon given to AddBeacon; its point goes back to the pool.
        if (radarPoints[beacon] != null) 
        {
            beacons.Remove(beacon);
            pointPool.Push(radarPoints[beacon].gameObject);
            radarPoints.Remove(beacon);
        }
    }
}
