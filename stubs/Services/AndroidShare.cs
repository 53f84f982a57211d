// Stand-in for the Android share plug-in: hands the text to the platform's share sheet (here, the log).
using UnityEngine;

public static class AndroidShare
{
    public static void CallShare(string headline, string subject, string text)
    {
        Debug.Log("Share [" + headline + "] " + subject + ": " + text);
    }
}
