/*
 * Crossfades three water layers by the current level's total flow and constant flow. Start plays
 * each layer once, and Update then changes only their volume and position. Each frame it reads
 * both totals, raises flow to a floor on the main menu, zeroes both while paused, and smooths them
 * with separate rise and fall times. getFade turns each smoothed value into low, medium and high
 * weights. The two weights per layer are summed, and the layer is placed between the two average
 * flow positions by their ratio. On the last level all layers fade out over the cutscene's first
 * 8.5 s.
 */
using UnityEngine;

public class WaterSound : MonoBehaviour
{
    public SoundCollection lowFlowSound;
    public SoundCollection mediumFlowSound;
    public SoundCollection highFlowSound;

    public float lowFlowPeak;
    public float mediumFlowPeak;
    public float highFlowPeak;

    public float minFlow;

    public float minFlowWithConstant;
    public float constantFlowMix;

    private float smoothedFlow;
    private float smoothedConstantFlow;

    public float flowIncreaseSmoothTime;
    public float flowDecreaseSmoothTime;

    private float flowSmoothVelocity;
    private float constantFlowSmoothVelocity;

    void Start()
    {
        lowFlowSound.Play();
        mediumFlowSound.Play();
        highFlowSound.Play();
    }

    void Update()
    {
        float flow = LevelManager.Instance.currentLevel.audioTotalFlow;
        float constantFlow = LevelManager.Instance.currentLevel.audioTotalConstantFlow;
        // Constant flow is capped at highFlowPeak, where the high layer already has full weight.
        constantFlow = Mathf.Min(highFlowPeak, constantFlow);

        bool atMainMenu = Title.Instance.show && !LevelManager.Instance.editorMode;
        if (LevelManager.Instance.currentLevel.data.weather != LevelData.Weather.Clear)
        {
            // In non-clear weather, the menu floor applies only once rain is at half strength or
            // more.
            atMainMenu &= Environment.Instance.currentRainLevel >= 0.5f;
        }

        if (atMainMenu)
        {
            flow = Mathf.Max(flow, constantFlow > 0 ? minFlowWithConstant : minFlow);
        }

        if (LevelManager.Instance.paused)
        {
            flow = 0;
            constantFlow = 0;
        }

        Vector3 flowPos = LevelManager.Instance.currentLevel.audioAverageFlowPosition;
        Vector3 constantFlowPos = LevelManager.Instance.currentLevel.audioAverageConstantFlowPosition;


        // smooth the player flow values

        float smoothTime = flow > smoothedFlow ? flowIncreaseSmoothTime : flowDecreaseSmoothTime;
        // Rising and falling values use different smooth times so the two can be tuned separately;
        // unscaled time keeps smoothing going during pauses.
        smoothedFlow = Mathf.SmoothDamp(smoothedFlow, flow, ref flowSmoothVelocity, smoothTime, 1000, Time.unscaledDeltaTime);

        smoothTime = constantFlow > smoothedConstantFlow ? flowIncreaseSmoothTime : flowDecreaseSmoothTime;
        smoothedConstantFlow = Mathf.SmoothDamp(smoothedConstantFlow, constantFlow, ref constantFlowSmoothVelocity, smoothTime, 1000, Time.unscaledDeltaTime);

        // With peaks 1, 2 and 4 and a smoothed flow of 1.5, low gets 1 - 0.5 / 1 = 0.5, medium
        // gets 0.5 / 1 = 0.5, and high gets 0.
        float lowFlowVol = getFade(0, lowFlowPeak, mediumFlowPeak, smoothedFlow);
        float medFlowVol = getFade(lowFlowPeak, mediumFlowPeak, highFlowPeak, smoothedFlow);
        float highFlowVol = getFade(mediumFlowPeak, highFlowPeak, null, smoothedFlow);

        float lowConstantFlowVol = getFade(0, lowFlowPeak, mediumFlowPeak, smoothedConstantFlow);
        float medConstantFlowVol = getFade(lowFlowPeak, mediumFlowPeak, highFlowPeak, smoothedConstantFlow);
        float highConstantFlowVol = getFade(mediumFlowPeak, highFlowPeak, null, smoothedConstantFlow);

        // Constant-flow weights are scaled by constantFlowMix before mixing.
        mix(lowFlowSound, lowFlowVol, lowConstantFlowVol * constantFlowMix, flowPos, constantFlowPos);
        mix(mediumFlowSound, medFlowVol, medConstantFlowVol * constantFlowMix, flowPos, constantFlowPos);
        mix(highFlowSound, highFlowVol, highConstantFlowVol * constantFlowMix, flowPos, constantFlowPos);
    }

    private void mix(SoundCollection sound, float vol1, float vol2, Vector3 pos1, Vector3 pos2)
    {
        float vol = vol1 + vol2;
        if (vol > 0)
        {
            // The position lerps from the constant-flow position to the player-flow position by
            // the player share; weights 0.3 and 0.1 place it three quarters of the way toward
            // flowPos.
            sound.transform.position = Vector3.Lerp(pos2, pos1, vol1 / vol);
        }

        vol = Mathf.Min(1, vol1 + vol2);

        if (LevelManager.Instance.onLastLevel)
        {
            float t = CutsceneController.Instance.GetTime();

            float startWhen = 8.5f;
            // Volume falls linearly from half at t = 0 to zero at 8.5 s; at t = 4.25, vol is
            // scaled by 0.25.
            float adjustedVol = Mathf.Max(0, (startWhen - t) / startWhen);
            vol *= adjustedVol / 2f;

            if (adjustedVol == 0)
            {
                // Once silent, the smoothing state is cleared, so after leaving the last level
                // smoothing starts from zero.
                smoothedConstantFlow = 0;
                smoothedFlow = 0;
                flowSmoothVelocity = 0;
                constantFlowSmoothVelocity = 0;
            }
        }

        // Only the first pooled source is driven.
        sound.audioSourcePool[0].volume = sound.volume * vol;
    }

    /// <summary>
    /// The weight is 0 below fadeInPoint and rises to 1 at peakPoint. It then falls back to 0 at
    /// fadeOutPoint, or stays at 1 when fadeOutPoint is null.
    /// </summary>
    private float getFade(float fadeInPoint, float peakPoint, float? fadeOutPoint, float value)
    {
        if (value < fadeInPoint)
        {
            return 0;
        }
        else if (value < peakPoint)
        {
            return (value - fadeInPoint) / (peakPoint - fadeInPoint);
        }
        else if (fadeOutPoint != null)
        {
            if (value < fadeOutPoint)
            {
                return 1 - (value - peakPoint) / ((float)fadeOutPoint - peakPoint);
            }
            else
            {
                return 0;
            }
        }
        else
        {
            return 1;
        }
    }
}
