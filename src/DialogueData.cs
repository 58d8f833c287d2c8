/*
 * An asset describing one dialogue node: its text lines, options that each link to another
 * DialogueData, a journal entry and weak-point indices it reveals, and voice pitch values. Because
 * options point at other assets, the nodes form a branching graph.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Dialogue", menuName = "Dialogue")]
public class DialogueData : ScriptableObject
{
    /// <summary>
    /// TextArea only changes how the inspector edits these strings.
    /// </summary>
    [SerializeField][TextArea] private string[] dialogue;
    [SerializeField] private Option[] options;
    [SerializeField] private MonsterJournal discover;
    [SerializeField] private int[] weakPointDiscover;
    [SerializeField] private float pitch = 1f;
    [SerializeField] private float pitchVariation = 0.05f;
    public string[] Dialogue { get => dialogue; }
    public Option[] Options { get => options; }
    public MonsterJournal Discover { get => discover; }
    public int[] WeakPointDiscover { get => weakPointDiscover; }

    public float Pitch => pitch;

    public float PitchVariation => pitchVariation;

    [System.Serializable]
    public struct Option
    {
        [SerializeField][TextArea] private string optionText;
        [SerializeField] private DialogueData optionData;
        /// <summary>
        /// Lets options be built in code as well as in the inspector.
        /// </summary>
        public Option(string optionText, DialogueData optionData)
        {
            this.optionText = optionText;
            this.optionData = optionData;
        }

        public string OptionText => optionText;
        public DialogueData OptionData => optionData;
    }
}
