/*
 * Static event channels shared across the game. GameEvent carries no data, and TileEvent passes a
 * tile and a world position. Trigger invokes the subscribed delegates synchronously, in the order
 * they subscribed.
 */
using UnityEngine;

public static class GameEvents {
    public static TileEvent tilePressed = new TileEvent();
    public static TileEvent tileHitBottom = new TileEvent();
    public static TileEvent tileMove = new TileEvent();
    /// <summary>
    /// Uses the separate TimedTileEvent type rather than TileEvent.
    /// </summary>
    public static TimedTileEvent mossGrow = new TimedTileEvent();
    public static TileEvent flowerGrow = new TileEvent();
    public static TileEvent flowerBloom = new TileEvent();
    public static TileEvent flowerDie = new TileEvent();
    public static TileEvent bigMossGrow = new TileEvent();
    public static TileEvent puddleAbsorb = new TileEvent();
    public static TileEvent undo = new TileEvent();

    public static GameEvent levelComplete = new GameEvent();
    public static GameEvent gameStart = new GameEvent();
    public static GameEvent levelTransition = new GameEvent();
}
public class GameEvent {
    public delegate void GameEventListener ();
    public event GameEventListener listener;
    public void Trigger () {
        listener();
    }
}
public class TileEvent {
    public delegate void TileEventListener(Tile tile, Vector3 pos);
    public event TileEventListener listener;
    public void Trigger (Tile tile, Vector3 pos) {
        listener(tile, pos);
    }
}
