using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Saved ints (first launch, stages won) kept in a file in Application.persistentDataPath; every set writes
/// the file at once.
/// </summary>
public static class SPlayerPrefs
{
    static Dictionary<string, int> values = new Dictionary<string, int>();

    static string FilePath => Path.Combine(Application.persistentDataPath, "SPlayerPrefs.txt");

    /// <summary>
    /// (Re)loads the saved values from the file; with no file there are none.
    /// </summary>
    public static void Init()
    {
        values.Clear();
        if (!File.Exists(FilePath)) return;
        foreach (string line in File.ReadAllLines(FilePath))
        {
            string[] kv = line.Split('=');
            values[kv[0]] = int.Parse(kv[1]);
        }
    }

    public static bool HasKey(string key) => values.ContainsKey(key);

    public static int GetInt(string key) => values.TryGetValue(key, out int value) ? value : 0;

    public static void SetInt(string key, int value)
    {
        values[key] = value;
        File.WriteAllLines(FilePath, values.Select(kv => kv.Key + "=" + kv.Value));
    }

    public static void SetBool(string key, bool value) => SetInt(key, value ? 1 : 0);
}
