/*
 * Walks the debug cheats window button by button against a local game server. Press clicks an
 * IMGUI button by its label, runs the engine for a short while and returns the log lines gathered
 * by one shared callback. The test checks those lines together with the user's state and the
 * server ids. The window is drawn only after Debug.isDebugBuild is set and IntermissionUI is
 * reloaded. The presses after that depend on each other, because energy, user ids and saves carry
 * over from one button to the next.
 */
using System.Collections.Generic;
using ServerStandIn;
using UnityEngine;
using Xunit;
using ZenriRo.MPShooter;
using ZenriRo.MPShooter.Server;

public class CheatsTests
{
    /// <summary>
    /// Shared by every press. Press clears it first, so each call returns only the lines logged
    /// during its own click.
    /// </summary>
    static readonly List<string> log = new List<string>();

    /// <summary>Presses an IMGUI button as the start's `click` does, lets the game run; what it logged meanwhile.</summary>
    static string Press(string label)
    {
        log.Clear();
        GUI.Press(label);
        // Gives whatever the button started 0.3 seconds of game time to run and write to the log
        // before the log is read.
        Engine.Run(0.3f);
        return string.Join("\n", log);
    }

    [Fact]
    public void CheatsShowOnlyInDebugStayOverLevelsAndEachButtonDoesWhatItSays()
    {
        TestSetup.FreshEngine();
        Application.LogCallback logged = (text, stack, type) => log.Add(text);
        Application.logMessageReceived += logged;
        try
        {
            using (var server = GameServerStandIn.Start())
            {
                TestSetup.BootToMenu(server);
                Press("Cheats");
                Assert.Empty(GUI.drawn); // a release start draws no cheats
                Debug.isDebugBuild = true;
                // Reloads the level now that the flag is set; the next press must then draw the
                // window.
                Engine.LoadLevelNow("IntermissionUI");
                Press("Cheats");
                Assert.Contains("[window] Cheats", GUI.drawn);

                var user = Env.localUser;
                Press("Add 100 000 SC");
                // 101000 after adding 100 000 means the booted user started with 1000 soft
                // currency.
                Assert.Equal(101000, user.inventory.money.softCurrency);
                // Energy for new users is set to 6 before SignIn. The later presses then count it
                // down: Spend Energy leaves 5, Spend 5 Energy leaves 0, and a shown ad brings it
                // back to 1.
                server.state.startEnergy = server.state.maxEnergy = 6;
                var firstId = GameServer.userId;
                Assert.Contains("name=\"Player\" region=\"RU\"", Press("SignIn"));
                // A fresh sign-in gets a new user id, and the reward check below compares against
                // this current id.
                Assert.NotEqual(firstId, GameServer.userId);
                Assert.Contains("name=\"User\"", Press("Rename"));
                Assert.Contains("<score type=\"DAILY\" val=\"10\"", Press("Submit 10 scores"));
                Press("Submit test save");
                Assert.Contains("n=\"Tester\"", Press("GetSave"));
                Press("Spend Energy");
                Assert.Equal(5, user.energy);
                Press("Spend 5 Energy");
                Assert.Equal(0, user.energy);
                Press("Show Ad");
                Assert.Equal(1, user.energy);
                Assert.Contains("<reward id=\"" + GameServer.userId, Press("Get Win Reward"));
                Assert.Contains("fail_reason=\"Unknown bundle\"", Press("ValidateIAP"));
                Assert.Contains("GetIAPValues result", Press("Get IAP Values"));
                Press("Add level");
                Assert.Equal(2, user.level);

                var console = DebugConsole.instance.visible;
                // Toggling the console also closes the cheats window, so Cheats is pressed again
                // before Exit.
                Press("Toggle Console");
                Assert.NotEqual(console, DebugConsole.instance.visible);
                Assert.DoesNotContain("[window] Cheats", GUI.drawn);
                Press("Cheats");
                Assert.Contains("Application.Quit", Press("Exit"));
                // Delete Local Save also quits, and it removes the stored user id from
                // PlayerPrefs.
                Assert.Contains("Application.Quit", Press("Delete Local Save"));
                Assert.False(PlayerPrefs.HasKey("Game_Server_userId"));
                Press("X");
                // After X, the only thing drawn is the button that reopens the window.
                Assert.Equal(new[] { "[button] Cheats" }, GUI.drawn);
            }
        }
        finally
        {
            // Runs even when an assertion fails, so no later test logs into this list or runs as a
            // debug build.
            Application.logMessageReceived -= logged;
            Debug.isDebugBuild = false;
        }
    }
}
