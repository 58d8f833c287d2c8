/*
 * Plays or stops one particle system through the ITurtleEnable switch; the getter returns the last
 * value set, not whether particles are playing.
 */
using UnityEngine;

public class TurtleEnableParticles : MonoBehaviour,ITurtleEnable
{
    [SerializeField] private ParticleSystem ps;
    private bool isEnabled;

    public bool Enabled
    {
        get => isEnabled;
        set
        {
            if (value)
                ps.Play();
            else
                ps.Stop();
            isEnabled = value;
        }
    }
}
