// Stand-in for the DebugConsole asset: an on-screen log console that Toggle shows or hides.
using UnityEngine;

public class DebugConsole
{
    public static readonly DebugConsole instance = new DebugConsole();
    public bool visible;

    public void Toggle()
    {
        visible = !visible;
        Debug.Log("DebugConsole " + (visible ? "shown" : "hidden"));
    }
}
