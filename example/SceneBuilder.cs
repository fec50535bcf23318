// The engine's part: builds the scene the game's code expects, as the engine would load it.
// Every root is made inactive, wired, then woken in order, so Awake and OnEnable run on a whole
// scene as in the engine. Parts of the scene are built in the SceneBuilder.*.cs files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;

public partial class SceneBuilder
{
    public readonly bool editor;
    public readonly string levelsFolder;
    readonly List<(GameObject go, bool active)> roots = new List<(GameObject, bool)>();
    GameObject prefabRoot;

    // Managers (SceneBuilder.Managers.cs).
    public LevelManager levelManager;

    // Prefabs and levels (SceneBuilder.Prefabs.cs, SceneBuilder.Levels.cs).
    public Level levelPrefab;
    public HexPillar pillarPrefab;
    public Flower flowerPrefab;
    public Grass rockGrassPrefab, rockGrassSunnyPrefab, dirtGrassPrefab;
    public ClickEffect clickEffectPrefab, smashEffectPrefab, undoEffectPrefab;
    public readonly Dictionary<string, GameObject> doodadPrefabs = new Dictionary<string, GameObject>();
    public LevelDataList levels, unassignedLevels;
    public int[] levelGroupIndices;

    // Camera rig (SceneBuilder.Camera.cs).
    public HexFallsCamera hexCamera;
    public Camera mainCamera;

    // Environment and sound (SceneBuilder.Environment.cs).
    public Environment environment;
    public AudioManager audioManager;
    public AudioMixer mixer;

    // UI (SceneBuilder.UI.cs).
    public Canvas canvas;
    public UnityEngine.EventSystems.EventSystem eventSystem;

    SceneBuilder(bool editor, string levelsFolder)
    {
        this.editor = editor;
        this.levelsFolder = levelsFolder;
    }

    /// <summary>
    /// Builds a new scene; saves go to savePath, levels are read from levelsFolder (both default
    /// to the README's places).
    /// </summary>
    public static SceneBuilder Build(bool editor = false, string savePath = null, string levelsFolder = null)
    {
        EngineLoop.Clear();
        ResetGameEvents();
        Application.quitRequested = false;
        Screen.fullScreen = false;
        Application.persistentDataPath = savePath ?? DefaultSavePath;
        Directory.CreateDirectory(Application.persistentDataPath);
        var builder = new SceneBuilder(editor, levelsFolder ?? DefaultLevelsFolder);
        builder.prefabRoot = builder.Root("Prefabs", false);
        builder.BuildPrefabs();
        builder.LoadLevels();
        builder.BuildManagers();
        builder.BuildCameraRig();
        builder.BuildEnvironment();
        builder.BuildUI();
        builder.BuildEditorUI();
        builder.Wire();
        foreach (var root in builder.roots)
        {
            if (root.active) root.go.SetActive(true);
        }
        return builder;
    }

    /// <summary>
    /// Static events outlive a scene; a new scene starts with none, as a new run of the program would.
    /// </summary>
    static void ResetGameEvents()
    {
        foreach (var field in typeof(GameEvents).GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            field.SetValue(null, Activator.CreateInstance(field.FieldType));
        }
        foreach (var type in typeof(GameEvents).Assembly.GetTypes())
        {
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            {
                if (typeof(Delegate).IsAssignableFrom(field.FieldType)) field.SetValue(null, null);
            }
        }
    }

    public static string DefaultSavePath
    {
        get { return System.Environment.GetEnvironmentVariable("GAME_SAVE_PATH") ?? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "hexpuzzle"); }
    }

    /// <summary>
    /// The levels that ship in src/Resources/Levels, so the editor saves where they come from;
    /// outside the source tree, the copy beside the program.
    /// </summary>
    public static string DefaultLevelsFolder
    {
        get
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string source = Path.Combine(dir.FullName, "src", "Resources", "Levels");
                if (Directory.Exists(source)) return source;
            }
            return Path.Combine(AppContext.BaseDirectory, "Resources", "Levels");
        }
    }

    partial void BuildPrefabs();
    partial void LoadLevels();
    partial void BuildManagers();
    partial void BuildCameraRig();
    partial void BuildEnvironment();
    partial void BuildUI();
    partial void BuildEditorUI();
    partial void WireManagers();
    partial void WireCamera();
    partial void WireEnvironment();
    partial void WireUI();

    void Wire()
    {
        WireManagers();
        WireCamera();
        WireEnvironment();
        WireUI();
    }

    /// <summary>A scene root, inactive until the whole scene is wired.</summary>
    public GameObject Root(string name, bool active = true, bool rect = false)
    {
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.SetActive(false);
        roots.Add((go, active));
        return go;
    }

    /// <summary>A prefab: lives under the inactive prefab root, so it never wakes.</summary>
    public GameObject Prefab(string name, bool rect = false)
    {
        return Child(prefabRoot, name, rect);
    }

    public GameObject Child(GameObject parent, string name, bool rect = false)
    {
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public T Add<T>(GameObject go) where T : Component
    {
        return go.AddComponent<T>();
    }

    public T Child<T>(GameObject parent, string name, bool rect = false) where T : Component
    {
        return Child(parent, name, rect).AddComponent<T>();
    }

    /// <summary>Blank placeholder art.</summary>
    public static Material Mat(string name)
    {
        return new Material(Shader.Find("Placeholder/" + name)) { name = name };
    }

    public static AudioClip Clip(string name, float seconds)
    {
        return AudioClip.Create(name, Mathf.Max(1, (int)(seconds * 44100)), 1, 44100, false);
    }

    public static Texture2D Tex(string name, int size = 4)
    {
        return new Texture2D(size, size) { name = name };
    }
}
