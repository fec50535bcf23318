/*
 * State of one grid tile: terrain type, height, moss, flowers and water, plus per-axis flow queues
 * for the water simulation. Flow arriving on each of six axes is queued in ring buffers at a frame
 * delay by AddFlow, FillFlow and their waterfall forms; AdvanceFlow and AdvanceWaterfallFlow step
 * the buffers, and the Clear and Reset methods empty one slot or all of them. A pending action is
 * set on the tile and carried out once by ApplyAction. The buffers and accumulators are not
 * serialized, so they exist only once the constructor or InitializeInflowBuffers has run.
 */
using UnityEngine;

[System.Serializable]
public class Tile
{
    public IntVector2 coordinate;
    public Type type = Type.None;
    public bool sunny = false;
    public bool mossy = false;
    public bool wet = false;
    public bool interactable = false;
    public int height = 0;
    public float waterLevel = 0;
    /// <summary>
    /// Six-entry arrays here are indexed by the same axis number that the flow methods take.
    /// </summary>
    public float[] flowRippleAmount = new float[6];
    public float postInflowLevel;
    public float postWaterfallLevel;
    public float[] constantFlows = new float[6];
    public Action action = Action.None;
    public bool hasBigMoss = false;
    public bool hasFlower = false;
    public float oldWaterLevel;
    public float edgeRippleAmount = 0;
    public bool draining = false;
    public bool[] hasWaterfall = new bool[6];
    public bool[] hasInflow = new bool[6];
    /// <summary>
    /// Fields marked NonSerialized are not kept when level data is saved or cloned with
    /// Instantiate; InitializeInflowBuffers recreates the buffers and accumulators.
    /// </summary>
    [System.NonSerialized]
    public bool flagged;
    [System.NonSerialized]
    public RingBuffer[] inflowBuffers;
    [System.NonSerialized]
    public RingBuffer[] waterfallBuffers;
    [System.NonSerialized]
    public float[][] flowAccumulators;
    public bool visited = false;
    public bool hasWater = false;
    public bool hasWaterFlow = false;
    public bool hasWaterfallFlow = false;
    public float growPriority = 0;
    public float waterThreshold = 0;
    public bool connectedToConstantFlow = false;
    public FlowerData[] flowerData;

    public int fillHeight = 0;



    public enum Type
    {
        None,
        Rock,
        Dirt,
        Fertile,
        Seismic,
        HardRock
    }

    public enum Action
    {
        None,
        GrowMoss,
        GrowBigMoss,
        GrowFlower,
        KillFlower
    }

    public Tile()
    {
        InitializeInflowBuffers();
    }

    public void InitializeInflowBuffers()
    {
        inflowBuffers = new RingBuffer[6];
        waterfallBuffers = new RingBuffer[6];
        flowAccumulators = new float[6][];

        for (var i = 0; i < inflowBuffers.Length; i++)
        {
            // Each axis gets an 11-slot inflow buffer, a 57-slot waterfall buffer and an
            // accumulator of Level.waterFlowFrames entries; the frameDelay and frames arguments
            // index into these.
            inflowBuffers[i] = new RingBuffer(11);

            waterfallBuffers[i] = new RingBuffer(57);

            flowAccumulators[i] = new float[Level.waterFlowFrames];
        }
    }

    /// <summary>
    /// Copies only coordinate, type, sun, moss, height, water level, wetness and two array
    /// references; constantFlows and flowerData become shared with the source tile, and flow
    /// buffers, flags and pending actions keep their old values.
    /// </summary>
    public void copy(Tile tile)
    {
        this.coordinate = tile.coordinate;
        this.type = tile.type;
        this.sunny = tile.sunny;
        this.mossy = tile.mossy;
        this.height = tile.height;
        this.waterLevel = tile.waterLevel;
        this.wet = tile.wet;
        this.constantFlows = tile.constantFlows;
        this.flowerData = tile.flowerData;
    }


    public void AddFlow(float flow, int axis, int frameDelay)
    {
        // Adds rather than overwrites, so flows from several sources landing on the same frame
        // sum; the flags mark the tile as having pending inflow on this axis.
        inflowBuffers[axis][frameDelay] += flow;
        hasWaterFlow = true;
        hasInflow[axis] = true;
    }

    public void FillFlow(float flow, int axis, int frames)
    {
        // Spreads one flow over the first frames slots: flow 0.1 with frames 3 adds 0.1 to slots
        // 0, 1 and 2.
        for (int i = 0; i < frames; i++)
        {
            inflowBuffers[axis][i] += flow;
        }
        hasWaterFlow = true;
        hasInflow[axis] = true;
    }

    public void AddWaterfallFlow(float flow, int axis, int frameDelay)
    {

        waterfallBuffers[axis][frameDelay] += flow;

        hasWaterfallFlow = true;
        hasWaterfall[axis] = true;

    }

    public void FillWaterfallFlow(float flow, int axis, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            waterfallBuffers[axis][i] += flow;
        }
        hasWaterfallFlow = true;
        hasWaterfall[axis] = true;
    }

    public void ResetFlow()
    {
        for (int i = 0; i < 6; i++)
        {
            // Empties every slot on all six axes of both buffer kinds; the hasInflow and
            // hasWaterfall flags stay set.
            inflowBuffers[i].Fill(0);
            waterfallBuffers[i].Fill(0);
        }
    }

    public void AddConstantFlow(float flow, int axis)
    {
        // Unlike the buffered flows this overwrites the axis value, and marks the axis as a
        // waterfall rather than an inflow.
        constantFlows[axis] = flow;
        hasWaterfall[axis] = true;
        hasWaterfallFlow = true;
    }

    public void AdvanceFlow()
    {
        for (int i = 0; i < inflowBuffers.Length; i++)
        {
            inflowBuffers[i].Advance();

        }
    }

    public void AdvanceWaterfallFlow()
    {
        for (int i = 0; i < waterfallBuffers.Length; i++)
        {
            waterfallBuffers[i].Advance();
        }
    }

    public void ClearFlow(int frameDelay)
    {
        for (int i = 0; i < inflowBuffers.Length; i++)
        {
            // Clears one slot on every axis, leaving flow queued for other frames.
            inflowBuffers[i][frameDelay] = 0;
        }
    }

    public void ClearWaterfallFlow(int frameDelay)
    {
        for (int i = 0; i < waterfallBuffers.Length; i++)
        {
            waterfallBuffers[i][frameDelay] = 0;
        }
    }



    public void ApplyAction()
    {

        // Moss growth stamps growPriority with the current time; big moss also raises the tile's
        // height by one.
        switch (action)
        {
            case Action.GrowMoss:
                mossy = true;
                growPriority = Time.time;
                break;
            case Action.GrowFlower:
                hasFlower = true;
                break;
            case Action.GrowBigMoss:
                hasBigMoss = true;
                height++;
                break;
            case Action.KillFlower:
                hasFlower = false;
                break;
        }
        // Resetting the action makes a second call do nothing until a new action is set.
        action = Action.None;
    }

    public float SampleCumulativeFlow(int axis, float normalizedTime)
    {
        // Maps 0..1 onto an accumulator entry offset by one: with 10 flow frames, 0.5 rounds to 5
        // and returns entry 4, while anything rounding to 0 returns 0; normalizedTime must round
        // to no more than waterFlowFrames.
        int timeIndex = Mathf.RoundToInt(normalizedTime * Level.waterFlowFrames);

        if (timeIndex == 0) return 0;

        return flowAccumulators[axis][timeIndex - 1];
    }
}
