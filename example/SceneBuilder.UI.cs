// The UI: the main canvas with the screen manager and its screens' base, the HUD (undo, restart,
// menu, title, next button), the menu with its options, languages and level select, the credits
// and thanks screens, the tutorial hand; the event system, the input manager and the selection
// marker. Buttons are named for the example's click command; their clicks are persistent
// listeners, as the inspector saves them.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class SceneBuilder
{
    /// <summary>
    /// References to the UI pieces built here, filled in by BuildUI and its helpers; WireUI reads
    /// selectionMarker.
    /// </summary>
    public ScreenManager screenManager;
    public InputManager inputManager;
    public SelectionMarker selectionMarker;
    public TutorialHand tutorialHand;
    public MainMenu mainMenu;
    public LevelSelect levelSelect;
    public CreditsSequence creditsSequence;

    /// <summary>The screens' parent, whose anchors ScreenManager fits to the safe area.</summary>
    GameObject uiBase;

    /// <summary>
    /// Set by BuildOptions and wired to LevelSelect.Show in BuildHud, so BuildOptions has to run
    /// before that wiring.
    /// </summary>
    Button uiSelectLevelButton;

    /// <summary>Buttons whose click calls a LevelManager method, wired once the managers are.</summary>
    readonly List<(Button button, string method)> uiLevelManagerCalls = new List<(Button, string)>();

    /// <summary>
    /// Anchor points in the parent's normalised space, from (0, 0) at the bottom left to (1, 1) at
    /// the top right. Positions given with them are offsets in canvas units from that point, and
    /// the two sizes are in the same units.
    /// </summary>
    static readonly Vector2 UiCentre = new Vector2(.5f, .5f);
    static readonly Vector2 UiTopLeft = new Vector2(0f, 1f);
    static readonly Vector2 UiTopRight = new Vector2(1f, 1f);
    static readonly Vector2 UiBottom = new Vector2(.5f, 0f);
    static readonly Vector2 UiLeft = new Vector2(0f, .5f);
    static readonly Vector2 UiButtonSize = new Vector2(100f, 100f);
    static readonly Vector2 UiMenuItemSize = new Vector2(600f, 60f);

    /// <summary>
    /// The scaler matches height only: at 2560 by 1440 the canvas scales by 1440 / 1080, about
    /// 1.33, and the width follows from the aspect ratio. Base and the screen manager's list exist
    /// before BuildHud, which adds the HUD screen to both. Credits and thanks are children of the
    /// canvas, not of Base.
    /// </summary>
    partial void BuildUI()
    {
        var canvasObject = Root("Canvas", true, true);
        canvas = Add<Canvas>(canvasObject);
        var scaler = Add<CanvasScaler>(canvasObject);
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 1f;
        Add<MainCanvas>(canvasObject);
        Add<AttractVideoPlayer>(canvasObject);

        uiBase = UiStretch(canvasObject, "Base");
        screenManager = Add<ScreenManager>(canvasObject);
        screenManager.baseRect = (RectTransform)uiBase.transform;
        screenManager.screens = new List<UiScreen>();

        // The input manager gets the event system and canvas built just above.
        eventSystem = Add<EventSystem>(Root("EventSystem"));
        inputManager = Add<InputManager>(Root("InputManager"));
        inputManager.eventSystem = eventSystem;
        inputManager.canvas = canvas;

        BuildHud();
        BuildCredits(canvasObject);
        BuildThanks(canvasObject);
        BuildSelectionMarker();
    }

    /// <summary>
    /// Builds the HUD screen and everything under it: the three top-right buttons, the title, the
    /// next-level button, the main menu with its options, languages and level select, and the
    /// tutorial hand. Order matters here: mainMenu is created before BuildOptions and
    /// BuildLanguages wire buttons to it, and BuildOptions sets uiSelectLevelButton before the
    /// level select is hooked to it.
    /// </summary>
    void BuildHud()
    {
        var hud = UiNewScreen(UiScreen.Id.HUD);

        // Undo and Restart are only recorded here; their LevelManager calls are attached in
        // WireUI. With x at -320, -200 and -80 the three buttons are 120 apart, which leaves 20
        // between 100-wide buttons.
        uiLevelManagerCalls.Add((UiButton(hud, "Undo", UiTopRight, new Vector2(-320f, -80f), UiButtonSize), nameof(LevelManager.Undo)));
        uiLevelManagerCalls.Add((UiButton(hud, "Restart", UiTopRight, new Vector2(-200f, -80f), UiButtonSize), nameof(LevelManager.RestartLevel)));
        var menuButton = UiButton(hud, "Menu", UiTopRight, new Vector2(-80f, -80f), UiButtonSize);

        // The title's placeholder logo, shown while the camera waits above a level.
        var titleObject = UiStretch(hud, "Title");
        var title = Add<Title>(titleObject);
        title.screen = UiStretch(titleObject, "Title Screen");
        title.screen.SetActive(false);
        // The logo sits 300 above the centre and is 800 by 200.
        UiImage(title.screen, "Logo", UiCentre, new Vector2(0f, 300f), new Vector2(800f, 200f));

        var nextObject = UiStretch(hud, "Next Level Button");
        var next = Add<NextLevelButton>(nextObject);
        next.button = UiButton(nextObject, "Next", UiBottom, new Vector2(0f, 150f), new Vector2(200f, 100f));
        // The next button starts hidden and calls NextLevelButton.Click.
        next.button.onClick.AddPersistentListener(next.Click);
        next.button.gameObject.SetActive(false);

        // The menu; its screens wake when first shown, after the managers' Start.
        var menuObject = UiStretch(hud, "Main Menu");
        mainMenu = Add<MainMenu>(menuObject);
        // The menu button toggles the menu directly, as mainMenu exists by this point.
        menuButton.onClick.AddPersistentListener(mainMenu.Toggle);
        mainMenu.optionsScreen = UiList(menuObject, "Options");
        mainMenu.languagesScreen = UiStretch(menuObject, "Languages");
        mainMenu.optionsScreen.SetActive(false);
        mainMenu.languagesScreen.SetActive(false);
        BuildOptions(mainMenu.optionsScreen);
        BuildLanguages(mainMenu.languagesScreen);

        var levelSelectObject = UiStretch(menuObject, "Level Select");
        levelSelect = Add<LevelSelect>(levelSelectObject);
        levelSelect.screen = UiStretch(levelSelectObject, "Level Select Screen");
        levelSelect.screen.SetActive(false);
        // uiSelectLevelButton was set by BuildOptions a few lines up; before that call it would
        // still be unassigned.
        uiSelectLevelButton.onClick.AddPersistentListener(levelSelect.Show);
        // Measured from the left edge, Previous is at 250, Play at 400 and NextLevel at 550, so
        // Play sits between the two arrows, with Back 150 below Play.
        UiButton(levelSelect.screen, "Previous", UiLeft, new Vector2(250f, 0f), UiButtonSize).onClick.AddPersistentListener(levelSelect.SelectPrevious);
        UiButton(levelSelect.screen, "NextLevel", UiLeft, new Vector2(550f, 0f), UiButtonSize).onClick.AddPersistentListener(levelSelect.SelectNext);
        UiButton(levelSelect.screen, "Play", UiLeft, new Vector2(400f, 0f), UiButtonSize).onClick.AddPersistentListener(levelSelect.Play);
        var back = UiButton(levelSelect.screen, "Back", UiLeft, new Vector2(400f, -150f), UiMenuItemSize);
        back.onClick.AddPersistentListener(levelSelect.Back);
        UiLabel(back.gameObject, "BackLabel", "BACK /");

        // Under the HUD, so the hand's animator rests while the editor's screens show.
        BuildTutorialHand(hud.gameObject);
    }

    /// <summary>
    /// Fills the options list in the order the items are added: four setting toggles, then
    /// fullscreen, language, select level, new game, exit and back, ten items in all. Ten items 60
    /// high with 10 spacing add up to 690, within the list's height of 800.
    /// </summary>
    void BuildOptions(GameObject options)
    {
        // The last argument is the toggle's default value: 1 for sound, music and haptics, and 0
        // for level numbers.
        UiSettingToggle(options, "Sound", SettingsManager.SaveKey.Sound, "SETTINGS_SOUND", 1);
        UiSettingToggle(options, "Music", SettingsManager.SaveKey.Music, "SETTINGS_MUSIC", 1);
        UiSettingToggle(options, "Haptics", SettingsManager.SaveKey.Haptics, "SETTINGS_HAPTICS", 1);
        UiSettingToggle(options, "LevelNumbers", SettingsManager.SaveKey.ShowLevelNumbers, "SETTINGS_LEVEL_NUMBERS", 0);

        TextMeshProUGUI label;
        // Fullscreen and language start with empty labels; their components hold the localization
        // key and the label.
        var fullscreenButton = UiMenuItem(options, "Fullscreen", "", out label);
        var fullscreen = Add<FullscreenToggle>(fullscreenButton.gameObject);
        fullscreen.localizationKey = "SETTINGS_FULLSCREEN";
        fullscreen.label = label;
        fullscreenButton.onClick.AddPersistentListener(fullscreen.Toggle);

        var languageButton = UiMenuItem(options, "Language", "", out label);
        var language = Add<LanguageSelector>(languageButton.gameObject);
        language.localizationKey = "SETTINGS_LANGUAGE";
        language.label = label;
        // The language line opens the languages screen through the main menu rather than toggling
        // a setting.
        languageButton.onClick.AddPersistentListener(mainMenu.ShowLanguages);

        // The labels from here on have no component of their own that sets them. LevelSelect is
        // made after the options; the select-level button is wired to it there.
        uiSelectLevelButton = UiMenuItem(options, "SelectLevel", "SELECT LEVEL /", out label);
        Add<SelectLevelMenuItem>(uiSelectLevelButton.gameObject).button = uiSelectLevelButton;

        var newGameButton = UiMenuItem(options, "NewGame", "NEW GAME /", out label);
        // New game gets two listeners: Close here, and LevelManager.NewGame added later in WireUI,
        // so Close comes first in the button's list.
        newGameButton.onClick.AddPersistentListener(mainMenu.Close);
        uiLevelManagerCalls.Add((newGameButton, nameof(LevelManager.NewGame)));

        var exitButton = UiMenuItem(options, "Exit", "EXIT /", out label);
        var exit = Add<ExitMenuItem>(exitButton.gameObject);
        exit.button = exitButton;
        exitButton.onClick.AddPersistentListener(exit.Exit);

        // Back closes the menu, the same call as new game's first listener.
        UiMenuItem(options, "Back", "BACK /", out label).onClick.AddPersistentListener(mainMenu.Close);
    }

    /// <summary>
    /// Builds the languages screen: a list that LanguageMenu fills from one item prefab, and a back
    /// button. The prefab's button calls SelectLanguage on its own LanguageMenuItem; its label
    /// starts empty, and the item holds the native-name key.
    /// </summary>
    void BuildLanguages(GameObject languages)
    {
        var list = UiList(languages, "Language List");
        var item = Prefab("LanguageMenuItem", true);
        UiSize(item, UiCentre, Vector2.zero, UiMenuItemSize);
        Add<Image>(item);
        var itemButton = Add<Button>(item);
        var menuItem = Add<LanguageMenuItem>(item);
        menuItem.localizationKey = "SETTINGS_LANGUAGE_NATIVE";
        menuItem.label = UiLabel(item, "LanguageItemLabel", "");
        itemButton.onClick.AddPersistentListener(menuItem.SelectLanguage);
        Add<LanguageMenu>(list).menuItemPrefab = menuItem;

        // Back sits 400 from the left and 450 below the middle, and it returns to the options
        // screen rather than closing the menu.
        var back = UiButton(languages, "Back", UiLeft, new Vector2(400f, -450f), UiMenuItemSize);
        back.onClick.AddPersistentListener(mainMenu.ShowOptions);
        UiLabel(back.gameObject, "BackLabel", "BACK /");
    }

    /// <summary>
    /// The credit screens under their root, shown one at a time; the first plays the title's
    /// "Show", the second-last "Idle" and "FadeOut", the last (the thank-you) "FadeIn" and "FadeOut".
    /// </summary>
    void BuildCredits(GameObject canvasObject)
    {
        // Screens are assigned roles by index. With four texts, the title animator goes on screen
        // 0, the second-last on screen 2 and the last on screen 3, so screen 1 has none. Adding a
        // text moves the second-last and last roles to the new end.
        var creditsObject = UiStretch(canvasObject, "Credits");
        creditsSequence = Add<CreditsSequence>(creditsObject);
        creditsSequence.startTime = 1f;
        creditsSequence.timeBetweenScreens = 2f;
        var screenRoot = UiStretch(creditsObject, "Credit Screens");
        creditsSequence.screenRoot = screenRoot.transform;

        string[] texts = { "CREDITS", "DESIGN AND CODE", "MUSIC AND SOUND", "THANK YOU FOR PLAYING" };
        var screens = new GameObject[texts.Length];
        for (int i = 0; i < texts.Length; i++)
        {
            // Every credit screen starts inactive, with one label stretched over it.
            screens[i] = UiStretch(screenRoot, "Credit Screen " + i);
            screens[i].SetActive(false);
            UiLabel(screens[i], "Credit " + i, texts[i]);
        }

        var titleController = new RuntimeAnimatorController { name = "Credits Title" };
        titleController.AddState("Show", 1f);
        creditsSequence.titleAnimator = UiAnimator(screens[0], titleController);

        var secondLastController = new RuntimeAnimatorController { name = "Credits Second Last" };
        secondLastController.AddState("Idle", 1f, true);
        secondLastController.AddState("FadeOut", 1f);
        creditsSequence.secondLastAnimator = UiAnimator(screens[texts.Length - 2], secondLastController);

        var lastController = new RuntimeAnimatorController { name = "Credits Last" };
        lastController.AddState("FadeIn", 1f);
        lastController.AddState("FadeOut", 1f);
        creditsSequence.lastAnimator = UiAnimator(screens[texts.Length - 1], lastController);
    }

    /// <summary>
    /// The thanks image sits at the canvas centre, 800 by 200, outside Base. Its animator moves
    /// between Hidden and Shown as the lower-case show flag is set and cleared.
    /// </summary>
    void BuildThanks(GameObject canvasObject)
    {
        var thanksObject = UiImage(canvasObject, "Thanks", UiCentre, Vector2.zero, new Vector2(800f, 200f)).gameObject;
        var thanks = Add<ThanksScreen>(thanksObject);
        thanks.rect = (RectTransform)thanksObject.transform;

        var controller = new RuntimeAnimatorController { name = "Thanks" };
        controller.AddParameter("show", AnimatorControllerParameterType.Bool);
        var hidden = controller.AddState("Hidden", 1f, true);
        var shown = controller.AddState("Shown", 1f, true);
        hidden.AddTransition(shown).AddCondition(AnimatorConditionMode.If, 0f, "show");
        shown.AddTransition(hidden).AddCondition(AnimatorConditionMode.IfNot, 0f, "show");
        thanks.animator = UiAnimator(thanksObject, controller);
    }

    /// <summary>
    /// The hand's demonstration loops while "Show" is set; its events press the pillar, hit the
    /// bottom, smash and let go.
    /// </summary>
    void BuildTutorialHand(GameObject parent)
    {
        // The hand is a 100 by 100 image at the centre, and it keeps two sprites, one for the hand
        // and one for the cursor.
        var image = UiImage(parent, "Tutorial Hand", UiCentre, Vector2.zero, UiButtonSize);
        var handObject = image.gameObject;
        tutorialHand = Add<TutorialHand>(handObject);
        tutorialHand.rect = (RectTransform)handObject.transform;
        tutorialHand.tutorialImage = image;
        tutorialHand.handTexture = UiSprite("Hand");
        tutorialHand.cursorTexture = UiSprite("Cursor");

        var controller = new RuntimeAnimatorController { name = "Tutorial Hand" };
        controller.AddParameter("Show", AnimatorControllerParameterType.Bool);
        var hidden = controller.AddState("Hidden", 1f, true);
        // Within the Demo state of length 2, Press comes at .25, hitBottom at .75, Smash at 1 and
        // Release at 1.25. Clearing Show returns the hand to Hidden.
        var demo = controller.AddState("Demo", 2f, true);
        demo.AddEvent(.25f, "Press");
        demo.AddEvent(.75f, "hitBottom");
        demo.AddEvent(1f, "Smash");
        demo.AddEvent(1.25f, "Release");
        hidden.AddTransition(demo).AddCondition(AnimatorConditionMode.If, 0f, "Show");
        demo.AddTransition(hidden).AddCondition(AnimatorConditionMode.IfNot, 0f, "Show");
        tutorialHand.animator = UiAnimator(handObject, controller);
    }

    /// <summary>The world marker over the selected pillar: top, sides and hover highlight.</summary>
    void BuildSelectionMarker()
    {
        // A root object, not under the canvas; each of its three renderers gets its own selection
        // material.
        var markerObject = Root("SelectionMarker");
        selectionMarker = Add<SelectionMarker>(markerObject);
        selectionMarker.top = Add<MeshRenderer>(Child(markerObject, "Top"));
        selectionMarker.top.sharedMaterial = Mat("SelectionTop");
        selectionMarker.sides = Add<MeshRenderer>(Child(markerObject, "Sides"));
        selectionMarker.sides.sharedMaterial = Mat("SelectionSides");
        selectionMarker.highlight = Add<MeshRenderer>(Child(markerObject, "Highlight"));
        selectionMarker.highlight.sharedMaterial = Mat("SelectionHighlight");

        var controller = new RuntimeAnimatorController { name = "Selection Marker" };
        controller.AddParameter("Click", AnimatorControllerParameterType.Trigger);
        var idle = controller.AddState("Idle", 1f, true);
        var click = controller.AddState("Click", .25f);
        // The Click trigger enters Click from any state, and after .25 the animator returns to
        // Idle by exit time.
        controller.AddAnyStateTransition(click).AddCondition(AnimatorConditionMode.If, 0f, "Click");
        click.AddTransition(idle).hasExitTime = true;
        selectionMarker.animator = UiAnimator(markerObject, controller);
    }

    /// <summary>
    /// Runs once levelManager exists: each recorded button gets a delegate bound to levelManager by
    /// method name. The names come from nameof, so they exist on LevelManager. CreateDelegate
    /// throws ArgumentException if a method cannot bind to UnityAction, for example one that takes
    /// parameters.
    /// </summary>
    partial void WireUI()
    {
        foreach (var call in uiLevelManagerCalls)
        {
            call.button.onClick.AddPersistentListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), levelManager, call.method));
        }
        // The marker takes the click, smash and undo effect prefabs from their fields.
        selectionMarker.clickEffect = clickEffectPrefab;
        selectionMarker.smashEffect = smashEffectPrefab;
        selectionMarker.undoEffect = undoEffectPrefab;
    }

    /// <summary>A screen under the base, stretched over it, listed with the screen manager.</summary>
    UiScreen UiNewScreen(UiScreen.Id id)
    {
        // Named after its id, placed under Base and added to screenManager.screens in build order.
        var screen = Add<UiScreen>(UiStretch(uiBase, id.ToString()));
        screen.id = id;
        screenManager.screens.Add(screen);
        return screen;
    }

    static RectTransform UiSize(GameObject go, Vector2 anchor, Vector2 position, Vector2 size)
    {
        // With the min and max anchors at one point, sizeDelta is the full size, so UiButtonSize
        // gives a 100 by 100 rect placed at position from the anchor.
        var rect = (RectTransform)go.transform;
        rect.anchorMin = anchor;
        rect.anchorMax = anchor;
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }

    /// <summary>A rect filling its parent.</summary>
    GameObject UiStretch(GameObject parent, string name)
    {
        // Anchors at 0 and 1 with a zero sizeDelta make the rect the same size as its parent.
        var go = Child(parent, name, true);
        var rect = (RectTransform)go.transform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        return go;
    }

    /// <summary>
    /// Overload for a component parent; it uses that component's game object.
    /// </summary>
    GameObject UiStretch(Component parent, string name)
    {
        return UiStretch(parent.gameObject, name);
    }

    /// <summary>A placeholder picture; it does not catch the pointer.</summary>
    Image UiImage(GameObject parent, string name, Vector2 anchor, Vector2 position, Vector2 size)
    {
        var go = Child(parent, name, true);
        UiSize(go, anchor, position, size);
        var image = Add<Image>(go);
        image.raycastTarget = false;
        return image;
    }

    /// <summary>A text filling its parent; it does not catch the pointer.</summary>
    TextMeshProUGUI UiLabel(GameObject parent, string name, string text)
    {
        var label = Add<TextMeshProUGUI>(UiStretch(parent, name));
        label.text = text;
        label.raycastTarget = false;
        return label;
    }

    Button UiButton(GameObject parent, string name, Vector2 anchor, Vector2 position, Vector2 size)
    {
        // The Image gives the button a graphic that takes pointer hits; the labels and images
        // added over it do not take them.
        var go = Child(parent, name, true);
        UiSize(go, anchor, position, size);
        Add<Image>(go);
        return Add<Button>(go);
    }

    Button UiButton(Component parent, string name, Vector2 anchor, Vector2 position, Vector2 size)
    {
        return UiButton(parent.gameObject, name, anchor, position, size);
    }

    /// <summary>A panel on the left half that stacks its children top to bottom.</summary>
    GameObject UiList(GameObject parent, string name)
    {
        // Anchored at the left middle, 400 in, as wide as a menu item and 800 tall; its children
        // are stacked 10 apart.
        var go = Child(parent, name, true);
        UiSize(go, UiLeft, new Vector2(400f, 0f), new Vector2(UiMenuItemSize.x, 800f));
        Add<VerticalLayoutGroup>(go).spacing = 10f;
        return go;
    }

    /// <summary>A menu line: a button and its label.</summary>
    Button UiMenuItem(GameObject parent, string name, string text, out TextMeshProUGUI label)
    {
        // Anchored at the top left with no offset, so inside a list the layout group places it.
        // The label is named after the item with Label appended.
        var button = UiButton(parent, name, UiTopLeft, Vector2.zero, UiMenuItemSize);
        label = UiLabel(button.gameObject, name + "Label", text);
        return button;
    }

    /// <summary>
    /// A menu line whose SettingToggle keeps the save key, localization key, default value and
    /// label, and whose click calls Toggle; its label starts empty.
    /// </summary>
    void UiSettingToggle(GameObject parent, string name, SettingsManager.SaveKey key, string localizationKey, int defaultValue)
    {
        TextMeshProUGUI label;
        var button = UiMenuItem(parent, name, "", out label);
        var toggle = Add<SettingToggle>(button.gameObject);
        toggle.key = key;
        toggle.localizationKey = localizationKey;
        toggle.defaultValue = defaultValue;
        toggle.label = label;
        button.onClick.AddPersistentListener(toggle.Toggle);
    }

    /// <summary>
    /// Also used for world objects, such as the selection marker.
    /// </summary>
    Animator UiAnimator(GameObject go, RuntimeAnimatorController controller)
    {
        var animator = Add<Animator>(go);
        animator.runtimeAnimatorController = controller;
        return animator;
    }

    static Sprite UiSprite(string name)
    {
        // A 4 by 4 sprite from the texture of the same name, pivoted at its centre.
        var sprite = Sprite.Create(Tex(name), new Rect(0f, 0f, 4f, 4f), new Vector2(.5f, .5f));
        sprite.name = name;
        return sprite;
    }
}
