/// <summary>
/// The keys of the UI texts in texts.json.
/// </summary>
public enum TextID
{
    generate_output_signal, yes, no, hardware_offline, ok, poor, good, stop_measurement, start_measurement
}
