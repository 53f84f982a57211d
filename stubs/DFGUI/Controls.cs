// Stand-in for DFGUI's controls (dfControl and the control types the game binds): MonoBehaviours that
// keep their state in serialized fields, raise the DFGUI events by the same names and delegate shapes,
// and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public delegate void MouseEventHandler(dfControl control, dfMouseEventArgs mouseEvent);
public delegate void PropertyChangedEventHandler<T>(dfControl control, T value);

/// <summary>The mouse event's details; the game's handlers read none of them.</summary>
public class dfMouseEventArgs { }

public class dfControl : MonoBehaviour
{
    [SerializeField] protected bool isVisible = true;
    [SerializeField] protected bool isEnabled = true;
    [SerializeField] protected float opacity = 1f;
    [SerializeField] protected Color color = Color.white;
    [SerializeField] protected Vector2 size = new Vector2(100, 25);
    [SerializeField] protected Vector3 relativePosition;

    public event MouseEventHandler MouseDown;
    public event MouseEventHandler MouseUp;
    public event MouseEventHandler Click;

    public bool IsVisible { get { return isVisible; } set { isVisible = value; } }
    public bool IsEnabled { get { return isEnabled; } set { isEnabled = value; } }
    public float Opacity { get { return opacity; } set { opacity = Mathf.Clamp01(value); } }
    public Color Color { get { return color; } set { color = value; } }
    public float Width { get { return size.x; } set { size.x = value; } }
    public float Height { get { return size.y; } set { size.y = value; } }
    public Vector3 RelativePosition { get { return relativePosition; } set { relativePosition = value; } }

    /// <summary>Nothing is drawn here, so there is no layout to compute.</summary>
    public void PerformLayout() { }

    /// <summary>Moves the control after its siblings, so it is the top-most one.</summary>
    public void BringToFront()
    {
        if (transform.parent != null) transform.SetParent(transform.parent, false);
    }

    /// <summary>The manager above the control, or the scene's (a control being added is not parented yet when it is enabled).</summary>
    public dfGUIManager GetManager() { return GetComponentInParent<dfGUIManager>() ?? FindObjectOfType<dfGUIManager>(); }

    /// <summary>A mouse click on the control: MouseDown, MouseUp, Click, then the OnClick message.</summary>
    internal void RaiseClick()
    {
        var args = new dfMouseEventArgs();
        if (MouseDown != null) MouseDown(this, args);
        if (MouseUp != null) MouseUp(this, args);
        if (Click != null) Click(this, args);
        OnClicked();
        // The message goes to the control's object; when nothing there takes it, up to the parent controls.
        for (Transform t = transform; t != null; t = t.parent)
        {
            bool received = false;
            foreach (var b in t.GetComponents<MonoBehaviour>())
                received |= Engine.Call(b, "OnClick", this, args);
            if (received) break;
        }
        var strip = transform.parent == null ? null : transform.parent.GetComponent<dfTabstrip>();
        if (strip != null) strip.SelectTab(this);
    }

    /// <summary>The mouse button held down on the control (MouseDown) or let go (MouseUp).</summary>
    internal void RaisePress(bool down)
    {
        var handler = down ? MouseDown : MouseUp;
        if (handler != null) handler(this, new dfMouseEventArgs());
    }

    /// <summary>What the control does itself when clicked (a checkbox toggles).</summary>
    protected virtual void OnClicked() { }

    /// <summary>The state the host shows for the control (its text, value...), or null.</summary>
    protected internal virtual string HostText() { return null; }
}

public class dfLabel : dfControl
{
    [SerializeField] protected string text = "";
    [SerializeField] protected float textScale = 1f;

    public string Text { get { return text; } set { text = value ?? ""; } }
    public float TextScale { get { return textScale; } set { textScale = value; } }
    protected internal override string HostText() { return text; }
}

public class dfButton : dfControl
{
    [SerializeField] protected string text = "";

    public string Text { get { return text; } set { text = value ?? ""; } }
    protected internal override string HostText() { return text; }
}

public class dfTextbox : dfControl
{
    [SerializeField] protected string text = "";
    [SerializeField] protected int maxLength = 100;

    /// <summary>Text longer than MaxLength is cut to it.</summary>
    public string Text
    {
        get { return text; }
        set { value = value ?? ""; text = value.Length > maxLength ? value.Substring(0, maxLength) : value; }
    }

    public int MaxLength
    {
        get { return maxLength; }
        set { maxLength = Math.Max(0, value); Text = text; }
    }

    protected internal override string HostText() { return text; }
}

public class dfPanel : dfControl
{
    [SerializeField] protected Color backgroundColor = Color.white;

    public Color BackgroundColor { get { return backgroundColor; } set { backgroundColor = value; } }
}

[Flags]
public enum dfSpriteFlip { None = 0, FlipVertical = 2 }

public class dfSprite : dfControl
{
    [SerializeField] protected dfSpriteFlip flip;
    [SerializeField] protected string spriteName = "";
    [SerializeField] protected float fillAmount = 1f;

