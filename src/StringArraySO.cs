using UnityEngine;

/// <summary>
/// A list of texts, such as one set of loading hints.
/// </summary>
[CreateAssetMenu(fileName = "Strings", menuName = "Variables/String Array")]
public class StringArraySO : ScriptableObject
{
    [SerializeField, TextArea] private string[] strings;

    public int Length => strings.Length;

    public string Get(int index) => strings[index];
}
