// The engine's part at run time: runs frames and feeds the pointer and keys, as a player would,
// and prints what the screen would show.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

/// <summary>
/// Drives the game from outside the engine by changing input state and then running fixed frames so
/// the engine sees each change; Show reads the resulting state back as text.
/// </summary>
public class Host
{
    /// <summary>
    /// One frame is a sixtieth of a second, so Frames(60) advances one second of game time.
    /// </summary>
    public const float FrameTime = 1f / 60f;
    public readonly SceneBuilder scene;

    public Host(SceneBuilder scene)
    {
        this.scene = scene;
    }

    public void Frames(int count)
    {
        // Each call advances the engine by one fixed step; a count of zero or less runs no frames.
        for (int i = 0; i < count; i++) EngineLoop.Frame(FrameTime);
    }

    /// <summary>The screen point of the top of the pillar on tile x,y.</summary>
    public Vector3 TileScreenPoint(int x, int y, float worldDrop = 0f)
    {
        var level = LevelManager.Instance.currentLevel;
        // The x,y pair is turned into the index of the pillar in hexPillars through the level's
        // own arrayIndex.
        var pillar = level.hexPillars[level.arrayIndex(x, y)];
        // Takes the first raycast target under the pillar whose top flag is set; First throws if
        // the pillar has none.
        var top = pillar.GetComponentsInChildren<HexPillarRaycastTarget>().First(t => t.top).GetComponent<BoxCollider>();
        // The collider centre is in local space, so TransformPoint gives the world point;
        // worldDrop then lowers it along world up.
        Vector3 point = top.transform.TransformPoint(top.center) - Vector3.up * worldDrop;
        // Camera.main is the camera tagged MainCamera, so the result is in that camera's pixel
        // coordinates.
        return Camera.main.WorldToScreenPoint(point);
    }

    /// <summary>Hovers over tile x,y, presses, drags down and releases, running frames between.</summary>
    public void Push(int x, int y)
    {
        Vector3 start = TileScreenPoint(x, y);
        // The end point is four world units below the top, projected to screen, so the drag runs
        // downward from the tile.
        Vector3 end = TileScreenPoint(x, y, 4f);
        Input.mousePosition = start;
        // The pointer rests on the start point for two frames before the button changes, so the
        // position and the press arrive in separate frames.
        Frames(2);
        Input.SetMouseButton(0, true);
        Frames(2);
        // Six steps with t = i/6 run from 1/6 to exactly 1, so the last step lands on end; for
        // example, i = 3 is halfway.
        for (int i = 1; i <= 6; i++)
        {
            Input.mousePosition = Vector3.Lerp(start, end, i / 6f);
            Frames(1);
        }
        // The button is released at the end point, and two more frames let the release be
        // processed there.
        Input.SetMouseButton(0, false);
        Frames(2);
    }

    public void MouseMove(Vector3 position)
    {
        Input.mousePosition = position;
        Frames(1);
    }

    public void MouseButton(bool down, int button = 0)
    {
        Input.SetMouseButton(button, down);
        Frames(1);
    }

