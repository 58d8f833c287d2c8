using UnityEngine;

/// <summary>
/// Stops scaled time while a menu such as the journal is open and tells listeners, so bodies that
/// would still move (a monster's rigidbody) can hold.
/// </summary>
public class PauseManager : MonoBehaviour
{
    public static event System.Action OnPause;
    public static event System.Action OnResume;

    private bool paused;

    public void Pause()
    {
        if (!paused)
        {
            paused = true;
            Time.timeScale = 0f;
            OnPause?.Invoke();
        }
    }

    /// <summary>
    /// Does nothing unless paused: the journal resumes on Start, and OnResume there would restore
    /// a monster's kinematic state that OnPause never saved.
    /// </summary>
    public void Resume()
    {
        if (paused)
        {
            paused = false;
            Time.timeScale = 1f;
            OnResume?.Invoke();
        }
    }
}
