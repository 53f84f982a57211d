// The start's typed commands.
using System;
using UnityEngine;

static class Commands
{
    /// <summary>Runs one typed command; false on quit.</summary>
    public static bool Run(string line, ref float waitUntil)
    {
        // Splits at the first space into a command and the rest, so the argument keeps its inner
        // spaces: "type Name hello world" gives "type" and "Name hello world".
        var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        // A blank line does nothing and keeps the loop running.
        if (parts.Length == 0) return true;
        string arg = parts.Length > 1 ? parts[1] : "";
        switch (parts[0])
        {
            case "quit":
                return false;
            case "wait":
                // waitUntil is an absolute Time.time. The seconds parse with the invariant
                // culture, so "1.5" works under any locale, and a bad number throws.
                waitUntil = Time.time + float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture);
                break;
            case "screen":
                Console.Write(dfHost.Screen());
                foreach (var drawn in GUI.drawn) Console.WriteLine(drawn);
                break;
            case "click":
                // Buttons drawn through GUI are tried first; otherwise dfHost reports whether a
                // shown, enabled control took the click.
                if (GUI.drawn.Contains("[button] " + arg)) GUI.Press(arg);
                else if (!dfHost.Click(arg)) Console.WriteLine("no shown, enabled control " + arg);
                break;
            case "press":
                var pressArgs = arg.Split(' ');
                // With no second word the control goes down; any word but "down" releases it.
                if (!dfHost.Press(pressArgs[0], pressArgs.Length < 2 || pressArgs[1] == "down")) Console.WriteLine("no shown, enabled control " + pressArgs[0]);
                break;
            case "join":
                // Returns null outside a room.
                var joined = PhotonNetwork.AddRemotePlayer(arg);
                if (joined == null) Console.WriteLine("not in a room");
                else joined.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "nick", arg } }); // as its client's Matchmaker does
                break;
            case "type":
                var typeArgs = arg.Split(new[] { ' ' }, 2);
                if (!dfHost.Type(typeArgs[0], typeArgs.Length > 1 ? typeArgs[1] : "")) Console.WriteLine("no shown, enabled textbox " + typeArgs[0]);
                break;
            case "key":
                var keyArgs = arg.Split(' ');
                // Key names match KeyCode case-insensitively; an unknown name makes Enum.Parse
                // throw.
                Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), keyArgs[0], true), keyArgs.Length < 2 || keyArgs[1] == "down");
                break;
            default:
                // Any unknown command prints this usage and still returns true.
                Console.WriteLine("commands: screen, click NAME, press NAME down|up, type NAME TEXT, key KEY down|up, join NAME, wait SECONDS, quit");
                break;
        }
        return true;
    }
}
