/*
 * Runs NPC conversations in a panel. StartDialogue freezes the camera, frees the cursor and starts
 * a coroutine that types each line one character at a time with voice blips, then waits for a key
 * press between lines. After the last line it can mark a journal entry and some of its weak points
 * as discovered, then fills the panel with option buttons drawn from a pool. Picking an option
 * either restarts the flow with the chosen follow-up dialogue or, for null, closes the panel and
 * restores the cursor and camera.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UI = UnityEngine.UI;

public class DialogueManager : MonoBehaviour
{
    private static DialogueManager instance;

    [SerializeField] private UI.Text nameText;
    [SerializeField] private UI.Text dialogueText;
    [SerializeField] private GameObject optionPrefab;
    [SerializeField] private Transform optionParent;

    [Space]
    [SerializeField] private PlayerCamera cam;

    [Space]
    [SerializeField] private float minPause = 0.05f;
    [SerializeField] private float maxPause = 0.15f;
    [SerializeField] private int charactersTillVoice = 4;
    [Space]
    [SerializeField] private AudioClip[] clips;
    [SerializeField] private AudioSource source;

    private GameObjectPool optionPool;
    private GameObject[] activeOptions;

    private DialogueInteraction interaction;

    /// <summary>
    /// Update sets this and only the typing coroutine clears it, so a press is held until it is
    /// used and is not lost between frames.
    /// </summary>
    private bool keyDown;

    public static DialogueManager Instance => instance;
    public DialogueInteraction Interaction => interaction;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        // Any keyboard key, or the gamepad A button, skips the typing or moves to the next line.
        keyDown |= (Keyboard.current != null && Keyboard.current.anyKey.wasPressedThisFrame) ||
            (Gamepad.current != null && Gamepad.current.aButton.wasPressedThisFrame);
    }

    public void StartDialogue(DialogueData dialogue, DialogueInteraction interaction, string npcName)
    {
        nameText.text = npcName;
        this.interaction = interaction;

        cam.enabled = false;

        // The pool is built on the first conversation. Options left from the previous dialogue go
        // back to it before new ones are drawn.
        if (optionPool == null)
        {
            optionPool = new GameObjectPool(optionPrefab, optionParent, 4, 4);
        }
        if (activeOptions != null)
        {
            for (int i = 0; i < activeOptions.Length; i++)
            {
                optionPool.Push(activeOptions[i]);
            }
            activeOptions = null;
        }

        transform.GetChild(0).gameObject.SetActive(true);

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // A new talk replaces the typing of the one before.
        StopAllCoroutines();
        StartCoroutine(SayDialogue(dialogue));
    }

    IEnumerator SayDialogue(DialogueData dialogue)
    {
        source.pitch = dialogue.Pitch;

        StringBuilder builder = new StringBuilder();

        int currentIndex = 0;
        while (currentIndex < dialogue.Dialogue.Length)
        {
            // Waits a frame and then clears the latch, so the press that started this line or
            // closed the last one does not skip it at once.
            yield return null;

            keyDown = false;
            int charsSinceVoice = 0;

            for (int i = 0; i < dialogue.Dialogue[currentIndex].Length; i++)
            {
                // With charactersTillVoice 4, a clip plays on characters 4, 8, 12 and so on, each
                // at a jittered pitch. The count restarts on every line.
                if (++charsSinceVoice >= charactersTillVoice)
                {
                    charsSinceVoice = 0;
                    source.pitch = dialogue.Pitch + Random.Range(-dialogue.PitchVariation, dialogue.PitchVariation);
                    source.PlayOneShot(clips.GetRandom(), Random.Range(0.7f, 1f));
                }

                builder.Append(dialogue.Dialogue[currentIndex][i]);
                dialogueText.text = builder.ToString();

                if (keyDown)
                {
                    keyDown = false;
                    // Skipping leaves the typing loop, and the whole line is written just below.
                    break;
                }

                yield return new WaitForSeconds(Random.Range(minPause, maxPause));
            }

            dialogueText.text = dialogue.Dialogue[currentIndex++];
            builder.Clear();

            while (!keyDown)
            {
                yield return null;
            }
        }

        if (dialogue.Discover != null)
        {
            dialogue.Discover.Discover();

            foreach (var index in dialogue.WeakPointDiscover)
            {
                dialogue.Discover.DiscoverWeakPoint(index);
            }
        }

        // Options only appear once every line has been read.
        activeOptions = new GameObject[dialogue.Options.Length];
        for (int i = 0; i < dialogue.Options.Length; i++)
        {
            activeOptions[i] = optionPool.Pop();
            activeOptions[i].GetComponent<DialogueOption>().ShowOption(this, dialogue.Options[i]);
        }
    }

    public void EndDialogue()
    {
        // Clearing the interaction first means End does not call interaction.EndDialogue.
        interaction = null;
        End();
    }

    private void End()
    {
        if (interaction != null)
        {
            interaction.EndDialogue();
            interaction = null;
        }

        StopAllCoroutines();
        transform.GetChild(0).gameObject.SetActive(false);

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        cam.enabled = true;
    }

    public void SelectedOption(DialogueData dialogue)
    {
        // A null follow-up ends the talk. Otherwise the chosen dialogue replays through
        // StartDialogue with the same interaction and name.
        if (dialogue == null)
        {
            End();
            return;
        }

        StartDialogue(dialogue, interaction, nameText.text);
    }
}
