using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
    /// <summary>A fresh engine with an empty data folder of its own.</summary>
    public static string FreshEngine()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
        Engine.Init(dir);
        return dir;
    }
}
