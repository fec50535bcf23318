// Stand-in for the device's haptics (Taptic): plays nothing, and records each feedback asked for.
using System.Collections.Generic;

public static class Taptic
{
    /// <summary>
    /// The feedbacks played so far, by name, oldest first.
    /// </summary>
    public static readonly List<string> played = new List<string>();

    public static void Selection()
    {
        played.Add("Selection");
    }

    public static void Medium()
    {
        played.Add("Medium");
    }
}
