/*
 * Per-level progress record: name, completion flag and move count.
 */
using UnityEngine;

public class LevelMetadata
{
    public string name;
    public bool complete = false;
    public int numMoves = 0;
}
