/*
 * Writes a motion value into the red channel of the sprite's material colour, during either Update
 * or FixedUpdate as the fixedUpdate flag chooses. The value adds the sizes of the horizontal moves
 * to the signed vertical move since the last tick. It is scaled by mult and fades to nothing at
 * height or more from the ocean surface. Origin shifts are added to lastPos so they do not count
 * as motion.
 */
using UnityEngine;

public class WaveObject : MonoBehaviour, IOnOriginShift
{
    [SerializeField] private bool fixedUpdate;
    [SerializeField] private float mult = 1;
    [SerializeField] private float height = 10;

    private Vector3 lastPos = Vector2.zero;
    private Material mat;
    private static int colorID = Shader.PropertyToID("_Color");

    private void OnEnable()
    {
        OriginShifting.AddShift(this);
        lastPos = transform.position;
        // OnEnable runs before Start, so the material instance is fetched here if it is still
        // missing.
        if (mat == null)
        {
            mat = GetComponent<SpriteRenderer>().material;
        }
    }

    private void Start()
    {
        mat = GetComponent<SpriteRenderer>().material;
    }

    private void OnDisable()
    {
        OriginShifting.RemoveShift(this);
    }

    // Update is called once per frame
    void Update()
    {
        if (!fixedUpdate)
        {
            UpdateColor();
        }
    }

    private void FixedUpdate()
    {
        if (fixedUpdate)
        {
            UpdateColor();
        }
    }

    private void UpdateColor()
    {
        float height = Mathf.Abs(transform.position.y - Ocean.Instance.GetHeightAtPos(transform.position));
        // For example, with height 10, being 4 units from the surface gives alpha 0.6, and 10 or
        // more units gives 0.
        float alpha = Mathf.Clamp01(1 - height / this.height);
        Vector3 delta = transform.position - lastPos;
        delta *= mult * alpha;
        // A delta of (1, -0.5, 2) with mult 1 and alpha 1 gives red 1 + 2 - 0.5 = 2.5. Sinking
        // lowers the value and rising raises it.
        mat.SetColor(colorID, new Color(Mathf.Abs(delta.x) + Mathf.Abs(delta.z) + delta.y, 0, 0, 1));

        lastPos = transform.position;
    }

    public void OnShift(Vector3 offset, Vector3 worldOrigin)
    {
        lastPos += offset;
    }
}
