// Stand-in for DFGUI's dfGUIManager (the UI root the screens and popups are added to) and
// dfLanguageManager (the localised strings).
using System;
using System.Collections.Generic;
using UnityEngine;

public class dfGUIManager : MonoBehaviour
{
    /// <summary>Instantiates the prefab as the root's last child and returns its control.</summary>
    public dfControl AddPrefab(GameObject prefab)
    {
        return AddPrefabUnder(prefab, transform);
    }

    public void AddControl(dfControl control)
    {
        control.transform.SetParent(transform, false);
    }

    /// <summary>Screen pixels (origin bottom left) to GUI pixels (origin top left).</summary>
    public Vector2 ScreenToGui(Vector2 position)
    {
        return new Vector2(position.x, Screen.height - position.y);
    }

    internal static dfControl AddPrefabUnder(GameObject prefab, Transform parent)
    {
        var go = (GameObject)UnityEngine.Object.Instantiate(prefab);
        go.transform.SetParent(parent, false);
        return go.GetComponent<dfControl>();
    }
}

/// <summary>
/// Reads the shipped strings file, Assets/Resources/Localization/English.txt: one `KEY=value` a line
/// (the key is everything before the first '='; `\n` in a value is a line break; lines starting with
/// '#' and lines without '=' are skipped).
/// </summary>
public class dfLanguageManager : MonoBehaviour
{
    public const string StringsPath = "Localization/English";

    static TextAsset loaded;
    static Dictionary<string, string> strings = new Dictionary<string, string>();

    /// <summary>The string for the key, or the key itself when the file has none.</summary>
    public static string Localize(string key)
    {
        if (key == null) return null;
        var file = Resources.Load<TextAsset>(StringsPath);
        if (!ReferenceEquals(file, loaded)) { loaded = file; strings = Parse(file == null ? "" : file.text); }
        string value;
        return strings.TryGetValue(key, out value) ? value : key;
    }

    static Dictionary<string, string> Parse(string text)
    {
        var d = new Dictionary<string, string>();
        foreach (var raw in text.Split('\n'))
        {
            string line = raw.TrimEnd('\r');
            int eq = line.IndexOf('=');
            if (line.StartsWith("#") || eq <= 0) continue;
            d[line.Substring(0, eq)] = line.Substring(eq + 1).Replace("\\n", "\n");
        }
        return d;
    }
}
