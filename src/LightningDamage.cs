/*
 * Hazard that rides the ocean surface each frame while damaging is on, and on trigger contact
 * deals lightning damage to an IDamageable and plays an impact particle.
 */
using UnityEngine;

public class LightningDamage : MonoBehaviour
{
    [SerializeField] private ParticleGroup particle;
    [SerializeField] private float damage = 25f;

    private bool damages = true;

    public bool Damages { set => damages = value; }

    private void Update()
    {
        if (damages)
            transform.position = new Vector3(transform.position.x, Ocean.Instance.GetHeightAtPos(transform.position), transform.position.z);
    }

    private void OnTriggerEnter(Collider other)
    {
        // The damageable is looked up on the collider's attached rigidbody; a collider without
        // one, such as static scenery, is not hurt.
        if (damages && other.attachedRigidbody != null && other.attachedRigidbody.transform.TryGetComponent(out IDamageable damageable))
        {
            // The particle moves up to this object's parent, so it no longer follows this object
            // and is not destroyed with it; OnDestroy removes it for that reason.
            particle.transform.parent = transform.parent;
            particle.transform.position = transform.position;
            particle.Play();

            damageable.TakeDamage(new DamageData(DamageType.Lightning, damage, Vector3.down, transform.position, other, transform));
        }
    }

    private void OnDestroy()
    {
        if (particle != null)
            Destroy(particle.gameObject);
    }
}
