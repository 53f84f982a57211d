// The start: a short host that does the engine's part and no more. It sets the data path, loads
// level Boot, runs frames in real time and reads typed commands from stdin.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

static class Program
{
    const float FrameTime = 1 / 30f;

    static int Main(string[] args)
    {
        Debug.isDebugBuild = args.Contains("--debug");
        string dataPath = Environment.GetEnvironmentVariable("GAME_DATA") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "mpshooter");
        Engine.Init(dataPath);
        Engine.LoadLevelNow("Boot");

        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        var clock = System.Diagnostics.Stopwatch.StartNew();
        double next = 0;
        float waitUntil = 0;
        int commandFrame = -1;
        while (!Application.quitRequested)
        {
            string cmd;
            // one command a frame at most, as a user's taps come frames apart
            if (Time.frameCount > commandFrame && Time.time >= waitUntil && commands.TryTake(out cmd))
            {
                commandFrame = Time.frameCount;
                Console.WriteLine("> " + cmd);
                if (!Commands.Run(cmd, ref waitUntil)) break;
            }
            double now = clock.Elapsed.TotalSeconds;
            if (now < next) { Thread.Sleep(Math.Max(0, (int)((next - now) * 1000))); continue; }
            next += FrameTime;
            Engine.Step(FrameTime);
        }
        return 0;
    }
}