    public dfSpriteFlip Flip { get { return flip; } set { flip = value; } }
    public string SpriteName { get { return spriteName; } set { spriteName = value; } }
    /// <summary>How much of the sprite is shown, 0..1.</summary>
    public float FillAmount { get { return fillAmount; } set { fillAmount = Mathf.Clamp01(value); } }
}

public class dfTextureSprite : dfControl
{
    [SerializeField] protected Texture texture;

    public Texture Texture { get { return texture; } set { texture = value; } }
    protected internal override string HostText() { return texture == null ? null : "[" + texture.name + "]"; }
}

public class dfRichTextLabel : dfControl
{
    /// <summary>Line height of the plain text layout used for scrolling.</summary>
    const float LineHeight = 16f;

    [SerializeField] protected string text = "";
    [SerializeField] protected Vector2 scrollPosition;

    public string Text { get { return text; } set { text = value ?? ""; } }
    public Vector2 ScrollPosition { get { return scrollPosition; } set { scrollPosition = value; } }

    /// <summary>Scrolls so the last line is at the bottom of the label.</summary>
    public void ScrollToBottom()
    {
        int lines = text.Length == 0 ? 0 : text.Split('\n').Length;
        scrollPosition.y = Mathf.Max(0f, lines * LineHeight - Height);
    }

    protected internal override string HostText() { return text; }
}

public class dfScrollPanel : dfControl
{
    [SerializeField] protected Vector2 scrollPosition;

    /// <summary>Instantiates the prefab as the panel's last child and returns its control.</summary>
    public dfControl AddPrefab(GameObject prefab)
    {
        return dfGUIManager.AddPrefabUnder(prefab, transform);
    }

    public void ScrollIntoView(dfControl control)
    {
        if (control == null) return;
        Vector3 p = control.RelativePosition;
        if (p.y < scrollPosition.y) scrollPosition.y = p.y;
        else if (p.y + control.Height > scrollPosition.y + Height) scrollPosition.y = p.y + control.Height - Height;
    }

    public void ScrollToTop() { scrollPosition.y = 0f; }
}

/// <summary>Its child controls are the tabs; clicking one selects it.</summary>
public class dfTabstrip : dfControl
{
    [SerializeField] protected int selectedIndex;

    public event PropertyChangedEventHandler<int> SelectedIndexChanged;

    public int SelectedIndex
    {
        get { return selectedIndex; }
        set
        {
            if (value == selectedIndex) return;
            selectedIndex = value;
            if (SelectedIndexChanged != null) SelectedIndexChanged(this, value);
        }
    }

    internal void SelectTab(dfControl tab)
    {
        int index = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            var c = transform.GetChild(i).GetComponent<dfControl>();
            if (c == null) continue;
            if (c == tab) { SelectedIndex = index; return; }
            index++;
        }
    }

    protected internal override string HostText() { return "tab " + selectedIndex; }
}

public class dfCheckbox : dfControl
{
    [SerializeField] protected bool isChecked;
    [SerializeField] protected string text = "";

    public event PropertyChangedEventHandler<bool> CheckChanged;

    public bool IsChecked
    {
        get { return isChecked; }
        set
        {
            if (value == isChecked) return;
            isChecked = value;
            if (CheckChanged != null) CheckChanged(this, value);
        }
    }

    protected override void OnClicked() { IsChecked = !IsChecked; }
    protected internal override string HostText() { return (isChecked ? "[x] " : "[ ] ") + text; }
}

public class dfProgressBar : dfControl
{
    [SerializeField] protected float minValue;
    [SerializeField] protected float maxValue = 1f;
    [SerializeField] protected float value;

    public float MinValue { get { return minValue; } set { minValue = value; Value = this.value; } }
    public float MaxValue { get { return maxValue; } set { maxValue = value; Value = this.value; } }
    /// <summary>Kept within MinValue..MaxValue.</summary>
    public float Value { get { return value; } set { this.value = Mathf.Max(minValue, Mathf.Min(maxValue, value)); } }

    protected internal override string HostText() { return value + " of " + minValue + ".." + maxValue; }
}

/// <summary>An on-screen joystick, registered under its JoystickID while enabled.</summary>
public class dfTouchJoystick : dfControl
{
    static readonly Dictionary<string, dfTouchJoystick> joysticks = new Dictionary<string, dfTouchJoystick>();

    public string JoystickID = "";
    /// <summary>The stick's deflection, -1..1 on each axis.</summary>
    public Vector2 Position;

    void OnEnable() { joysticks[JoystickID] = this; }
    void OnDisable() { if (IsJoystickRegistered(JoystickID) && joysticks[JoystickID] == this) joysticks.Remove(JoystickID); }

    public static bool IsJoystickRegistered(string joystickID)
    {
        dfTouchJoystick j;
        return joystickID != null && joysticks.TryGetValue(joystickID, out j) && j != null;
    }

    public static Vector2 GetJoystickPosition(string joystickID)
    {
        if (!IsJoystickRegistered(joystickID)) throw new ArgumentException("No joystick registered as " + joystickID);
        return joysticks[joystickID].Position;
    }
}
