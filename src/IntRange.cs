using UnityEngine;

/// <summary>
/// Like FloatRange, for counts: both ends can come up. Example: 2 to 5 gives 2, 3, 4 or 5.
/// </summary>
[System.Serializable]
public class IntRange
{
    public int min;
    public int max;

    public IntRange(int min, int max)
    {
        this.min = min;
        this.max = max;
    }

    // get a random value within the range, max included
    public int Random()
    {
        return UnityEngine.Random.Range(min, max + 1);
    }
}
