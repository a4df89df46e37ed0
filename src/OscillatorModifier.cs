/*
 * Bridges the oscillator panel's controls and the hardware, keeping both in step through the
 * shared Persister state. Button, slider and text-box listeners set up in Start build small byte
 * commands (first byte selects the command) and pass them to CommManager. Update polls Persister
 * each frame for hardware-reported frequency, mode and output level, redraws the controls, and
 * writes the tone slider's target position to Persister. UpdateToneSlider then moves the slider,
 * whose change event sends the frequency to the hardware. The mustIgnore flags keep a slider moved
 * by a hardware update from echoing that value back.
 */
using UnityEngine;
using UnityEngine.UI;
using Extensions;
using System;

public class OscillatorModifier : MonoBehaviour
{
    public Button SineToneButton;
    public Button SquareWaveButton;
    public Button PinkNoiseButton;
    public Button MuteButton;
    public Slider ToneFreqSlider;
    public Slider OutputLevelSlider;
    public InputField FreqTextBox;
    public InputField OutputLevelTextBox;
    public Text freqText;

    private bool FreqTextBoxWasFocused = false;
    /// <summary>
    /// Starts at 0, so a persisted mode of 0 at startup triggers no resync in Update.
    /// </summary>
    private byte prevOscillatorMode = 0;
    private StaticVars.OscillatorStates currentOscillator = StaticVars.OscillatorStates.None;
    private bool mustIgnoreOutputSliderEvent = false;
    private bool mustIgnoreToneSliderEvent = false;
    /// <summary>
    /// Starts at 0xFF, so the first hardware level that differs from it moves the output slider.
    /// </summary>
    private byte currentOutputLevel  = 0xFF;

    // Start is called before the first frame update
    void Start()
    {
        OutputLevelTextBox.onEndEdit.AddListener(delegate { 
            float d;
            try {
                d = (float)Convert.ToDouble(OutputLevelTextBox.text);
                if (d > 0) {
                    d = 0;
                }
                else if (d < -48) {
                    d = -48;
                }

                OutputLevelSlider.value = d;
                OutputLevelTextBox.text = d.ToString("0") + "dB";
                sendOutputLevelToHW(OutputLevelSlider.value);
            }
            catch (Exception ex) {
                OutputLevelTextBox.text = OutputLevelSlider.value.ToString("0") + "dB";
                Debug.Log(ex.Message);
            }
        });


        // Flips the persisted mute state and sends the new state, so the button acts as a toggle.
        // Update colours it from the same flag.
        MuteButton.onClick.AddListener(delegate {
            Persister.instance.muteState = !Persister.instance.muteState;
            sendOutputMuteToHW(Persister.instance.muteState);
        });


        ToneFreqSlider.onValueChanged.AddListener(delegate {
            if(mustIgnoreToneSliderEvent == false) { 
                sendOscillatorFreqToHardware((int)GetSliderHertz(ToneFreqSlider.value));
                Persister.instance.toneFreqSliderCurrent = ToneFreqSlider.value;
            }
            // The flag is cleared after every event, so one set flag suppresses exactly one change
            // event.
            mustIgnoreToneSliderEvent = false;
        });

        OutputLevelSlider.onValueChanged.AddListener(delegate {
            OutputLevelTextBox.text = OutputLevelSlider.value.ToString("0") + "dB";
            if (mustIgnoreOutputSliderEvent == false) { 
                sendOutputLevelToHW(OutputLevelSlider.value);
            }
            mustIgnoreOutputSliderEvent = false;
        });

        // Each mode button toggles: pressing the active mode's button sends state 0 (off), and any
        // other press selects that mode. Sine sends 1, pink noise 2 and square wave 3. Pink noise
        // hides the frequency controls.
        SineToneButton.onClick.AddListener(delegate{
            if (currentOscillator == StaticVars.OscillatorStates.SineTone)
            {
                currentOscillator = StaticVars.OscillatorStates.None;
                sendOscStateToHW(0, false);
            }
            else
            {
                currentOscillator = StaticVars.OscillatorStates.SineTone;
                ToneFreqSlider.gameObject.SetActive(true);
                FreqTextBox.gameObject.SetActive(true);
                freqText.gameObject.SetActive(true);
                sendOscStateToHW(1, true);
            }
        });

        PinkNoiseButton.onClick.AddListener(delegate{
            if (currentOscillator == StaticVars.OscillatorStates.PinkNoise)
            {
                currentOscillator = StaticVars.OscillatorStates.None;
                sendOscStateToHW(0, false);
            }
            else
            {
                currentOscillator = StaticVars.OscillatorStates.PinkNoise;
                ToneFreqSlider.gameObject.SetActive(false);
                FreqTextBox.gameObject.SetActive(false);
                freqText.gameObject.SetActive(false);
                sendOscStateToHW(2, true);
            }
        });


        SquareWaveButton.onClick.AddListener(delegate{
            if (currentOscillator == StaticVars.OscillatorStates.SquareWave)
            {
                currentOscillator = StaticVars.OscillatorStates.None;
                sendOscStateToHW(0, false);
            }
            else
            {
                currentOscillator = StaticVars.OscillatorStates.SquareWave;
                ToneFreqSlider.gameObject.SetActive(true);
                FreqTextBox.gameObject.SetActive(true);
                freqText.gameObject.SetActive(true);
                sendOscStateToHW(3, true);
            }
        });

        FreqTextBox.text = ToneFreqSlider.value.ToString("0") + "Hz";
        OutputLevelTextBox.text = OutputLevelSlider.value.ToString("0dB");
    }


