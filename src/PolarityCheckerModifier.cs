/*
 * Runs a polarity measurement toggle and shows its live result. Start creates a message box under
 * the scene root. Starting the test asks for confirmation, or shows an offline notice when the
 * hardware is not alive. Stopping needs no confirmation. While the test runs, Update reads
 * Persister's polarity status and signal health each frame and shows them as "+"/"-" and
 * Good/Poor.
 */
using UnityEngine;
using UnityEngine.UI;

public class PolarityCheckerModifier : MonoBehaviour
{
    public InputField polarityCheckerText;
    public InputField signalQualityInput;
    public Button startMeasurementButton;
    public MessageBox messageBoxPrefab;
    MessageBox messageBox;

    bool isTestEnabled = false;

    void Start()
    {
        polarityCheckerText.text = "";
        messageBox = Instantiate(messageBoxPrefab);
        messageBox.gameObject.transform.SetParent(this.transform.root, false);

        startMeasurementButton.onClick.AddListener(delegate
        {
            if (isTestEnabled == false)
            {
                if (Persister.instance.hardwareIsAlive)
                {
                    // Only the left (Yes) button gets a callback, so No just closes the box
                    // without changing state.
                    messageBox.setLeftBtnDelegate(startMeasurementMessageYesPressed);
                    messageBox.setRightBtnDelegate(null);
                    messageBox.Show(JsonController.GetText(TextID.generate_output_signal, "This will generate an output signal. Please make sure that the volume is set to a safe level.\nWould you like to proceed?"), JsonController.GetText(TextID.yes, "Yes"), JsonController.GetText(TextID.no, "No"));
                }
                else
                {
                    messageBox.setLeftBtnDelegate(null);
                    messageBox.setRightBtnDelegate(null);
                    // The offline notice has no callbacks, so confirming it leaves the test off.
                    messageBox.Show(JsonController.GetText(TextID.hardware_offline, "Hardware is offline!"), JsonController.GetText(TextID.ok, "OK"), "");
                }
            }
            else {
                isTestEnabled = false;
                startMeasurementButton.gameObject.GetComponentInChildren<Text>().text = JsonController.GetText(TextID.start_measurement, "Start measurement");
                sendPolarityStatusToHW(isTestEnabled);
            }
        });
    }


    void Update()
    {
        if(isTestEnabled){
            if (Persister.instance.polarityStatus) {
                polarityCheckerText.text = "+";
            }
            else {
                polarityCheckerText.text = "-";
            }

            // A health of 100 or more counts as good: 99 shows "Poor" in red, and 100 shows "Good"
            // in green.
            if (Persister.instance.polaritySignalHealth < 100) {
                signalQualityInput.text = JsonController.GetText(TextID.poor, "Poor");
                signalQualityInput.gameObject.GetComponentInChildren<Text>().color = Color.red;
            }
            else if (Persister.instance.polaritySignalHealth >= 100) {
                signalQualityInput.text = JsonController.GetText(TextID.good, "Good");
                signalQualityInput.gameObject.GetComponentInChildren<Text>().color = Color.green;
            }
        }
        else
        {
            polarityCheckerText.text = "";
            signalQualityInput.text = "";
        }

        startMeasurementButton.image.color = isTestEnabled ? StaticVars.UI_BLUE : Color.black;
    }

    /// <summary>
    /// Toggles rather than sets, but it is only reached from the start path while the test is off,
    /// so in practice it turns the test on.
    /// </summary>
    void startMeasurementMessageYesPressed() {
        isTestEnabled = !isTestEnabled;
        if (isTestEnabled) {
            startMeasurementButton.gameObject.GetComponentInChildren<Text>().text = JsonController.GetText(TextID.stop_measurement, "Stop measurement");
        }
        else {
            startMeasurementButton.gameObject.GetComponentInChildren<Text>().text = JsonController.GetText(TextID.start_measurement, "Start measurement");
        }

        sendPolarityStatusToHW(isTestEnabled);
    }

    /// <summary>
    /// Sends command 15 with 1 to start the test or 0 to stop it.
    /// </summary>
    void sendPolarityStatusToHW(bool polarityStatus) {
        byte[] data = new byte[2];
        data[0] = 15;
        data[1] = System.Convert.ToByte(polarityStatus);
        CommManager.sendDataToHardware(data);
    }
}
