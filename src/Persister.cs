using UnityEngine;

/// <summary>
/// Hardware state shared by the panels: CommManager writes what the hardware reports, the panels read it
/// and keep their own settings here.
/// </summary>
public class Persister : MonoBehaviour
{
    public static Persister instance;

    public bool muteState;
    public float toneFreqSliderCurrent = 0.6f;
    public byte oscillatorFreqIdx;
    public byte prevOscillatorFreqIdx;
    public byte oscillatorMode;
    public byte hardwareOutputLevel = 0xFF;
    public bool hardwareIsAlive;
    public bool polarityStatus;
    public byte polaritySignalHealth;

    void Awake()
    {
        instance = this;
    }
}
