using UnityEngine;

/// <summary>
/// Feedback categories for device vibration, from selection taps through impact strength.
/// </summary>
public enum HapticTypes
{
    /// <summary>
    /// use for when a UI element is selected (such as a menu item)
    /// </summary>
    Selection,
    /// <summary>
    /// indicates that an action has completed successfully
    /// </summary>
    Success,
    /// <summary>
    /// indicates that an action produced a warning
    /// </summary>
    Warning,
    /// <summary>
    /// indicates that an action has failed
    /// </summary>
    Failure,
    /// <summary>
    /// use when something hits something else
    /// </summary>
    LightImpact,
    /// <summary>
    /// use when something hits something else
    /// </summary>
    MediumImpact,
    /// <summary>
    /// use when something hits something else
    /// </summary>
    HeavyImpact
}
