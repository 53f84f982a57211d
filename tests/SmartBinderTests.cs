/*
 * Tests how UnitySmartBinder connects plain model objects to a small GameObject tree. It fills
 * fields by lookup, copies values both ways through BindToVar, subscribes model methods to control
 * events, and binds static arrays and separated sub-models. The constructor starts a fresh engine
 * and builds the same view for every test. It also routes the binder's error event into a list, so
 * tests check logged errors instead of exceptions. Each test follows one order: AddBind attaches a
 * model to a view root, an update makes the lookups and copies, and Unbind or UnbindAll detaches
 * and clears.
 */
using System.Collections.Generic;
using SmartBinder;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;
using UnityEngine;
using Xunit;

/// <summary>SmartBinder binding models to GameObject views through UnitySmartBinder, as the screens use it.</summary>
public class SmartBinderTests
{
    // View: Root { Panel { Inner { Title(dfLabel) } , Name(dfTextbox), Ok(dfButton), Box(dfCheckbox) }, Slot1 { Label }, Slot2 { Label } }
    readonly GameObject root;
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test gets its own binder, error list
    /// and view tree.
    /// </summary>
    readonly UnitySmartBinder binder = new UnitySmartBinder();
    readonly List<string> errors = new List<string>();

    public SmartBinderTests()
    {
        // Runs before any node is made, so the tree belongs to the engine world this call starts.
        TestSetup.FreshEngine();
        root = Node("Root", null);
        var panel = Node("Panel", root);
        // Title sits under Inner, two levels below Panel, so a lookup by the bare name "Title" has
        // to search the tree rather than only direct children.
        Node("Title", Node("Inner", panel), typeof(dfLabel));
        Node("Name", panel, typeof(dfTextbox));
        Node("Ok", panel, typeof(dfButton));
        Node("Box", panel, typeof(dfCheckbox));
        // Two children named Label sit under different slots, so a "Label" lookup is only
        // unambiguous relative to the slot an array item is bound to.
        Node("Label", Node("Slot1", root), typeof(dfLabel));
        Node("Label", Node("Slot2", root), typeof(dfLabel));
        // Every error the binder reports lands in the list; tests assert on its count and its
        // text.
        binder.onErrorLogEvent += errors.Add;
    }

