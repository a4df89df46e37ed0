using UnityEngine;

public static class StaticVars
{
    /// <summary>
    /// The values are the mode bytes of command 11 and of the hardware's status frame.
    /// </summary>
    public enum OscillatorStates { None, SineTone, PinkNoise, SquareWave }

    /// <summary>
    /// The colour of a lit button.
    /// </summary>
    public static Color UI_BLUE = new Color(0.1f, 0.45f, 0.9f, 1f);
}
