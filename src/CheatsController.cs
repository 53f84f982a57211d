/*
 * Builds a cheat menu that appears only in debug builds, using Unity's immediate-mode GUI. A
 * toggle button opens a draggable window that lists the registered cheats in a scroll view, as
 * buttons and section captions. Subclasses fill the list by overriding RegisterCheatsInUI, and
 * Awake calls it before sizing anything so the list length is known. Each entry pairs a caption
 * with an Action<float> and the float it is invoked with. Awake scales the button, window and rows
 * from the reference resolution to the current screen. Start keeps a single instance alive across
 * scene loads unless onlyOnThisScene is set.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using ZenriRo;
using ZenriRo.MPShooter;
using ZenriRo.MPShooter.Server;

public class CheatsController : MonoBehaviour 
{
    /// <summary>
    /// Shared by every subclass; the first controller to run Start claims it, and any later one
    /// destroys its own GameObject.
    /// </summary>
    public static GameObject instance;
    public bool onlyOnThisScene;

    /// <summary>
    /// Reference resolution; sizes set against it are multiplied by the screen size divided by
    /// these values.
    /// </summary>
    public float targetResolutionX = 1024;
    public float targetResolutionY = 768;
    public float windowHeight = 600;
    public float windowWidth = 600;

    public Rect cheatsButtonRect = new Rect(20, 120, 200, 80);
	private Rect _windowRect = new Rect(20, 20, 320, 350);
    private Rect _scrollRect = new Rect(20, 20, 300, 300);
    private Rect _scrollActiveRect = new Rect(0, 0, 400, 400);
    private Vector2 _scrollPosition = Vector2.zero;
    private int _elementsCount = 2;

    public float listElementHeight = 80;
    public float elmentsPadding = 30;
    private Vector2 elementsOffset;

    private bool _showWindow;
    /// <summary>
    /// Screen height over targetResolutionY, used to scale row height, padding and the close
    /// button.
    /// </summary>
    private float _heightFix = 1;

    private class CheatListElement
    {
        public string caption = string.Empty;
        public bool isSeparator;
        public Action<float> cheatFunction;
        public float param;
    }

    List<CheatListElement> _cheatsElements = new List<CheatListElement>();
    private bool isAllCheatsRegistered;

    /// <summary>
    /// The order matters: cheats are registered first so the content height can count them, and the
    /// window rect is resized before GetScrolViewRect derives the scroll area from it.
    /// </summary>
    protected virtual void Awake()
    {
        RegisterCheatsInUI();

        _heightFix = Screen.height / targetResolutionY;

        FixWindowSizeToResolution();
        FixButtonSizeToResolution();

		_scrollRect = GetScrolViewRect();

		listElementHeight *= _heightFix;
		elmentsPadding *= _heightFix;

        _elementsCount = _cheatsElements.Count + 1;

        // The content height reserves two rows beyond the entries; with three entries and a height
        // factor of 2, rows are 160 with 60 padding, so the height is (160 + 60) * (4 + 1) = 1100.
        _scrollActiveRect = new Rect(0, 0, _scrollRect.width, (listElementHeight + elmentsPadding) * (_elementsCount + 1));
    }

    protected virtual void Start()
    {
        // Awake has already run on a duplicate, so it built its own list before being destroyed
        // here.
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this.gameObject;

        if (!onlyOnThisScene)
            DontDestroyOnLoad(this.gameObject);
    }

    void OnGUI()
    {
        // Outside development builds nothing is drawn, so neither the button nor the window can be
        // reached.
        if (!Debug.isDebugBuild)
            return;

        if (GUI.Button(cheatsButtonRect, "Cheats"))
        {
            _showWindow = !_showWindow;
        }

        if (_showWindow)
        {
            // GUI.Window returns the rect after any dragging, and storing it keeps the window's
            // position from frame to frame.
            _windowRect = GUI.Window(0, _windowRect, DoMyWindow, "Cheats");
        }
    }

    void DoMyWindow(int windowID)
    {
        _scrollPosition = GUI.BeginScrollView(_scrollRect, _scrollPosition, _scrollActiveRect);

        CheatListElement element = null;
        //cheats
        for (int i = 0; i < _cheatsElements.Count; i++)
        {
            // Rows are placed in scroll-view coordinates, one every row height plus padding, in
            // registration order.
            elementsOffset.y = (listElementHeight + elmentsPadding) * i;
            element = _cheatsElements[i];
            if (!element.isSeparator)
            {
                if (GUI.Button(new Rect(0, elementsOffset.y, _scrollRect.width, listElementHeight), element.caption))
                {
                    // Entries with no action, such as captions, produce no call.
                    if (element.cheatFunction != null)
                        element.cheatFunction(element.param);
                }
            }
            else
            {
                GUI.Label(new Rect(0, elementsOffset.y, _scrollRect.width, listElementHeight), element.caption);
            }
        }

        GUI.EndScrollView();

        float buttonSize = 60 * _heightFix;

        // The close button sits in the window's top-right corner in window coordinates; this
        // function runs only while the window is shown, so the toggle here always hides it.
        if (GUI.Button(new Rect(_windowRect.width - buttonSize, 0, buttonSize, buttonSize), "X"))
        {
            _showWindow = !this._showWindow;
        }

        // Make the window draggable
        GUI.DragWindow();
    }

    private void FixWindowSizeToResolution()
    {
        float heightKoef = (float)Screen.height / targetResolutionY;
        float widthKoef = (float)Screen.width / targetResolutionX;

        windowWidth *= widthKoef;
        windowHeight *= heightKoef;

        // Centres the scaled window on screen; a 2048x1536 screen doubles 600x600 to 1200x1200,
        // placed at (424, 168).
        _windowRect = new Rect(Screen.width / 2 - windowWidth / 2, Screen.height / 2 - windowHeight / 2, windowWidth, windowHeight);
    }

    private void FixButtonSizeToResolution()
    {
        float heightKoef = (float)Screen.height / targetResolutionY;
        float widthKoef = (float)Screen.width / targetResolutionX;

        // Position and size are scaled per axis, so the toggle button keeps its relative place on
        // screen.
        cheatsButtonRect = new Rect(cheatsButtonRect.x * widthKoef,
                                    cheatsButtonRect.y * heightKoef,
                                    cheatsButtonRect.width * widthKoef,
                                    cheatsButtonRect.height * heightKoef);
    }

    /// <summary>
    /// Returns a rect in window coordinates covering the middle 75% of the width and 65% of the
    /// height; for a 1200x1200 window that is (150, 210, 900, 780).
    /// </summary>
    private Rect GetScrolViewRect()
    {
        float w = _windowRect.width * 0.75f;
        float h = _windowRect.height * 0.65f;
        float x = _windowRect.width / 2 - w / 2;
        float y = _windowRect.height / 2 - h / 2;

        return new Rect(x, y, w, h);
    }

    protected void ShowCheatWindow()
    {
        _showWindow = true;
    }

    protected void HideCheatWindow()
    {
        _showWindow = false;
    }

    /// <summary>
    /// The base version adds no entries; it only sets isAllCheatsRegistered, and returns early once
    /// that is set.
    /// </summary>
    protected virtual void RegisterCheatsInUI()
    {
        if (isAllCheatsRegistered)
            return;

        isAllCheatsRegistered = true;
    }

    protected void RegisterCheatInUI(string caption, Action<float> action, float param)
    {
        RegisterCheatInUI(caption, action, param, false);
    }

    /// <summary>
    /// Appends to the end of the list, so call order is display order; a separator is drawn as a
    /// plain label and its action is never invoked.
    /// </summary>
    protected void RegisterCheatInUI(string caption, Action<float> action, float param, bool isSeparator)
    {
        CheatListElement cheat = new CheatListElement();
        cheat.caption = caption;
		cheat.isSeparator = isSeparator;
        cheat.cheatFunction = action;
        cheat.param = param;
        _cheatsElements.Add(cheat);
    }
}

public class CheatsForCurrentTemplate : CheatsController
{
    void Awake()
    {
        // Calls through to the base so that registration, scaling and the single-instance check
        // still run for this type.
        base.Awake();
    }

    void Start()
    {
        base.Start();
    }

    protected override void RegisterCheatsInUI()
    {
        RegisterCheatInUI("Toggle Console", ToggleConsole, 0);
        RegisterCheatInUI("Oher", null, 0, true);

        RegisterCheatInUI("Exit", Exit, 0);
    }

    void Exit(float param)
    {
        Application.Quit();
    }

    void ToggleConsole(float param)
    {
        DebugConsole.instance.Toggle();
        // Goes through the base class's protected helper because _showWindow is private there.
        HideCheatWindow();
    }
}


public class CheatsForCurrentProject : CheatsController
{
    void Awake()
    {
        base.Awake();
    }

    void Start()
    {
        base.Start();
    }

    protected override void RegisterCheatsInUI()
    {
        RegisterCheatInUI("Toggle Console", ToggleConsole, 0);

        RegisterCheatInUI("Game", null, 0, true);
		// Adds the currency, reports it to analytics under the "Cheat" source, then writes the
		// local save.
		RegisterCheatInUI("Add 100 000 SC", (f) => {
		    int count = 100000;
			Env.localUser.inventory.money.AddSC(count);
		    ProjectAnalytics.SCIncome("Cheat", count);
			Env.localUser.LocalSave();
		}, 0);

        RegisterCheatInUI("Server", null, 0, true);
        // These lambdas ignore their float argument, so the registered param has no effect.
        RegisterCheatInUI("SignIn", (f) => GameServer.SignUp("Player", "login", "pass", "RU"), 0);
        RegisterCheatInUI("Rename", (f) => GameServer.Rename("User"), 0);
        
        // The 10 registered here reaches SubmitScoresToServer as the score.
        RegisterCheatInUI("Submit 10 scores", SubmitScoresToServer, 10);
        RegisterCheatInUI("Submit test save", (f) => {
            GameServer.SubmitSave(
                "<?xml version=\"1.0\" encoding=\"utf-16\"?> " + "\n" +
                " <data dver=\"0\" sTS=\"0\" n=\"Tester\" xp=\"0\" sc=\"1000\" hc=\"0\" lvl=\"1\" energy=\"10\" ecTS=\"0\" selW=\"pistol_1\" selA=\"Bomb\" selH=\"\"> " + "\n" +
                "  <inv>\n    <im i=\"pistol_1\" c=\"1\" /> \n    <im i=\"Bomb\" c=\"10\" />\n  </inv>\n" +
                "</data>");
        }, 10);
        // For the server entries written as lambdas, the registered 10 is unused because their
        // argument is ignored.
        RegisterCheatInUI("GetSave", (f) => GameServer.GetSave(), 10);
        RegisterCheatInUI("Spend Energy", (f) => Env.localUser.ConsumeEnergy(1), 10);
        RegisterCheatInUI("Spend 5 Energy", (f) => Env.localUser.ConsumeEnergy(5), 10);
        RegisterCheatInUI("Get Win Reward", (f) => GameServer.GetWinReward(), 10);
		RegisterCheatInUI("ValidateIAP", (f) => GameServer.ValidateIAP("com.iap.bundle", "SANDBOX", "{\"json\":\"[This is the original JSON returned by Google Play]\",\"developerPayload\":\"[If submitted with the purchase request]\",\"signature\":\"[Generated by Google Play]\"}"), 10);
		RegisterCheatInUI("Get IAP Values", (f) => GameServer.GetIAPValues(), 10);

        RegisterCheatInUI("Show Ad", (f) => IAPController.ShowVideoAd(), 10);

        RegisterCheatInUI("Add level", (f) => 
                    {
                        // Adds exactly the XP still missing for the next level; for example, xp 40
                        // with xpForNextLevel 100 adds 60, and nothing happens when xpForNextLevel
                        // is zero or less.
                        if (Env.localUser.xpForNextLevel > 0)
                        {
                            Env.localUser.AddXP(Env.localUser.xpForNextLevel - Env.localUser.xp);
                        }
                    }, 
            10);

        RegisterCheatInUI("Oher", null, 0, true);

        RegisterCheatInUI("Delete Local Save", DeleteLocalSave, 0);

        RegisterCheatInUI("Exit", Exit, 0);
    }

    private void Exit(float param)
    {
        Application.Quit();
    }

    void ToggleConsole(float param)
    {
        DebugConsole.instance.Toggle();
        HideCheatWindow();
    }

    private void DeleteLocalSave(float param)
    {
        // Clears every PlayerPrefs key and writes the change out at once, before the application
        // quits.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        Application.Quit();
    }

    private void SubmitScoresToServer(float param)
    {
        // The cast truncates toward zero, so a param of 10.9 would submit 10.
        int score = (int)param;
        GameServer.SubmitScores(score);
    }
}
