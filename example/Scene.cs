using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the host's part: builds in code the scene that Unity would load, starts the hardware stand-in,
/// and runs the console's commands and the frames between them.
/// </summary>
public class Scene
{
    public Hardware hardware;
    public InputBoxModifier inputBox;

    public Scene(int hardwarePort, int listenPort)
    {
        // Clears the global object list so that a second Scene, as in the tests, neither runs nor
        // finds an earlier one's objects.
        Engine.objects.Clear();
        var canvas = new GameObject("canvas");
        canvas.AddComponent<Persister>();
        var comm = canvas.AddComponent<CommManager>();
        comm.hardwareAddress = "127.0.0.1";
        comm.hardwarePort = hardwarePort;
        comm.listenPort = listenPort;

        var oscillator = (OscillatorModifier)create(typeof(OscillatorModifier), "OscillatorModifier", canvas);
        // Set before any RunFrame, so no script's Awake or Start has run yet.
        oscillator.ToneFreqSlider.value = 0.6f;
        var polarity = (PolarityCheckerModifier)create(typeof(PolarityCheckerModifier), "PolarityCheckerModifier", canvas);
        polarity.startMeasurementButton.GetComponentInChildren<Text>().text = "Start measurement";
        // The template becomes an inactive root: RunFrame neither wakes nor updates its scripts,
        // and neither find nor Run's listing sees it.
        polarity.messageBoxPrefab.transform.SetParent(null, false);
        polarity.messageBoxPrefab.gameObject.SetActive(false);
        inputBox = (InputBoxModifier)create(typeof(InputBoxModifier), "InputBoxModifier", canvas);
        inputBox.gameObject.SetActive(false);

        // Runs Awake, so CommManager reads the fields above and binds listenPort before the
        // Hardware starts its 250 ms status frames; any sent earlier would find no open port.
        Engine.RunFrame();
        hardware = new Hardware(hardwarePort, listenPort);
    }

    /// <summary>
    /// Creates a GameObject holding a component of that type and, under it, one GameObject for each control
    /// that the component's public fields wire, named after its field. Buttons and InputFields get a child Text.
    /// </summary>
    static Component create(Type type, string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        var component = go.AddComponent(type);
        // A Button's only such field is image, so each button gets a child named image holding its
        // Image, then a child named Text.
        foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => typeof(Component).IsAssignableFrom(f.FieldType)))
        {
            field.SetValue(component, create(field.FieldType, field.Name, go));
        }
        if (component is Button || component is InputField)
        {
            create(typeof(Text), "Text", go);
        }
        return component;
    }

    /// <summary>
    /// Runs one console line, then frames for about 0.2 s, and returns what it printed and what the active
    /// controls show.
    /// </summary>
    public string Run(string line)
    {
        var output = new StringBuilder();
        // Splits into at most three parts, so in "type FreqTextBox 1.5 k" the rest stays "1.5 k";
        // a one-word line fails at words[1], and the message is printed.
        string[] words = line.Split(' ', 3);
        string rest = words.Length > 2 ? words[2] : "";
        try
        {
            switch (words[0])
            {
                case "click":
                    find<Button>(words[1]).onClick.Invoke();
                    break;
                case "type":
                    var field = find<InputField>(words[1]);
                    // One frame runs with the field focused and holding the new text; onEndEdit
                    // fires only at DeactivateInputField.
                    field.ActivateInputField();
                    field.text = rest;
                    Engine.RunFrame();
                    field.DeactivateInputField();
                    break;
                case "slide":
                    // Invariant culture makes "0.45" parse alike on any locale.
                    find<Slider>(words[1]).value = float.Parse(rest, CultureInfo.InvariantCulture);
                    break;
                case "prompt":
                    // "prompt Name?" gives "Name?".
                    inputBox.setPromptText(line.Substring(6).Trim());
                    inputBox.setOKBtnDelegate(() => Debug.Log("entered: " + inputBox.getUserInput()));
                    inputBox.setCancelBtnDelegate(() => Debug.Log("cancelled"));
                    inputBox.Show();
                    break;
                case "hw":
                    runHardware(words[1], rest.Split(' '));
                    break;
                default:
                    throw new ArgumentException("unknown command: " + line);
            }
        }
        catch (Exception e)
        {
            // An unknown command, a missing control or a throwing listener each become one output
            // line, and the frames below still run.
            output.AppendLine(e.Message);
        }
        // Lets the command frames reach the Hardware thread and its status frame come back, to be
        // read by CommManager.Update on a later frame.
        frames(0.2);
        // Walks the objects in creation order; a button line reads PinkNoiseButton: "" blue.
        foreach (var go in Engine.objects.Where(o => o.activeInHierarchy))
        {
            if (go.GetComponent<Button>() is Button button)
                output.AppendLine($"{go.name}: \"{button.GetComponentInChildren<Text>().text}\" {colour(button.image.color)}");
            else if (go.GetComponent<InputField>() is InputField input)
                output.AppendLine($"{go.name}: \"{input.text}\" {colour(input.GetComponentInChildren<Text>().color)}");
            else if (go.GetComponent<Slider>() is Slider slider)
                output.AppendLine($"{go.name}: {slider.value.ToString(CultureInfo.InvariantCulture)}");
            else if (go.GetComponent<Text>() is Text text && go.name != "Text")
                output.AppendLine($"{go.name}: \"{text.text}\"");
        }
        return output.ToString();
    }

    /// <summary>
    /// What happens on the device's own side: its panel, its measurement, its cable.
    /// </summary>
    void runHardware(string what, string[] values)
    {
        // byte.Parse throws outside 0–255, and polarity needs two values; Run prints either error.
        switch (what)
        {
            case "mode": hardware.mode = byte.Parse(values[0]); break;
            case "idx": hardware.freqIdx = byte.Parse(values[0]); break;
            case "level": hardware.level = byte.Parse(values[0]); break;
            case "polarity":
                hardware.polarity = byte.Parse(values[0]);
                hardware.health = byte.Parse(values[1]);
                break;
            case "off": hardware.on = false; break;
            case "on": hardware.on = true; break;
            default: throw new ArgumentException("unknown command: hw " + what);
        }
        // Sends at once instead of waiting up to 250 ms for the timer; while switched off, nothing
        // goes out.
        hardware.sendStatus();
    }

    /// <summary>
    /// Runs frames for that many seconds.
    /// </summary>
    public void frames(double seconds)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // Runs at least one frame even for zero seconds; with the 10 ms sleep, 0.2 s gives about
        // 20 frames at most.
        do
        {
            Engine.RunFrame();
            System.Threading.Thread.Sleep(10);
        } while (clock.Elapsed.TotalSeconds < seconds);
    }

    /// <summary>
    /// The active control of that name.
    /// </summary>
    public T find<T>(string name) where T : Component
    {
        // Of two active objects with the same name that hold a T, the one created first wins.
        return Engine.objects.Where(o => o.name == name && o.activeInHierarchy).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null)
            ?? throw new ArgumentException($"no active {typeof(T).Name} named {name}");
    }

    static string colour(Color c)
    {
        // Compares the four floats exactly; any other colour prints in the record's own form, such
        // as Color { r = 1, g = 1, b = 1, a = 1 }.
        return c == StaticVars.UI_BLUE ? "blue" : c == Color.red ? "red" : c == Color.green ? "green" : c == Color.black ? "black" : c.ToString();
    }
}