    // Update is called once per frame
    void Update()
    {
        if (Persister.instance)
        {
            if (Persister.instance.prevOscillatorFreqIdx != Persister.instance.oscillatorFreqIdx) { 
                Persister.instance.prevOscillatorFreqIdx = Persister.instance.oscillatorFreqIdx;
                // Frequency doubles per index step: index 0 gives 220 Hz and index 2 gives 880 Hz,
                // which is inside the 100–1000 Hz band that maps to slider range 0.3–0.6.
                float oscFrequency = (float)(220 * Math.Pow(2, Persister.instance.prevOscillatorFreqIdx));
                Debug.Log("oscFreq = " + oscFrequency);

                if (oscFrequency < 100) {
                    Persister.instance.toneFreqSliderCurrent = oscFrequency.ScaleInRange(25f, 100f, 0f, 0.3f);
                }
                else if(oscFrequency >= 100 && oscFrequency < 1000) {
                    Persister.instance.toneFreqSliderCurrent = oscFrequency.ScaleInRange(100f, 1000f, 0.3f, 0.6f);
                }
                else {
                    Persister.instance.toneFreqSliderCurrent = oscFrequency.ScaleInRange(1000f, 20000f, 0.6f, 1f);
                }
                // Set only when UpdateToneSlider will move the slider, since an unchanged slider fires no event.
                mustIgnoreToneSliderEvent = Persister.instance.toneFreqSliderCurrent != toneFreqSliderPrev;
            }

            if(prevOscillatorMode != Persister.instance.oscillatorMode) { //we set the current by hand bc this is the real oscillator status. The prevOscillatorMode is what the UI uses to make changes.
                prevOscillatorMode = Persister.instance.oscillatorMode;
                // Casts the hardware mode byte straight to the enum, so the button highlighting
                // below follows the hardware's reported mode.
                currentOscillator = (StaticVars.OscillatorStates)Persister.instance.oscillatorMode;
                if (currentOscillator == StaticVars.OscillatorStates.PinkNoise) {
                    ToneFreqSlider.gameObject.SetActive(false);
                    FreqTextBox.gameObject.SetActive(false);
                    freqText.gameObject.SetActive(false);
                } else {
                    ToneFreqSlider.gameObject.SetActive(true);
                    FreqTextBox.gameObject.SetActive(true);
                    freqText.gameObject.SetActive(true);
                }
                Debug.Log("Oscillator mode = " + Persister.instance.oscillatorMode);
            }

            if(Persister.instance.hardwareOutputLevel != currentOutputLevel) //only updates the output level text box if we get a hw update
            {
                currentOutputLevel = Persister.instance.hardwareOutputLevel;
                // Maps the hardware byte to dB: 0xFF gives 0 dB, 0 gives -48 dB, and 128 gives (1
                // - 128/255) * -48, about -23.9 dB.
                float outputLevel = (1f - ((float)Persister.instance.hardwareOutputLevel / 0xFF)) * -48f;
                mustIgnoreOutputSliderEvent = OutputLevelSlider.value != outputLevel;
                OutputLevelSlider.value = outputLevel;
            }
        }

        SineToneButton.image.color = currentOscillator == StaticVars.OscillatorStates.SineTone ? StaticVars.UI_BLUE : Color.black;
        PinkNoiseButton.image.color = currentOscillator == StaticVars.OscillatorStates.PinkNoise ? StaticVars.UI_BLUE : Color.black;
        SquareWaveButton.image.color = currentOscillator == StaticVars.OscillatorStates.SquareWave ? StaticVars.UI_BLUE : Color.black;
        MuteButton.image.color = Persister.instance.muteState ? StaticVars.UI_BLUE : Color.black;

        try {

            // Acts once, on the frame focus is lost. This relies on FreqTextBoxWasFocused being
            // saved at the end of Update. The typed value is clamped to 25–20000 Hz and stored as
            // a slider position. A suffix left in the text makes float.Parse throw, and the catch
            // just logs it.
            if ( !FreqTextBox.isFocused && FreqTextBoxWasFocused)
            {
                float d = float.Parse(FreqTextBox.text);
                if (d < 25)
                {
                    d = 25;
                }
                else if (d > 20000)
                {
                    d = 20000;
                }

                if (d < 100)
                {
                    Persister.instance.toneFreqSliderCurrent = d.ScaleInRange(25f, 100f, 0f, 0.3f);
                }
                else if (d >= 100 && d < 1000)
                {
                    Persister.instance.toneFreqSliderCurrent = d.ScaleInRange(100f, 1000f, 0.3f, 0.6f);
                }
                else
                {
                    Persister.instance.toneFreqSliderCurrent = d.ScaleInRange(1000f, 20000f, 0.6f, 1f);
                }
                FreqTextBox.text += "Hz";

            }
            else if (!FreqTextBox.isFocused)
            {
                float d = GetSliderHertz(Persister.instance.toneFreqSliderCurrent);
                if (d >= 1000)
                {
                    FreqTextBox.text = (d / 1000d).ToString("0.00") + "KHz";
                }
                else
                {
                    FreqTextBox.text = d.ToString("0") + "Hz";
                }
            }

        }
        catch (Exception ex) {
            Debug.Log(ex.Message);
        }
        // Runs after every path that writes toneFreqSliderCurrent, so typed values and hardware
        // frequencies reach the slider in the same frame.
        UpdateToneSlider();
        FreqTextBoxWasFocused = FreqTextBox.isFocused;
    }

