/*
 * Exercises the game's popups, paged lists, GUI effects and screen loading on the UI prefabs,
 * pressing controls through dfHost as the host does. Each test starts a fresh engine in the
 * constructor. Popups and effects come from static calls, which create the UI root when none
 * exists. Destroyed objects disappear only after a frame, so tests step the engine 0.05 s after a
 * close before checking for them. They also step once after showing a popup before clicking it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenriRo;

/// <summary>Popups, lists, GUI effects and screen loading, on the UI prefabs, clicked and typed into as the host does.</summary>
public class UITests
{
    public UITests() { TestSetup.FreshEngine(); }

    /// <summary>
    /// Fails the test when dfHost cannot click the control by its name.
    /// </summary>
    static void Click(dfControl control) { Assert.True(dfHost.Click(control.name)); }

    /// <summary>
    /// Unity's overloaded equality makes a destroyed object compare equal to null.
    /// </summary>
    static bool Gone(UnityEngine.Object o) { return o == null; }

    [Fact]
    public void WaitingAndInfoPopups()
    {
        var waiting = PopUps.ShowWaitingPopup("Loading");
        Assert.Equal("Loading", waiting.messageLabel.Text);
        Assert.Same(UnityEngine.Object.FindObjectOfType<dfGUIManager>().transform, waiting.transform.parent);   // the UI root was made for it

        int ok = 0;
        var info = PopUps.ShowInfoPopup("Done", () => ok++);
        // A frame passes before the click, because a new popup takes its buttons on Start.
        Engine.Step(0.05f);
        Click(info.okButton);
        Engine.Step(0.05f);
        // The OK callback ran exactly once.
        Assert.Equal(1, ok);
        Assert.True(Gone(info));
        Assert.False(Gone(waiting));                                               // the OK closed only its own popup

        // Closes the waiting popup, which the info popup's OK left open.
        PopUps.CloseLastWaitingPopup();
        Engine.Step(0.05f);
        Assert.True(Gone(waiting));
    }

    [Fact]
    public void YesNoPopupRunsTheChosenBranch()
    {
        var chosen = new List<string>();
        // This form has no no-callback, so its No button would add nothing.
        var first = PopUps.ShowYesNoPopup("Leave?", () => chosen.Add("yes"));    // the 2-argument form
        var second = PopUps.ShowYesNoPopup("Leave?", () => chosen.Add("yes"), () => chosen.Add("no"));
        Engine.Step(0.05f);
        Click(second.nokButton);
        Engine.Step(0.05f);
        Click(first.okButton);
        Engine.Step(0.05f);
        // The second popup's No ran first, then the first popup's OK, giving "no" before "yes".
        Assert.Equal(new[] { "no", "yes" }, chosen);
        Assert.True(Gone(first) && Gone(second));
    }

    [Fact]
    public void TextInputKeepsMaxLengthAndReturnsTheText()
    {
        string entered = null;
        // A max length of 4 cuts the initial "Player" to "Play" and later cuts typed "Rocketeer"
        // to "Rock".
        var popup = PopUps.ShowInputTextPopup("Name", "Player", 4, s => entered = s);
        Engine.Step(0.05f);
        Assert.Equal("Play", popup.inputText.Text);
        Assert.True(dfHost.Type(popup.inputText.name, "Rocketeer"));
        Click(popup.okButton);
        Assert.Equal("Rock", entered);

        bool cancelled = false;
        // The form without initial text or length; Cancel runs the cancel callback and leaves
        // entered as it was.
        popup = PopUps.ShowInputTextPopup("Name", s => entered = s, () => cancelled = true);
        Engine.Step(0.05f);
        Click(popup.nokButton);
        Assert.True(cancelled);
        Assert.Equal("Rock", entered);
    }

    [Fact]
    public void NumberInputStepsWithinMinAndMax()
    {
        int entered = -1;
        // The assertions trace this as start 5, min 2, max 10 and step 4. One next gives 9, the
        // next 13 is held at 10, and three prevs give 6, 2 and then hold at 2.
        var popup = PopUps.ShowInputNumberPopup("How many", 5, 2, 10, 4, n => entered = n, null);
        Engine.Step(0.05f);
        Click(popup.nextValueButton);
        Assert.Equal("9", popup.numberLabel.Text);
        Click(popup.nextValueButton);
        Assert.Equal("10", popup.numberLabel.Text);                                // held at max
        for (int i = 0; i < 3; i++) Click(popup.prevValueButton);
        Assert.Equal("2", popup.numberLabel.Text);                                 // held at min
        Click(popup.okButton);
        Assert.Equal(2, entered);
    }

    [Fact]
    public void LootPopupCountsUpAndShowsLevelUp()
    {
        // The bar runs from 0 to 100 and starts at 45; 93 xp and 543 coins are counted up.
        var popup = PopUps.ShowLootPopup(0, 100, 45, 93, 543);                    // the 5-argument form
        Engine.Step(0.05f);
        Assert.False(popup.levelUpLabel.IsVisible);
        // After 0.3 s the xp label is expected mid-count, between 1 and 92.
        Engine.Run(0.3f);
        int midXp = int.Parse(popup.xpValLabel.Text.TrimStart('+'));
        Assert.InRange(midXp, 1, 92);                                              // counting, not there yet
        Engine.Run(1.5f);
        Assert.Equal("+93", popup.xpValLabel.Text);
        Assert.Equal("+543", popup.scValLabel.Text);
        Assert.True(popup.levelUpLabel.IsVisible);                                 // 45 + 93 passes the bar's 100
        Assert.True(popup.levelUpFxs.All(fx => fx.isPlaying));
        // 45 + 93 = 138, which is 38 over the bar's 100, and half of 38 is 19.
        Assert.Equal(19f, popup.xpProgressBar.Value);                              // the overflow, halved
    }

    [Fact]
    public void WinRewardPopupSwitchesFromRouletteToItem()
    {
        // Shown without a callback; the roulette panel is visible first.
        var popup = PopUps.ShowWinRoulettePopup(null);
        Engine.Step(0.05f);
        Assert.True(popup.roulettePanel.IsVisible);
        Assert.Null(dfHost.Find(popup.okButton.name));                            // OK sits on the hidden item panel
        var icon = Resources.Load<Texture2D>("ItemsIcons/Coin");
        // Showing the item hides the roulette and shows the flash panel, amount, icon and OK
        // button.
        popup.ShowItem("Coins", 50, icon);
        Assert.False(popup.roulettePanel.IsVisible);
        Assert.True(popup.flashPanel.IsVisible);
        Assert.Equal("+50", popup.amountLabel.Text);
        Assert.Same(icon, popup.itemSprite.Texture);
        Assert.NotNull(dfHost.Find(popup.okButton.name));
    }

    [Fact]
    public void CloseLastAndCloseAllPopups()
    {
        var a = PopUps.ShowInfoPopup("a");
        var b = PopUps.ShowInfoPopup("b");
        var wait = PopUps.ShowWaitingPopup("w");
        // Closes only the most recent info popup, b; a stays.
        PopUps.CloseLastPopup();
        Engine.Step(0.05f);
        Assert.True(Gone(b));
        Assert.False(Gone(a));
        // Closes the remaining info popup and the waiting popup too.
        PopUps.CloseAllPopups();
        Engine.Step(0.05f);
        Assert.True(Gone(a) && Gone(wait));
    }

    /// <summary>A list of ScoresListElement rows, 2 a page, with BaseListPagesController's buttons and label.</summary>
    static BasicListController MakeList(out BaseListPagesController pages)
    {
        // The list lives on a scroll panel and shows 2 rows a page.
        var go = new GameObject("List", typeof(dfScrollPanel));
        var list = go.AddComponent<BasicListController>();
        list.usePages = true;
        list.itemsPerPage = 2;
        var pagesGo = new GameObject("Pages", typeof(dfLabel));
        // The controller's object stays inactive while its fields are assigned, so its activation
        // runs with them already set.
        pagesGo.SetActive(false);
        pages = pagesGo.AddComponent<BaseListPagesController>();
        pages.listController = list;
        pages.pageNumLabel = pagesGo.GetComponent<dfLabel>();
        pages.nextPageButton = new GameObject("Next", typeof(dfButton)).GetComponent<dfButton>();
        pages.prevPageButton = new GameObject("Prev", typeof(dfButton)).GetComponent<dfButton>();
        pagesGo.SetActive(true);
        // One frame lets the new components start before the tests use them.
        Engine.Step(0.05f);
        return list;
    }

    [Fact]
    public void ListAddsRowsInOrderAndSelectsOneByClick()
    {
        var list = MakeList(out _);
        // Paging is turned off so that all three rows are visible and clickable.
        list.usePages = false;
        var clicked = new List<int>();
        var selected = new List<int>();
        list.onElementClicked += (i, e) => clicked.Add(i);
        list.onElementSelected += (i, e) => selected.Add(i);
        // Fills each row with rank i+1, name "P"+i and score 10·i.
        for (int i = 0; i < 3; i++)
            ((ScoresListElement)list.AddElementToListFromResources("ListElements/ScoresListElement")).SetValues(i + 1, "P" + i, 10 * i, null);
        Engine.Step(0.05f);
        // Rows get indexes in the order they were added.
        Assert.Equal(new[] { 0, 1, 2 }, list.elements.Select(e => e.index));
        Assert.Equal(new[] { "P0", "P1", "P2" }, list.elements.Select(e => ((ScoresListElement)e).nameLabel.Text));

        Click(list.elements[2].rootElement);                                       // the top-most row
        // A click raises both the click and the selection events for the row.
        Assert.Equal(new[] { 2 }, clicked);
        Assert.Equal(new[] { 2 }, selected);
        list.SelectElement(0);
        // Selecting from code raises only the selection event.
        Assert.Equal(new[] { 2, 0 }, selected);

        list.ClearList();
        // The count drops to zero at once, while the row objects are gone only after a frame.
        Assert.Equal(0, list.itemsCount);
        Engine.Step(0.05f);
        Assert.Empty(list.elements);
    }

    [Fact]
    public void ListPagesWithButtonsAndLabel()
    {
        BaseListPagesController pages;
        var list = MakeList(out pages);
        var changes = new List<int>();
        list.onPageChanged += changes.Add;
        // Five rows at 2 a page make 3 pages.
        for (int i = 0; i < 5; i++) list.AddElementToListFromResources("ListElements/ScoresListElement");
        list.SwitchToStartPage();
        // Indexes of the rows whose root control is visible, which shows the current page.
        Func<int[]> shown = () => list.elements.Where(e => e.rootElement.IsVisible).Select(e => e.index).ToArray();
        Assert.Equal(new[] { 0, 1 }, shown());
        Assert.Equal("1/3", pages.pageNumLabel.Text);
        // The previous-page button is hidden on the first page.
        Assert.False(pages.prevPageButton.IsVisible);

        Click(pages.nextPageButton);
        Click(pages.nextPageButton);
        // The last page holds only the fifth row, index 4.
        Assert.Equal(new[] { 4 }, shown());
        Assert.Equal("3/3", pages.pageNumLabel.Text);
        Assert.False(pages.nextPageButton.IsVisible);
        // Page numbers returned here are zero-based, so the third page is 2.
        Assert.Equal(2, list.SwitchToNextPage());                                  // stays on the last page
        Assert.Equal(1, list.SwitchToPrevPage());
        Assert.Equal(new[] { 2, 3 }, shown());
        // 0 from the start page, 1 and 2 from the clicks, 2 again from the next that stayed, then
        // 1. The event also fires when the page does not move.
        Assert.Equal(new[] { 0, 1, 2, 2, 1 }, changes);
    }

    [Fact]
    public void HitAndTextEffectsPlayUnderTheUIRootAndEnd()
    {
        var ended = new List<string>();
        GUIFXController.ShowHitFX(() => ended.Add("hit"));
        // Two hit effects and one text effect are now under the root, three in all.
        GUIFXController.ShowHitFX();                                               // the no-argument form
        GUIFXController.ShowTextFX("Killed", Color.red, 1f, () => ended.Add("text"));
        var root = UnityEngine.Object.FindObjectOfType<dfGUIManager>();
        var fxs = UnityEngine.Object.FindObjectsOfType<BaseGUIFX>();
        Assert.Equal(3, fxs.Length);
        Assert.All(fxs, fx => Assert.Same(root.transform, fx.transform.parent));
        var text = fxs.OfType<TextGUIFX>().Single();
        Assert.Equal("Killed", text.messageLabel.Text);
        Assert.Equal(Color.red, text.messageLabel.Color);

        // After 0.7 s both hit effects have ended, but only one had a callback; the text effect
        // remains.
        Engine.Run(0.7f);
        Assert.Equal(new[] { "hit" }, ended);                                      // hit FX lasts 0.5 s, text 1 s
        Assert.Single(UnityEngine.Object.FindObjectsOfType<BaseGUIFX>());
        // At 1.2 s in total the text effect has ended as well, and no effects remain.
        Engine.Run(0.5f);
        Assert.Equal(new[] { "hit", "text" }, ended);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<BaseGUIFX>());
    }

    [Fact]
    public void LoadUIPrefabAddsTheScreenOnceAndCloseDestroysIt()
    {
        // Show loads the screen prefab under a UI root it creates.
        var view = new TemplateViewController();
        view.Show();
        var manager = UnityEngine.Object.FindObjectOfType<dfGUIManager>();       // made from UI/UIRoot
        var screen = manager.transform.GetChild(0).gameObject;
        Assert.StartsWith("SkillsUI", screen.name);                               // MainUI/SkillsUI
        // A second Show reuses the loaded screen instead of adding another.
        view.Show();
        Assert.Equal(1, manager.transform.childCount);
        Assert.True(screen.activeSelf);

        // Close destroys the screen, which is gone after a frame.
        view.Close();
        Engine.Step(0.05f);
        Assert.True(Gone(screen));
        // Showing again loads a new screen under the same single UI root.
        view.Show();
        Assert.Equal(1, manager.transform.childCount);
        Assert.NotSame(screen, manager.transform.GetChild(0).gameObject);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<dfGUIManager>());
    }
}
