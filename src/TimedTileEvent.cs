/*
 * Lets callers raise one event carrying a tile, a position and a time.
 */
using UnityEngine;

public class TimedTileEvent {
    
    public delegate void TimedTileEventListener(Tile tile, Vector3 pos, float time);

    public event TimedTileEventListener listener;

    public void Trigger(Tile tile, Vector3 pos, float time) { listener(tile, pos, time); }
}
