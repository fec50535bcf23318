using UnityEngine;

[System.Serializable]
public class FloatRange {
    public float min;
    public float max;

    public FloatRange(float min, float max) {
        this.min = min;
        this.max = max;
    }

    // get a random value within the range
    public float Random() {
        return UnityEngine.Random.Range(min, max);
    }
}