    /// <summary>
    /// Clicks the active, interactable button named name, or else labelled name; false when there
    /// is none.
    /// </summary>
    public bool Click(string name)
    {
        // FindObjectsOfType returns only active objects, and non-interactable buttons are dropped,
        // so a hidden or disabled button is never matched.
        var buttons = UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.interactable).ToArray();
        // An exact object name wins first; otherwise any child label matches after trailing spaces
        // and slashes are trimmed, ignoring case, so "save" matches a label reading "SAVE /".
        var button = buttons.FirstOrDefault(b => b.name == name)
            ?? buttons.FirstOrDefault(b => b.GetComponentsInChildren<TextMeshProUGUI>().Any(t => string.Equals(t.text.TrimEnd(' ', '/'), name, StringComparison.OrdinalIgnoreCase)));
        if (button == null) return false;
        // The listeners are invoked directly, with no pointer events, and one frame then runs so
        // their effects show.
        button.onClick.Invoke();
        Frames(1);
        return true;
    }

    /// <summary>Holds a key for one frame.</summary>
    public bool Key(string name)
    {
        // The name is parsed case-insensitively, so "space" gives KeyCode.Space; Enum.TryParse
        // also accepts a numeric string.
        if (!Enum.TryParse(name, true, out KeyCode key)) return false;
        // The key is held for one frame and released for the next, so the press and the release
        // each fall in their own frame.
        Input.SetKey(key, true);
        Frames(1);
        Input.SetKey(key, false);
        Frames(1);
        return true;
    }

    public string Show()
    {
        var sb = new StringBuilder();
        var manager = LevelManager.Instance;
        var level = manager.currentLevel;
        sb.AppendLine($"level {manager.currentLevelIndex} {level.name} state {level.State} complete {level.complete} paused {manager.paused} editor {manager.editorMode} title {Title.Instance.show}");
        // Lists each level's name, its complete or open state and its move count, then the
        // unlocked and selectable limits.
        sb.AppendLine("progress: " + string.Join(", ", manager.metadata.levels.Select(m => $"{m.name} {(m.complete ? "complete" : "open")} {m.numMoves}")) + $"; unlocked {manager.maxLevelUnlocked} selectable {manager.maxSelectableLevel}");
        var camera = HexFallsCamera.Instance;
        sb.AppendLine($"camera {F(camera.transform.position)} waitingAboveLevel {camera.waitingAboveLevel} transitioning {camera.IsTransitioning}");
        sb.AppendLine("screens: " + string.Join(", ", scene.canvas.GetComponentsInChildren<UiScreen>().Select(s => s.id.ToString())));
        foreach (var text in scene.canvas.GetComponentsInChildren<TextMeshProUGUI>())
        {
            if (!string.IsNullOrEmpty(text.text)) sb.AppendLine($"  text {text.name}: {text.text}");
        }
        var buttons = scene.canvas.GetComponentsInChildren<Button>().Where(b => b.interactable).Select(b => b.name);
        sb.AppendLine("buttons: " + string.Join(", ", buttons));
        // The cutscene line appears only while a CutsceneController instance exists.
        if (CutsceneController.Instance)
        {
            // An entity counts as grown when its child is set; entities that are not visible are
            // marked off screen.
            var grown = UnityEngine.Object.FindObjectsOfType<CutsceneEntity>().Where(e => e.child != null)
                .Select(e => e.name + (e.visible ? "" : " (off screen)"));
            bool thanks = UnityEngine.Object.FindObjectOfType<ThanksScreen>().animator.GetBool("show");
            sb.AppendLine($"cutscene: thanks {thanks}, grown: " + string.Join(", ", grown));
        }
        // Shows the achievements reported so far and the haptics played so far, in their stored
        // order.
        sb.AppendLine("achievements: " + string.Join(", ", Social.reported.Select(r => $"{r.id} {r.progress}")));
        sb.AppendLine("haptics: " + string.Join(", ", Taptic.played));
        sb.AppendLine("board (x,y height type water wet moss bigmoss flower):");
        // Tiles of type None are skipped, so only real board tiles are listed.
        foreach (var tile in level.data.tiles.Where(t => t.type != Tile.Type.None))
        {
            // Uses the invariant culture with two decimals, so 0.5 prints as "0.50" whatever the
            // machine's locale.
            sb.Append($"  {tile.coordinate.x},{tile.coordinate.y} h{tile.height} {tile.type} water {tile.waterLevel.ToString("0.00", CultureInfo.InvariantCulture)}");
            if (tile.wet) sb.Append(" wet");
            if (tile.mossy) sb.Append(" moss");
            if (tile.hasBigMoss) sb.Append(" bigmoss");
            if (tile.hasFlower) sb.Append(" flower");
            if (tile.interactable) sb.Append(" interactable");
            sb.AppendLine();
        }
        return sb.ToString();
    }

    static string F(Vector3 v)
    {
        return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", v.x, v.y, v.z);
    }

    /// <summary>Runs one typed command; false on quit.</summary>
    public bool Run(string line, Action<string> write)
    {
        // Empty entries are dropped, so repeated spaces are harmless, and a blank line returns
        // true so reading continues.
        var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return true;
        switch (parts[0])
        {
            case "quit":
                return false;
            case "frames":
                // A missing or non-numeric argument throws from int.Parse here; this method does
                // not catch it.
                Frames(int.Parse(parts[1]));
                break;
            case "push":
                Push(int.Parse(parts[1]), int.Parse(parts[2]));
                break;
            case "click":
                // The remaining words are joined back with single spaces, so "click save copy"
                // looks for "save copy".
                if (!Click(string.Join(" ", parts.Skip(1)))) write("no active button " + string.Join(" ", parts.Skip(1)));
                break;
            case "key":
                if (!Key(parts[1])) write("no key " + parts[1]);
                break;
            case "move":
                // "move tile 3 4" aims at that tile's top, while "move 100 200" uses raw screen
                // pixels at z 0.
                MouseMove(parts[1] == "tile"
                    ? TileScreenPoint(int.Parse(parts[2]), int.Parse(parts[3]))
                    : new Vector3(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture), 0));
                break;
            case "down":
            case "up":
                // "down right" uses button 1; any other form uses button 0.
                MouseButton(parts[0] == "down", parts.Length > 1 && parts[1] == "right" ? 1 : 0);
                break;
            case "hold":
            case "release":
                // Unlike Key, this only sets the key state and runs no frames, so the key stays
                // held until a matching release.
                if (Enum.TryParse(parts[1], true, out KeyCode held)) Input.SetKey(held, parts[0] == "hold");
                else write("no key " + parts[1]);
                break;
            case "show":
                write(Show());
                break;
            default:
                write("unknown command " + parts[0]);
                break;
        }
        // Returns false once the application has asked to quit, so the read loop in Program stops
        // after this command.
        return !Application.quitRequested;
    }
}
