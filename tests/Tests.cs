using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// The scripts share static singletons, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Tests
{
    [Fact]
    public void CommManagerTakesStatusFramesAndSendsCommands()
    {
        Engine.objects.Clear();
        var canvas = new GameObject("canvas");
        var persister = canvas.AddComponent<Persister>();
        var comm = canvas.AddComponent<CommManager>();
        comm.hardwareAddress = "127.0.0.1";
        comm.hardwarePort = 47200;
        comm.listenPort = 47201;
        // Bound before the first frame; the timeout turns a missing command into a failed Receive
        // rather than a hang.
        using var hardware = new UdpClient(new IPEndPoint(IPAddress.Loopback, 47200));
        hardware.Client.ReceiveTimeout = 2000;
        // Awake binds 47201, no frame is waiting, and lastStatusTime is still negative infinity,
        // so the hardware counts as dead.
        Engine.RunFrame();
        Assert.False(persister.hardwareIsAlive);

        // Mode 3, index 2, level 127, polarity byte 1 read as true, health 150.
        hardware.Send(new byte[] { 20, 3, 2, 127, 1, 150 }, 6, "127.0.0.1", 47201);
        // Update only drains datagrams that are already Available.
        Thread.Sleep(100);
        Engine.RunFrame();
        Assert.Equal(new object[] { (byte)3, (byte)2, (byte)127, true, (byte)150, true },
            new object[] { persister.oscillatorMode, persister.oscillatorFreqIdx, persister.hardwareOutputLevel, persister.polarityStatus, persister.polaritySignalHealth, persister.hardwareIsAlive });
        // With no new frame for over a second, alive drops to false.
        Thread.Sleep(1000);
        Engine.RunFrame();
        Assert.False(persister.hardwareIsAlive);

        CommManager.sendDataToHardware(new byte[] { 15, 1 });
        IPEndPoint sender = null;
        Assert.Equal(new byte[] { 15, 1 }, hardware.Receive(ref sender));
    }

    [Fact]
    public void TextsComeFromTextsJson()
    {
        // Passes only if texts.json under StreamingAssets beside the test binary holds this key;
        // otherwise "default" comes back.
        Assert.Equal("Hardware is offline!", JsonController.GetText(TextID.hardware_offline, "default"));
    }

    [Fact]
    public void OscillatorModesAreSentAndLit()
    {
        var scene = new Scene(47210, 47211);
        scene.Run("click SineToneButton");
        scene.Run("click SquareWaveButton");
        string shown = scene.Run("click PinkNoiseButton");
        Assert.Contains("PinkNoiseButton: \"\" blue", shown);
        Assert.Contains("SineToneButton: \"\" black", shown);
        Assert.Contains("SquareWaveButton: \"\" black", shown);
        Assert.DoesNotContain("ToneFreqSlider:", shown);
        Assert.DoesNotContain("FreqTextBox:", shown);
        Assert.DoesNotContain("freqText:", shown);
        scene.Run("click PinkNoiseButton");
        // Command 11 with the OscillatorStates bytes: SineTone 1, SquareWave 3, PinkNoise 2;
        // clicking the lit PinkNoise again sends None, 0.
        Assert.Equal(new[] { "0B 01", "0B 03", "0B 02", "0B 00" }, scene.hardware.received);
    }

    [Fact]
    public void ToneFrequencyIsSentHighByteFirst()
    {
        var scene = new Scene(47220, 47221);
        scene.Run("slide ToneFreqSlider 0.45");
        // Command 4 carrying 0x0225, that is 2 × 256 + 37 = 549.
        Assert.Equal("04 02 25", scene.hardware.received.Last());
        Assert.Contains("FreqTextBox: \"1.50KHz\"", scene.Run("type FreqTextBox 1500"));
        byte[] frame = Convert.FromHexString(scene.hardware.received.Last().Replace(" ", ""));
        Assert.InRange(frame[1] * 256 + frame[2], 1499, 1501);
        Assert.Contains("FreqTextBox: \"1.50KHz\"", scene.Run("type FreqTextBox abc"));
        // Only the slide and the 1500: invalid text sends nothing.
        Assert.Equal(2, scene.hardware.received.Count);
        // The hardware reports the frequency that was just typed: the next slide is still sent.
        scene.Run("type FreqTextBox 440");
        scene.Run("hw idx 1");
        // The stub slider fires only on a change of value.
        scene.Run("slide ToneFreqSlider 0.45");
        Assert.Equal("04 02 25", scene.hardware.received.Last());
    }

    [Fact]
    public void OutputLevelIsHeldWithinRange()
    {
        var scene = new Scene(47230, 47231);
        Assert.Contains("OutputLevelTextBox: \"-24dB\"", scene.Run("type OutputLevelTextBox -24"));
        // 0x7F = 127 for -24 dB; with 255 for 0 dB and 0xBF = 191 for -12 dB, each 12 dB is 64
        // steps.
        Assert.Equal("0C 7F", scene.hardware.received.Last());
        scene.Run("type OutputLevelTextBox 5");
        Assert.Equal("0C FF", scene.hardware.received.Last());
        // Invalid text shows the level last held, 0 dB after the +5 was held at 255.
        Assert.Contains("OutputLevelTextBox: \"0dB\"", scene.Run("type OutputLevelTextBox abc"));
        scene.Run("slide OutputLevelSlider -12");
        Assert.Equal("0C BF", scene.hardware.received.Last());
    }

    [Fact]
    public void MuteToggles()
    {
        var scene = new Scene(47240, 47241);
        Assert.Contains("MuteButton: \"\" blue", scene.Run("click MuteButton"));
        Assert.Contains("MuteButton: \"\" black", scene.Run("click MuteButton"));
        // Command 13, on then off.
        Assert.Equal(new[] { "0D 01", "0D 00" }, scene.hardware.received);
    }

    [Fact]
    public void HardwareStateIsMirroredWithoutEcho()
    {
        var scene = new Scene(47250, 47251);
        Assert.Contains("FreqTextBox: \"440Hz\"", scene.Run("hw idx 1"));
        Assert.Contains("OutputLevelTextBox: \"-24dB\"", scene.Run("hw level 127"));
        string shown = scene.Run("hw mode 2");
        Assert.Contains("PinkNoiseButton: \"\" blue", shown);
        Assert.DoesNotContain("ToneFreqSlider:", shown);
        // Mirrored values arrive only as status frames; none is sent back.
        Assert.Empty(scene.hardware.received);
    }

    [Fact]
    public void PolarityCheckAsksFirstAndShowsTheMeasurement()
    {
        var scene = new Scene(47260, 47261);
        scene.Run("hw off");
        // Longer than CommManager's one-second window, so the app sees the device as offline.
        scene.frames(1.1);
        string shown = scene.Run("click startMeasurementButton");
        Assert.Contains("messageText: \"Hardware is offline!\"", shown);
        // The offline notice offers a single button.
        Assert.DoesNotContain("rightButton:", shown);
        scene.Run("click leftButton");
        scene.Run("hw on");
        Assert.Contains("rightButton: \"No\"", scene.Run("click startMeasurementButton"));
        scene.Run("click rightButton");
        Assert.Empty(scene.hardware.received);

        scene.Run("click startMeasurementButton");
        // Yes starts the measurement with 0F 01.
        scene.Run("click leftButton");
        shown = scene.Run("hw polarity 1 150");
        Assert.Contains("polarityCheckerText: \"+\"", shown);
        Assert.Contains("signalQualityInput: \"Good\" green", shown);
        shown = scene.Run("hw polarity 0 50");
        Assert.Contains("polarityCheckerText: \"-\"", shown);
        Assert.Contains("signalQualityInput: \"Poor\" red", shown);
        shown = scene.Run("click startMeasurementButton");
        Assert.Contains("polarityCheckerText: \"\"", shown);
        Assert.Contains("signalQualityInput: \"\"", shown);
        Assert.Contains("startMeasurementButton: \"Start measurement\"", shown);
        // Stopping sends 0F 00; answering No sent nothing.
        Assert.Equal(new[] { "0F 01", "0F 00" }, scene.hardware.received);
    }

    [Fact]
    public void PromptHandsOnWhatWasTyped()
    {
        var scene = new Scene(47270, 47271);
        var log = new StringWriter();
        // The stub's Debug.Log writes to Console, so this captures the delegates' lines.
        Console.SetOut(log);
        scene.Run("prompt Name?");
        scene.Run("type inputFieldText hello");
        scene.Run("click OkButton");
        Assert.Contains("entered: hello", log.ToString());
        Assert.False(scene.inputBox.isOnScreen());

        Assert.Contains("inputFieldText: \"\"", scene.Run("prompt Again?"));
        scene.Run("click CancelButton");
        Assert.Contains("cancelled", log.ToString());
        Assert.False(scene.inputBox.isOnScreen());
        // Cancel did not run the OK delegate.
        Assert.Single(log.ToString().Split("entered:").Skip(1));
    }
}