    /// <summary>
    /// Piecewise inverse of the frequency-to-slider mapping: 0–0.3 covers 25–100 Hz, 0.3–0.6 covers
    /// 100–1000 Hz and 0.6–1 covers 1000–20000 Hz. Each band is scaled by ScaleInRange.
    /// </summary>
    float GetSliderHertz(float value)
    {
        float hertz = 0;
        if (value <= 0.3) {
            hertz = value.ScaleInRange(0, 0.3f, 25, 100);
        }
        else if (value > 0.3 && value <= 0.6) {
            hertz = value.ScaleInRange(0.3f, 0.6f, 100, 1000);
        }
        else
        {
            hertz = value.ScaleInRange(0.6f, 1f, 1000, 20000);
        }

        return hertz;
    }


    /// <summary>
    /// Writes the slider only when the persisted position changed. Setting Slider.value fires
    /// onValueChanged, which sends the frequency unless mustIgnoreToneSliderEvent is set.
    /// </summary>
    void UpdateToneSlider() {
        if (toneFreqSliderPrev != Persister.instance.toneFreqSliderCurrent) {
            toneFreqSliderPrev = Persister.instance.toneFreqSliderCurrent;
            ToneFreqSlider.value = Persister.instance.toneFreqSliderCurrent;
        }
    }

    void sendOscillatorFreqToHardware(int freq) 
    {
        // Sends the frequency big-endian as command 4. For example, 1000 Hz (0x03E8) becomes [4,
        // 0x03, 0xE8]. 20000 Hz is 0x4E20, so the 25–20000 Hz range fits in the two bytes.
        byte lowByte = (byte)(freq & 0xFF);
        byte highByte = (byte)((freq >> 8) & 0xFF);
        byte[] data = new byte[3];
        data[0] = 4;
        data[1] = highByte;
        data[2] = lowByte;
        CommManager.sendDataToHardware(data);
    }

    void sendOscStateToHW(byte state, bool isOn) { //parameter as byte to avoid int conversion as send parameter
        byte[] data = new byte[2];
        data[0] = 11;
        data[1] = state;
        CommManager.sendDataToHardware(data);
    }

    public static void sendOutputLevelToHW(float outputLevel) 
    {
        byte[] data = new byte[2];
        data[0] = 12;
        // Inverse of the mapping in Update: -48 dB gives 0 and 0 dB gives 255. -24 dB gives 127.5,
        // and the byte cast truncates it to 127.
        double h = (double)(0xFF) * ((outputLevel - (-48f)) / (0f - (-48f)));
        data[1] = (byte)(h);
        CommManager.sendDataToHardware(data);
    }

    public static void sendOutputMuteToHW(bool muteState)
    {
        byte[] data = new byte[2];
        data[0] = 13;
        data[1] = Convert.ToByte(muteState);
        CommManager.sendDataToHardware(data);
    }

    /// <summary>
    /// Starts at 0.6, so the first UpdateToneSlider call moves the slider unless the persisted
    /// position is exactly 0.6.
    /// </summary>
    float toneFreqSliderPrev = 0.6f;
}
