using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using System.Linq;
using System.Reflection;
using ServerStandIn;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
    /// <summary>A fresh engine with an empty data folder of its own (or the given one: a restart), and the
    /// game's static state as at a start.</summary>
    public static string FreshEngine(string dir = null)
    {
        ResetGameStatics();
        dir = dir ?? Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
        Engine.Init(dir);
        return dir;
    }

    static List<KeyValuePair<FieldInfo, object>> initialStatics;

    /// <summary>Every static of the game's own code (and of the billing and ads stand-ins it subscribes to) back to its value at the first start, as in a new process:
    /// objects the statics hold are made anew (collections with their first contents).</summary>
    static void ResetGameStatics()
    {
        if (initialStatics == null)
        {
            var types = new[] { typeof(ZenriRo.MPShooter.Env).Assembly, typeof(Unibill.Unibiller).Assembly }.SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters).ToList();
            foreach (var t in types) RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            initialStatics = types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral && !f.IsInitOnly && !f.DeclaringType.Name.StartsWith("<") && !f.DeclaringType.FullName.Contains("+<"))
                .Select(f => new KeyValuePair<FieldInfo, object>(f, Copy(f.GetValue(null)))).ToList();
        }
        foreach (var s in initialStatics) s.Key.SetValue(null, Copy(s.Value));
    }

    static object Copy(object v)
    {
        if (v == null || v is string || v is Type || v is Delegate || v.GetType().IsValueType) return v;
        var type = v.GetType();
        if (type.GetConstructor(Type.EmptyTypes) == null) return v;
        var copy = Activator.CreateInstance(type);
        if (v is IDictionary) foreach (DictionaryEntry e in (IDictionary)v) ((IDictionary)copy).Add(e.Key, e.Value);
        else if (v is IList) foreach (var e in (IList)v) ((IList)copy).Add(e);
        return copy;
    }

    /// <summary>Starts the game as the start does (level Boot) against the given server, and runs it to the main menu.</summary>
    public static void BootToMenu(GameServerStandIn server)
    {
        WWW.proxy = server == null ? "http://127.0.0.1:9" : server.url;
        Engine.LoadLevelNow("Boot");
        Assert.True(Engine.RunUntil(() => dfHost.Find("MainUI") != null, 60), "the main menu did not show");
        Engine.Run(1); // the start-up's last answers (sign-up, energy) land
    }
}

/// <summary>The UI as the start's `screen` and `click` see it (tests use it with `using static UI`).</summary>
static class UI
{
    /// <summary>A click a frame after the control showed (a new popup takes its buttons on Start), and a frame to answer.</summary>
    public static void Click(string name) { Engine.Step(0.05f); Assert.True(dfHost.Click(name), name + " can't be clicked"); Engine.Step(0.05f); }
    public static bool Shown(string name) { return dfHost.Find(name) != null; }
    public static dfControl Find(string name) { var c = dfHost.Find(name); Assert.True(c != null, name + " is not shown"); return c; }
    public static string Text(string name)
    {
        var c = Find(name);
        return c is dfLabel ? ((dfLabel)c).Text : c is dfButton ? ((dfButton)c).Text : c is dfTextbox ? ((dfTextbox)c).Text : ((dfRichTextLabel)c).Text;
    }
}
