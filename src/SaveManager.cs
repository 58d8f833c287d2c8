using System.IO;
using UnityEngine;

/// <summary>
/// Keeps each save slot as a JSON file under the persistent data path.
/// </summary>
public static class SaveManager
{
    private static string PathOf(SaveType type) => Path.Combine(Application.persistentDataPath, type + ".json");

    /// <summary>
    /// Returns default(T) when nothing is saved in the slot.
    /// </summary>
    public static T LoadObject<T>(SaveType type)
    {
        string path = PathOf(type);
        return File.Exists(path) ? JsonUtility.FromJson<T>(File.ReadAllText(path)) : default;
    }

    public static void SaveObject<T>(T data, SaveType type)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(PathOf(type), JsonUtility.ToJson(data));
    }
}
