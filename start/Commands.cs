// The start's typed commands.
using System;
using UnityEngine;

static class Commands
{
    /// <summary>Runs one typed command; false on quit.</summary>
    public static bool Run(string line, ref float waitUntil)
    {
        var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return true;
        string arg = parts.Length > 1 ? parts[1] : "";
        switch (parts[0])
        {
            case "quit":
                return false;
            case "wait":
                waitUntil = Time.time + float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture);
                break;
            case "screen":
                Console.Write(dfHost.Screen());
                foreach (var drawn in GUI.drawn) Console.WriteLine(drawn);
                break;
            case "click":
                if (GUI.drawn.Contains("[button] " + arg)) GUI.Press(arg);
                else if (!dfHost.Click(arg)) Console.WriteLine("no shown, enabled control " + arg);
                break;
            case "press":
                var pr = arg.Split(' ');
                if (!dfHost.Press(pr[0], pr.Length < 2 || pr[1] == "down")) Console.WriteLine("no shown, enabled control " + pr[0]);
                break;
            case "join":
                var joined = PhotonNetwork.AddRemotePlayer(arg);
                if (joined == null) Console.WriteLine("not in a room");
                else joined.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "nick", arg } }); // as its client's Matchmaker does
                break;
            case "type":
                var t = arg.Split(new[] { ' ' }, 2);
                if (!dfHost.Type(t[0], t.Length > 1 ? t[1] : "")) Console.WriteLine("no shown, enabled textbox " + t[0]);
                break;
            case "key":
                var k = arg.Split(' ');
                Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), k[0], true), k.Length < 2 || k[1] == "down");
                break;
            default:
                Console.WriteLine("commands: screen, click NAME, press NAME down|up, type NAME TEXT, key KEY down|up, join NAME, wait SECONDS, quit");
                break;
        }
        return true;
    }
}
