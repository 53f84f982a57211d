/*
 * Checks that options written through GameOptions come back only when the engine is started again
 * over the same data directory. It also checks that ExternalCoroutine runs an iterator from a
 * plain class and that its handle stops it, from outside or from inside the iterator.
 */
using System.Collections;
using UnityEngine;
using Xunit;
using ZenriRo;
using ZenriRo.UnityExtentions;

/// <summary>The saved options and the coroutine helper the screens use.</summary>
public class OptionsAndCoroutineTests
{
    [Fact]
    public void OptionsSurviveARestart()
    {
        // The directory is kept so the engine can later be started again over the data saved here.
        string dir = TestSetup.FreshEngine();
        GameOptions.SetupSavedOptions();
        GameOptions.musicEnable = false;
        GameOptions.controlsOptionIndex = 1;

        TestSetup.FreshEngine();
        GameOptions.SetupSavedOptions();
        // A new engine with its own directory gives the defaults: both sounds on and controls at
        // index 0.
        Assert.Equal(new object[] { true, true, 0 }, new object[] { GameOptions.musicEnable, GameOptions.soundEnable, GameOptions.controlsOptionIndex });

        Engine.Init(dir);
        GameOptions.SetupSavedOptions();
        // Going back to the first directory brings back what was set there, and the untouched
        // sound flag keeps its default.
        Assert.Equal(new object[] { false, true, 1 }, new object[] { GameOptions.musicEnable, GameOptions.soundEnable, GameOptions.controlsOptionIndex });
    }

    class Counter
    {
        public int steps;
        public StopableCoroutine handle;

        /// <summary>
        /// Counts one step per frame and stops its own handle when the count reaches stopAt. Since
        /// the count is at least 1 after each increment, a stopAt of 0 never stops it.
        /// </summary>
        public IEnumerator Count(int stopAt)
        {
            while (true)
            {
                steps++;
                if (steps == stopAt)
                    handle.Stop();
                yield return null;
            }
        }
    }

    [Fact]
    public void ExternalCoroutineRunsForAPlainClassUntilStopped()
    {
        TestSetup.FreshEngine();
        var outside = new Counter();
        outside.handle = ExternalCoroutine.Start(outside.Count(0));
        Engine.Run(0.2f);                                  // 4 frames after the first step
        outside.handle.Stop();
        Engine.Run(0.2f);
        // One step at the start plus four frames makes five, and stopping the handle adds none
        // during the next 0.2 seconds.
        Assert.Equal(5, outside.steps);

        var inside = new Counter();
        inside.handle = ExternalCoroutine.Start(inside.Count(3));
        Engine.Run(0.5f);
        inside.handle.Stop();                              // safe after the end
        // The iterator stopped itself at its third step, so the count stays at 3 however long
        // frames run.
        Assert.Equal(3, inside.steps);
    }
}
