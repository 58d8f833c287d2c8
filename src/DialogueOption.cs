/*
 * One option button: ShowOption sets its label and stores the manager and the follow-up dialogue,
 * and Select passes that dialogue back, where null ends the talk.
 */
using UnityEngine;
using UI = UnityEngine.UI;

public class DialogueOption : MonoBehaviour
{
    [SerializeField] private UI.Text text;

    private DialogueData dialogue;
    private DialogueManager manager;

    public DialogueData Dialogue => dialogue;

    public void ShowOption(DialogueManager manager, DialogueData.Option option)
    {
        this.manager = manager;

        text.text = option.OptionText;
        dialogue = option.OptionData;
    }

    public void Select()
    {
        manager.SelectedOption(Dialogue);
    }
}
