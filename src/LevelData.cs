/*
 * Level asset holding the tile grid, weather, camera zoom and offset, placed doodad prefabs with
 * their transforms, and a thumbnail; LevelManager plays clones of it.
 */
using UnityEngine;

public class LevelData : ScriptableObject
{
    [System.Serializable]
    public class Doodad
    {
        public GameObject prefab;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }

    public Texture2D thumbnail;
    public Weather weather;
    public int gridSize = 19;
    public Tile[] tiles;
    public float zoom = 1.5f;
    public Vector3 offset;

    public Doodad[] doodads;

    public enum Weather
    {
        Clear, LightRain, HeavyRain
    }
}
