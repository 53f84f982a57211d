/*
 * Tests the list library through Rows, a small subclass that makes its protected calls public.
 * Rows are loaded from Resources, paths decide which rows a folder shows and which row is
 * selected, and destroying the list also removes its rows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The list library (BaseListUIController / BaseListUIElement), as a list of the game's would derive from it.</summary>
public class ListLibraryTests
{
    class Rows : BaseListUIController
    {
        public BaseListUIElement Add(string path)
        {
            // A path with a folder part loads the generic row prefab and passes the path to
            // SetPath. A bare name is loaded as a resource path itself; a missing one gives null
            // and no SetPath call.
            var row = AddElementToListFromResources(path.Contains("/") ? "ListElements/ListUIElement" : path);
            if (row != null) row.SetPath(path);
            return row;
        }
        public void Folder(string path) { ShowEntriesInFolder(path); }
        public void Select(string path) { SelectEntrieWithPath(path); }
        public void UnselectAll() { UnselectAllEntries(); }
        public void HideAll() { HideAllEntries(); }
    }

    [Fact]
    public void RowsComeFromResourcesShowByFolderAndSelectByPath()
    {
        TestSetup.FreshEngine();
        var list = new GameObject("list").AddComponent<Rows>();
        Engine.Step(0.05f);
        var rows = new[] { "Hats/Red", "Hats/Blue", "Guns/Pistol" }.Select(list.Add).ToArray();
        Assert.Null(list.Add("Missing"));
        // Each row is named after the last part of its path and is parented to the list.
        Assert.Equal(new[] { "Red", "Blue", "Pistol" }, rows.Select(r => r.name));
        Assert.All(rows, r => Assert.Same(list.transform, r.transform.parent));
        var events = new List<string>();
        foreach (var r in rows)
        {
            r.onSelected += e => events.Add("+" + e.elementID);
            r.onUnSelected += e => events.Add("-" + e.elementID);
        }

        // Showing the Hats folder makes only the two hat rows visible.
        list.Folder("Hats");
        Assert.Equal(new[] { true, true, false }, rows.Select(r => r.IsVisible()));
        list.HideAll();
        Assert.DoesNotContain(rows, r => r.IsVisible());
        // Selecting one path raises onUnSelected for every other row and onSelected for the match,
        // in row order. UnselectAll raises onUnSelected on all three rows.
        list.Select("Hats/Blue");
        Assert.Equal(new[] { "-Red", "+Blue", "-Pistol" }, events);
        events.Clear();
        list.UnselectAll();
        Assert.Equal(new[] { "-Red", "-Blue", "-Pistol" }, events);

        // Destroy takes effect only after a step; after that no row is left.
        Object.Destroy(list.gameObject);
        Engine.Step(0.05f);
        Assert.DoesNotContain(rows, r => r != null);
    }
}
