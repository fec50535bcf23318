/*
 * Fixed-size float ring whose indexer counts from a movable start position, currentIndex, so index
 * 0 is the current slot. Advance moves the start forward; BackUp moves it back and zeroes each
 * slot it passes. Both fields are serialized, so the ring's contents and position persist with the
 * owning object.
 */
using UnityEngine;

[System.Serializable]
public class RingBuffer {
    [SerializeField]
    float[] buffer;
    [SerializeField]
    int currentIndex;
    public RingBuffer(int size) {
        buffer = new float[size];
    }

    /// <summary>
    /// After this, this[0] is the old this[1], and the old this[0] becomes this[Length-1].
    /// </summary>
    public void Advance() {
        currentIndex = (currentIndex + 1) % buffer.Length;
    }

    /// <summary>
    /// Steps back one slot per frame, wrapping below zero by adding Length and zeroing each slot,
    /// so the new this[0] through this[frames-1] are zero.
    /// </summary>
    public void BackUp(int frames) {
        for (int i = 0; i < frames; i ++) {
            currentIndex--;
            if (currentIndex < 0) {
                currentIndex += buffer.Length;
            }
            this.buffer[currentIndex] = 0;
        }
    }

    public void Fill(float value) {
        for (int i = 0; i < buffer.Length; i++) {
            buffer[i] = value;
        }
    }

    /// <summary>
    /// Scans every slot regardless of position; returns float.MaxValue only for a zero-length
    /// buffer.
    /// </summary>
    public float Min() {
        var min = float.MaxValue;
        for (int i = 0; i < buffer.Length; i++) {
            min = Mathf.Min(min, buffer[i]);
        }
        return min;
    }

    /// <summary>
    /// Indices at or past Length wrap around; a negative currentIndex + index stays negative under
    /// % and falls outside the array.
    /// </summary>
    public float this[int index] {
        get {
            return buffer[(currentIndex + index) % buffer.Length];
        }
        set {
            buffer[(currentIndex + index) % buffer.Length] = value;
        }
    }

    public int Length {
        get {
            return buffer.Length;
        }
    }
}
