/*
 * Fills a dropdown with the screen's supported resolutions and selects the one matching the
 * current resolution. The stored index and the dropdown are kept in step. When the index changes,
 * the dropdown follows and the game switches to that resolution in fullscreen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResolutionDropdown : MonoBehaviour
{
    [SerializeField] IntegerSO resolutionIndex;

    private void Start()
    {
        Resolution[] resolutions = Screen.resolutions;
        Resolution current = Screen.currentResolution;
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();

        // If several entries share the current width and height, such as at different refresh
        // rates, the last one wins.
        for (int i = 0; i < resolutions.Length; i++)
        {
            if (current.width == resolutions[i].width && current.height == resolutions[i].height)
            {
                resolutionIndex.Value = i;
                GetComponent<Dropdown>().value = i;
            }
        }

        foreach(Resolution res in resolutions)
        {
            options.Add(new Dropdown.OptionData(res.ToString()));
        }

        GetComponent<Dropdown>().AddOptions(options);
        // Reapplied once the options exist, so the selection points at a filled entry.
        GetComponent<Dropdown>().value = resolutionIndex.Value;
        resolutionIndex.ChangedByAmount += UpdateResolution;
    }

    private void OnDestroy()
    {
        resolutionIndex.ChangedByAmount -= UpdateResolution;
    }

    public void UpdateResolution(int ignore)
    {
        GetComponent<Dropdown>().value = resolutionIndex.Value;
        Screen.SetResolution(Screen.resolutions[resolutionIndex.Value].width, Screen.resolutions[resolutionIndex.Value].height, true);
    }
}
