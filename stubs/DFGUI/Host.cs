// Stand-in for DFGUI's input side: what the host (the start's `screen`, `click`, `type` commands and
// the tests) does with the mouse and keyboard on the DFGUI controls.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public static class dfHost
{
    /// <summary>Every shown control, in drawing order (later is above).</summary>
    static List<dfControl> VisibleControls()
    {
        var list = new List<dfControl>();
        foreach (var root in Engine.Roots().ToList()) Collect(root.transform, list);
        return list;
    }

    static void Collect(Transform t, List<dfControl> list)
    {
        if (!t.gameObject.activeInHierarchy) return;
        var c = t.GetComponent<dfControl>();
        if (c != null && !c.IsVisible) return;
        if (c != null) list.Add(c);
        for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), list);
    }

    /// <summary>One line a shown control: indented by depth, type, name, and its text or value.</summary>
    public static string Screen()
    {
        var sb = new StringBuilder();
        foreach (var c in VisibleControls())
        {
            int depth = 0;
            for (var p = c.transform.parent; p != null; p = p.parent) depth++;
            string text = c.HostText();
            sb.Append(' ', depth * 2).Append(c.GetType().Name).Append(' ').Append(c.name);
            if (!Enabled(c)) sb.Append(" (disabled)");
            if (text != null) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            sb.AppendLine();
        }
        return sb.ToString();
    }

    /// <summary>The top-most shown control with that object name (a clone's "(Clone)" may be left out),
    /// else the top-most one showing that text (a list row's label, say).</summary>
    public static dfControl Find(string name)
    {
        var shown = VisibleControls();
        return shown.LastOrDefault(c => c.name == name || c.name == name + "(Clone)") ?? shown.LastOrDefault(c => c.HostText() == name);
    }

    /// <summary>Clicks the named control: MouseDown, MouseUp, Click and the OnClick message. False when
    /// there is no such shown control or it is disabled.</summary>
    public static bool Click(string name)
    {
        var c = Find(name);
        if (c == null || !Enabled(c)) return false;
        c.RaiseClick();
        return true;
    }

    /// <summary>Holds the mouse button down on the named control (down) or lets it go; false as for Click.</summary>
    public static bool Press(string name, bool down)
    {
        var c = Find(name);
        if (c == null || !Enabled(c)) return false;
        c.RaisePress(down);
        return true;
    }

    /// <summary>Types the text into the named textbox (replacing its text; MaxLength holds).</summary>
    public static bool Type(string name, string text)
    {
        var box = VisibleControls().OfType<dfTextbox>().LastOrDefault(c => c.name == name || c.name == name + "(Clone)");
        if (box == null || !Enabled(box)) return false;
        box.Text = text;
        return true;
    }

    static bool Enabled(dfControl c)
    {
        for (Transform t = c.transform; t != null; t = t.parent)
        {
            var p = t.GetComponent<dfControl>();
            if (p != null && !p.IsEnabled) return false;
        }
        return true;
    }
}