    /// <summary>
    /// Passing false to SetParent keeps the node's local transform as created instead of adjusting
    /// it to keep a world position.
    /// </summary>
    static GameObject Node(string name, GameObject parent, params System.Type[] components)
    {
        var go = new GameObject(name, components);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// The path is relative to the root and uses slash-separated child names, as Transform.Find
    /// does.
    /// </summary>
    T Get<T>(string path) where T : Component { return root.transform.Find(path).GetComponent<T>(); }

    /// <summary>
    /// Each field exercises one binding case: a tree search, paths, a nested target, an ignored
    /// member, a missing target and a type mismatch.
    /// </summary>
    class Lookups
    {
        [BindGetComponent(typeof(dfLabel), "Title")] public dfLabel title;          // searched through the tree
        [BindGetGameObject("Panel/Inner")] public GameObject inner;                 // first segment, then direct path
        [BindGetTransform("Inner")] public Transform innerTransform;
        /// <summary>
        /// Nested's own attributes resolve relative to Inner rather than to the view root.
        /// </summary>
        [BindTargetGameObject("Inner")] public Nested nested = new Nested();        // sub-object binds below Inner
        [BindIgnore, BindGetComponent(typeof(dfLabel), "Title")] public dfLabel ignored;
        [BindGetComponent(typeof(dfLabel), "Missing")] public dfLabel missing;
        /// <summary>
        /// The field type is dfControl while the target component is a dfLabel; the test expects no
        /// assignment and one logged error.
        /// </summary>
        [BindTargetGameObject(typeof(dfLabel), "Title"), AssignByTarget] public dfControl wrongType;
    }

    class Nested
    {
        /// <summary>
        /// With no path, the component is looked for on the target object itself, and Inner has
        /// none.
        /// </summary>
        [BindGetComponent(typeof(dfLabel))] public dfLabel own;                    // nothing on Inner itself
        [BindGetComponent(typeof(dfLabel), "Title")] public dfLabel title;
        /// <summary>
        /// Even inside the nested object, this target is the root passed to AddBind, as the later
        /// Assert.Same with root checks.
        /// </summary>
        [BindTargetViewRoot, AssignByTarget] public GameObject viewRoot;
    }

    [Fact]
    public void LookupsAssignOnUpdateAndClearOnUnbind()
    {
        var m = new Lookups();
        Assert.True(binder.AddBind(m, root));
        Assert.Null(m.title);                                                      // assigned by an update, not by AddBind
        // One update resolves every lookup, the nested object's included.
        binder.UpdateBindings(m);
        Assert.Same(Get<dfLabel>("Panel/Inner/Title"), m.title);
        Assert.Same(root.transform.Find("Panel/Inner").gameObject, m.inner);
        Assert.Same(root.transform.Find("Panel/Inner"), m.innerTransform);
        Assert.Same(m.title, m.nested.title);
        Assert.Same(root, m.nested.viewRoot);
        Assert.Null(m.nested.own);
        Assert.Null(m.ignored);
        Assert.Null(m.wrongType);                                                  // types must match exactly
        Assert.Equal(4, errors.Count);                                             // missing object, missing component, wrong type... logged, not thrown
        Assert.Contains(errors, e => e.Contains("[Missing] not found"));
        Assert.Contains(errors, e => e.Contains("not match model member [wrongType]"));

        // Unbind clears assigned fields at every depth, including the nested object's.
        binder.Unbind(m);
        Assert.Null(m.title);
        Assert.Null(m.nested.viewRoot);
        binder.Unbind(m);                                                          // a second unbind does nothing
    }

    class Vars
    {
        /// <summary>
        /// Copies the model's string into the Title label's Text on each update.
        /// </summary>
        [BindToLabelText("Title")] public string caption = "Hello";
        /// <summary>
        /// Read direction copies the textbox's Text into this property, which therefore needs a
        /// public setter; PrivateSetter below shows the other case.
        /// </summary>
        [BindTargetGameObject(typeof(dfTextbox), "Name"), BindToVar("Text", VarBindDirection.Read)] public string typed { get; set; }
        /// <summary>
        /// With no direction given, the model value goes to the view, so MaxLength becomes 4.
        /// </summary>
        [BindTargetGameObject(typeof(dfTextbox), "Name"), BindToVar("MaxLength")] public int max = 4;
    }

    [Fact]
    public void BindToVarWritesModelToViewAndReadsViewToModel()
    {
        var a = new Vars();
        var b = new Vars { caption = "Other" };
        // A clone of the whole tree is bound to a second model, to show that each model writes
        // only to its own view.
        var other = (GameObject)Object.Instantiate(root);
        binder.AddBind(a, root);
        binder.AddBind(b, other);
        binder.UpdateBindings(a);
        Assert.Equal("Hello", Get<dfLabel>("Panel/Inner/Title").Text);
        Assert.Equal(4, Get<dfTextbox>("Panel/Name").MaxLength);
        // Only model a was updated, so the clone's label is still empty.
        Assert.Equal("", other.transform.Find("Panel/Inner/Title").GetComponent<dfLabel>().Text);

        Get<dfTextbox>("Panel/Name").Text = "abc";
        a.caption = "Changed";
        // The update above already read the empty textbox into typed, so it is "" rather than
        // null; the new text has not been read yet.
        Assert.Equal("", a.typed);
        // Updates every bound model, a and b, in both directions.
        binder.UpdateAllBindings();
        Assert.Equal("abc", a.typed);
        Assert.Equal("Changed", Get<dfLabel>("Panel/Inner/Title").Text);
        Assert.Equal("Other", other.transform.Find("Panel/Inner/Title").GetComponent<dfLabel>().Text);
        Assert.Empty(errors);

        // After this, updates no longer reach the view, so the label keeps "Changed".
        binder.UnbindAll();
        a.caption = "After";
        binder.UpdateAllBindings();
        Assert.Equal("Changed", Get<dfLabel>("Panel/Inner/Title").Text);
    }

    class PrivateSetter { [BindTargetGameObject(typeof(dfTextbox), "Name"), BindToVar("Text", VarBindDirection.Read)] public string typed { get; private set; } }

    [Fact]
    public void BindToVarOnAMemberWithoutTheNeededAccessorIsLoggedNotThrown()
    {
        var m = new PrivateSetter();
        // The missing public setter is reported when AddBind runs, before any update.
        binder.AddBind(m, root);
        Assert.Contains(errors, e => e.Contains("[typed]"));
        Get<dfTextbox>("Panel/Name").Text = "abc";
        binder.UpdateBindings(m);
        // No value is read into the property; it keeps its default null.
        Assert.Null(m.typed);
    }

    class Slot { [BindGetComponent(typeof(dfLabel), "Label")] public dfLabel label; }

    /// <summary>
    /// Three elements but only two targets: elements are bound to Slot1 and Slot2 in order, and
    /// each "Label" lookup resolves under its own slot.
    /// </summary>
    class Arrays { [BindTargetGameObject("Slot1", "Slot2"), BindStaticArray(true)] public Slot[] slots = new Slot[3]; }

    [Fact]
    public void StaticArrayBindsEachItemToItsView()
    {
        var m = new Arrays();
        binder.AddBind(m, root);
        Assert.NotNull(m.slots[2]);                                                // every item made, only two bound
        binder.UpdateBindings(m);
        Assert.Same(root.transform.Find("Slot1/Label").GetComponent<dfLabel>(), m.slots[0].label);
        Assert.Same(root.transform.Find("Slot2/Label").GetComponent<dfLabel>(), m.slots[1].label);
        Assert.Null(m.slots[2].label);
        binder.Unbind(m);
        Assert.Null(m.slots[0].label);
    }

    /// <summary>
    /// Private handler methods; each attribute names an event on a target control, and the
    /// parameter list must fit that event.
    /// </summary>
    class Events
    {
        public List<string> calls = new List<string>();

        [BindTargetGameObject(typeof(dfButton), "Ok"), SubscribeToEvent("Click")]
        void OnOk(dfControl control, dfMouseEventArgs args) { calls.Add("ok " + control.name); }

        [BindToComponentEvent("CheckChanged", typeof(dfCheckbox), "Box")]
        void OnCheck(dfControl control, bool value) { calls.Add("check " + value); }

        [BindToButtonEvent("MouseDown", "Ok")]
        void OnOkDown(dfControl control, dfMouseEventArgs args) { calls.Add("down"); }

        /// <summary>
        /// Takes an int where the event passes a bool, so binding it is expected to log an error
        /// and never call it.
        /// </summary>
        [BindToComponentEvent("CheckChanged", typeof(dfCheckbox), "Box")]
        void WrongShape(dfControl control, int value) { calls.Add("never"); }
    }

    [Fact]
    public void EventsAreSubscribedOnBindAndUnsubscribedOnUnbind()
    {
        var m = new Events();
        // Events are subscribed at AddBind; no update is needed before clicking.
        binder.AddBind(m, root);
        Assert.Contains(errors, e => e.Contains("not match model method [WrongShape]"));
        dfHost.Click("Ok");
        Get<dfCheckbox>("Panel/Box").IsChecked = true;
        // The expected order puts the mouse-down handler before the click handler, then the
        // checkbox change.
        Assert.Equal(new[] { "down", "ok Ok", "check True" }, m.calls);

        binder.Unbind(m);
        dfHost.Click("Ok");
        Get<dfCheckbox>("Panel/Box").IsChecked = false;
        // After Unbind neither the click nor the checkbox change adds a call, so the count stays
        // at 3.
        Assert.Equal(3, m.calls.Count);
    }

    class Leaf { [BindGetComponent(typeof(dfLabel), "Title")] public dfLabel title; }
    class Holder { public Leaf leaf = new Leaf(); }
    /// <summary>
    /// BindSeparated makes holder a binding root of its own: updating the parent model does not
    /// reach the leaf's lookups.
    /// </summary>
    class Separated { [BindTargetViewRoot, BindSeparated] public Holder holder = new Holder(); }

    [Fact]
    public void SeparatedMembersBecomeRootsOfTheirOwn()
    {
        var m = new Separated();
        binder.AddBind(m, root);
        binder.UpdateBindings(m);
        Assert.Null(m.holder.leaf.title);
        // Updating the separated leaf directly is what fills its field.
        binder.UpdateBindings(m.holder.leaf);
        Assert.NotNull(m.holder.leaf.title);
        binder.Unbind(m);                                                          // the separated root stays bound
        Assert.NotNull(m.holder.leaf.title);
    }

    [Fact]
    public void NullModelOrViewIsLoggedNotThrown()
    {
        var logged = new List<string>();
        // Records only Error-type log messages, to compare them with what the binder's event
        // received.
        Application.LogCallback cb = (text, stack, type) => { if (type == LogType.Error) logged.Add(text); };
        Application.logMessageReceived += cb;
        try
        {
            // A null model or view makes AddBind return false and log an error; nothing is thrown.
            Assert.False(binder.AddBind(null, root));
            Assert.False(binder.AddBind(new Leaf(), null));
        }
        finally { Application.logMessageReceived -= cb; }
        Assert.Equal(new[] { "AddBind error: modelRoot == null", "AddBind error: viewRoot == null" }, errors);
        // The same texts reach the application error log in the same order.
        Assert.Equal(errors, logged);
    }
}
