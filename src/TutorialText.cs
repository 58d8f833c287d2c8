/*
 * Runs the tutorial group picked by the stored index, one tutorial at a time: each trigger shows
 * that tutorial's text, and its finish clears the text and arms the next trigger. Shown hints are
 * appended to a history text. An index past the last group runs nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialText : MonoBehaviour
{
    [SerializeField] private IntegerSO tutorialIndex;
    [SerializeField] private TutorialGroup[] tutorials;
    [Space]
    [SerializeField] private Text text;
    [SerializeField] private GameObject image;
    [SerializeField] private Text hintHistory;

    private void Start()
    {
        if(tutorialIndex.Value < tutorials.Length)
            tutorials[tutorialIndex.Value].Start(this);
    }

    public void SetText(string t) 
    {
        // An empty string hides the hint image and leaves the history untouched.
        image.SetActive(t != string.Empty);
        text.text = t;

        if (t != string.Empty)
        {
            hintHistory.text += "\n-" + t;
        }
    }

    [System.Serializable]
    private class TutorialGroup 
    {
        [SerializeField] private Tutorial[] tutorials;

        private int index;

        private TutorialText text;

        public void Start(TutorialText text) 
        {
            this.text = text;
            // Only the current tutorial's trigger is subscribed; its finish is hooked only after
            // it triggers.
            tutorials[index].GetTriggerAction += OnTrigger;            
        }

        private void OnTrigger() 
        {
            text.SetText(tutorials[index].text);
            tutorials[index].GetTriggerAction -= OnTrigger;
            tutorials[index].GetFinishAction += OnFinish;
        }

        private void OnFinish()
        {
            text.SetText("");
            // The post-increment unsubscribes from the finished tutorial before index moves on;
            // after the last one no handler remains.
            tutorials[index++].GetFinishAction -= OnFinish;

            if (index < tutorials.Length)
                tutorials[index].GetTriggerAction += OnTrigger;
        }
    }

    [System.Serializable]
    private struct Tutorial
    {
        public string text;
        [SerializeField] private GameObject trigger;
        [SerializeField] private GameObject finish;

        /// <summary>
        /// Each access looks up the component again; += reads the delegate, combines it and writes
        /// it back through these accessors.
        /// </summary>
        public System.Action GetTriggerAction 
        {
            get { return trigger.GetComponent<ITutorialTrigger>().OnTriggerAction; }
            set { trigger.GetComponent<ITutorialTrigger>().OnTriggerAction = value; }
        }

        public System.Action GetFinishAction
        {
            get { return finish.GetComponent<ITutorialFinish>().OnFinishAction; }
            set { finish.GetComponent<ITutorialFinish>().OnFinishAction = value; }
        }
    }
}
