/*
 * Runs level flow. It loads levels by list index or by asset, keeps a stack of undo snapshots,
 * records completion in the progress metadata, and moves to the next level through a camera
 * transition. Each loaded level is played on a clone of its asset; only the editor save methods
 * write that clone back. Start builds the metadata and resumes at the saved level index, so the
 * metadata-backed properties are meaningful only after Start. Test mode swaps the level that
 * restarts reload for a clone of the edited state, and restores the asset reference when the test
 * ends.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEditor;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; other classes reach the manager through it.
    /// </summary>
    public static LevelManager Instance;



    public LevelDataList levels;
    /// <summary>
    /// Levels made or copied in the editor are added here rather than to levels, and deleting a
    /// level removes it from both lists.
    /// </summary>
    public LevelDataList unassignedLevels;

    public int currentLevelIndex;
    /// <summary>
    /// Scene object playing the level; its data is a clone of currentLevelData, switched or rebuilt
    /// by LoadLevel.
    /// </summary>
    public Level currentLevel;
    public Level blankLevelPrefab;
    /// <summary>
    /// The level RestartLevel reloads from; during a test it is a clone of the edited data rather
    /// than an asset.
    /// </summary>
    public LevelData currentLevelData;
    public LevelData newLevelData;

    public Flower flowerPrefab;
    public Grass rockGrassPrefab;
    public Grass rockGrassSunnyPrefab;
    public Grass dirtGrassPrefab;

    public LevelMetadataList metadata;

    /// <summary>
    /// Both read metadata, which Start replaces with a fresh list built from levels and
    /// levelGroupIndices.
    /// </summary>
    public int maxSelectableLevel { get { return metadata.maxSelectableLevel; } }
    public int maxLevelUnlocked { get { return metadata.maxIndexUnlocked; } }

    public enum EditMode
    {
        Manipulate,
        Paint,
        Flowers,
        Water
    }

    public EditMode editMode { get; set; } = EditMode.Manipulate;

    public bool editorMode = false;
    public bool paused = false;

    public bool batchSaving = false;

    public bool showPauseButtonAtGameStart = false;

    public enum TutorialState
    {
        Waiting,
        Showing,
        CompleteWaiting,
        Complete
    }

    public TutorialState tutorialState { get; set; } = TutorialState.Waiting;

    public int[] levelGroupIndices;
    /// <summary>
    /// LoadLevel skips saving progress when this is true.
    /// </summary>
    public bool onLastLevel { get { return currentLevelIndex == levels.Count - 1; } }

    /// <summary>
    /// Each entry holds a clone of the level data taken before a change; the stack depth is
    /// recorded as the move count when the level is completed.
    /// </summary>
    private Stack<UndoData> undoStack = new Stack<UndoData>();

    public float lastUndoTime = 0;

    public void Pause()
    {
        SetPaused(true);
    }

    public void UnPause()
    {
        SetPaused(false);
    }

    private void SetPaused(bool pause)
    {
        // A time scale of zero also stalls WaitForSeconds, so the completion coroutine waits while
        // the game is paused.
        Time.timeScale = pause ? 0 : 1;
        paused = pause;
    }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        Application.targetFrameRate = 60;

        metadata = new LevelMetadataList();
        metadata.Init(levels, levelGroupIndices);


        // Resumes at the level index last stored by LoadLevel.
        InitGame(StorageManager.Instance.GetInt(StorageManager.SaveKey.CurrentLevel));
    }

    public void LoadLevel(int levelIndex)
    {
        currentLevelIndex = levelIndex;

        // The last level's index is not stored, so a later start resumes at whichever index was
        // stored before it.
        if (!onLastLevel)
        {
            StorageManager.Instance.SetInt(StorageManager.SaveKey.CurrentLevel, currentLevelIndex);
            StorageManager.Instance.Save();
        }


        LoadLevel(levels[levelIndex]);
    }

    public void LoadLevel(LevelData level)
    {
        undoStack.Clear();
        currentLevelData = level;

        // Outside the editor a Level of the same grid size is reused and switched to a fresh
        // clone; in editor mode, or when the grid size changes, the old Level and its data clone
        // are destroyed and a blank one is built. Either way play works on a clone, so the asset
        // stays unchanged.
        if (currentLevel != null && currentLevel.data.gridSize == level.gridSize && !editorMode)
        {
            currentLevel.SwitchLevel(Instantiate(level));
            currentLevel.name = level.name;
        }
        else
        {
            if (currentLevel != null)
            {
                // The data clone was made by this method, so it is destroyed along with the object
                // that used it.
                Destroy(currentLevel.data);
                Destroy(currentLevel.gameObject);
            }

            currentLevel = Instantiate(blankLevelPrefab);
            currentLevel.data = Instantiate(level);
            currentLevel.name = level.name;
        }

        // Only the first level in the list shows the tutorial; any other level marks it complete.
        if (level == levels[0])
        {
            tutorialState = TutorialState.Showing;
        }

        if (level != levels[0])
        {
            tutorialState = TutorialState.Complete;
        }

        // Releases assets no longer referenced after the switch.
        Resources.UnloadUnusedAssets();
    }

    public void InitGame(int levelIndex, bool showPauseButton = false)
    {
        tutorialState = TutorialState.Waiting;

        GameEvents.gameStart.Trigger();

        LoadLevel(levelIndex);
        HexFallsCamera.Instance.WaitAboveLevel();
        NextLevelButton.Instance.ShowDelayed();
        Title.Instance.Show();

        // This is true only when InitGame is called from OnCameraTransitionPoint after the last
        // level.
        showPauseButtonAtGameStart = showPauseButton;
    }

    public void NewGame()
    {
        Environment.Instance.FadeIn();
        // Progress is reset before InitGame, so level 0 starts with no completions recorded.
        metadata.Reset();
        InitGame(0);
    }

    public void OnLevelComplete()
    {
        // The undo stack depth is recorded as the move count, so moves that were undone do not
        // count.
        metadata.SetLevelComplete(currentLevelIndex, undoStack.Count);
        StartCoroutine(levelComplete_cr());
    }

    IEnumerator levelComplete_cr()
    {


        // Waits 1.25 seconds of scaled time; in test mode the editor is restored instead of firing
        // the level-complete event and checking achievements.
        yield return new WaitForSeconds(1.25f);

        if(testMode)
        {
            EndTestLevel();
            yield break;
        }


        GameEvents.levelComplete.Trigger();
        metadata.CheckAchievements();

    }

    public void NextLevel()
    {
        // Only starts the camera transition; the level itself changes in OnCameraTransitionPoint.
        if (currentLevelIndex < levels.Count - 1) HexFallsCamera.Instance.DoTransition();
    }

    public void OnCameraTransitionPoint()
    {
        // Past the last level the game restarts at level 0 with the pause button shown, and the
        // ending achievement is unlocked.
        if (currentLevelIndex < levels.Count - 1)
        {
            currentLevelIndex = currentLevelIndex + 1;
            LoadLevel(currentLevelIndex);
        }
        else
        {
            InitGame(0, true);
            AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementID.ReachEnding);
        }
    }

    public void RestartLevel()
    {
        // Reloading also clears the undo stack; the undo event is then raised with no tile and a
        // zero position.
        LoadLevel(currentLevelData);
        currentLevel.restarted = true;
        GameEvents.undo.Trigger(null, Vector3.zero);
    }

    public void PushUndoState(Tile tile, Vector3 pos, bool bigMossGrew)
    {
        // Snapshot taken before the change is applied; the name is copied because Instantiate
        // appends "(Clone)" to it.
        var originalData = Instantiate(currentLevel.data);
        originalData.name = currentLevel.name;

        undoStack.Push(new UndoData(originalData, tile, pos, bigMossGrew));
    }

    public void Undo()
    {


        // With an empty stack Undo does nothing; the second argument tells the level whether this
        // was the oldest snapshot.
        if (undoStack.Count > 0)
        {
            lastUndoTime = Time.time;
            var data = undoStack.Pop();
            GameEvents.undo.Trigger(data.tile, data.position);
            currentLevel.Undo(data, undoStack.Count == 0);
        }
    }

    public void UndoAll()
    {
        // Snapshots are handed to the level newest first, but the undo event fires once, for the
        // oldest one, which holds the state before the first change.
        while (undoStack.Count > 0)
        {
            lastUndoTime = Time.time;
            UndoData uData = undoStack.Pop();
            currentLevel.Undo(uData, undoStack.Count == 0);

            if(undoStack.Count == 0)
            {
                GameEvents.undo.Trigger(uData.tile, uData.position);
            }

           
        }
        HexFallsCamera.Instance.ShouldRenderDepthShadows(false);
    }


    public void EnterManipulateMode()
    {
        editMode = EditMode.Manipulate;

    }

    public void EnterPaintMode()
    {

        editMode = EditMode.Paint;
    }

    public void EnterFlowersMode()
    {

        editMode = EditMode.Flowers;
    }

    public void EnterWaterMode()
    {
        editMode = EditMode.Water;
    }

    /// <summary>
    /// Writes the edited level over its asset, so revert and later loads start from it.
    /// </summary>
    public void SaveCurrentLevel()
    {
        // These calls come from UnityEditor and work only in the editor; CopySerialized writes
        // every serialized field of the working clone into the asset.
        EditorUtility.CopySerialized(currentLevel.data, currentLevelData);
        EditorUtility.SetDirty(currentLevelData);
        AssetDatabase.SaveAssets();
    }

    /// <summary>
    /// The edited level becomes a new asset beside the original, with a numbered name, among the
    /// unassigned levels; editing goes on in the copy.
    /// </summary>
    public void SaveCopyOfCurrentLevel()
    {
        LevelData copy = Instantiate(currentLevel.data);
        AssetDatabase.CreateAsset(copy, AssetDatabase.GenerateUniqueAssetPath(AssetDatabase.GetAssetPath(currentLevelData)));
        unassignedLevels.levels.Add(copy);
        // LoadLevel makes the new asset currentLevelData, so later saves and reverts use the copy.
        LoadLevel(copy);
    }

    /// <summary>
    /// A new asset made from the blank level, among the unassigned levels, opened in the tools.
    /// </summary>
    public void NewLevel()
    {
        // newLevelData serves as a template and is cloned, so the template asset itself is never
        // edited here.
        LevelData level = Instantiate(newLevelData);
        AssetDatabase.CreateAsset(level, AssetDatabase.GenerateUniqueAssetPath(AssetDatabase.GetAssetPath(newLevelData)));
        unassignedLevels.levels.Add(level);
        LoadLevel(level);
        ScreenManager.instance.SetScreen(UiScreen.Id.EditorTools);
    }

    public void UnlockAllLevels()
    {
        metadata.CompleteAll();
    }

    public void RevertCurrentLevel()
    {
        // RestartLevel reloads from the asset, dropping edits held only in the working clone.
        RestartLevel();
    }

    /// <summary>
    /// Takes the level out of both lists and deletes its asset, then returns to the level lists to
    /// choose another.
    /// </summary>
    public void DeleteCurrentLevel()
    {
        levels.levels.Remove(currentLevelData);
        unassignedLevels.levels.Remove(currentLevelData);
        AssetDatabase.DeleteAsset(AssetDatabase.GetAssetPath(currentLevelData));
        ScreenManager.instance.SetScreen(UiScreen.Id.EditorLevelSelect);
    }


    /// <summary>
    /// The asset in use before TestLevel, put back by EndTestLevel.
    /// </summary>
    LevelData testLevelOriginalData;
    public bool testMode = false;


    public void TestLevel()
    {
        testLevelOriginalData = currentLevelData;

        // From here RestartLevel reloads this snapshot of the edited state instead of the asset,
        // so restarting during a test keeps unsaved edits; leaving editorMode lets LoadLevel reuse
        // the Level object.
        currentLevelData = Instantiate(currentLevel.data);
        currentLevelData.name = testLevelOriginalData.name;

        editorMode = false;
        testMode = true;

    }

    public void EndTestLevel()
    {
        editorMode = true;
        testMode = false;
        // The restart runs while currentLevelData is still the test snapshot and editorMode is
        // true, so the editor gets a rebuilt Level showing the edits as they were before the test;
        // the asset reference is restored afterwards.
        RestartLevel();

        currentLevelData = testLevelOriginalData;

    }


}




/// <summary>
/// One undo step: the cloned level data from before the change, plus the tile, position and
/// big-moss flag passed with it.
/// </summary>
public struct UndoData
{
    public LevelData data;
    public Tile tile;
    public Vector3 position;
    public bool bigMossGrew;

    public UndoData(LevelData data, Tile tile, Vector3 position, bool bigMossGrew)
    {
        this.data = data;
        this.tile = tile;
        this.position = position;
        this.bigMossGrew = bigMossGrew;
    }
}
