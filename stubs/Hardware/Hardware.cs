// Stand-in for the audio hardware, a device that is not rebuilt: it keeps the device's state, takes the
// app's commands on a loopback port and answers with its status frame.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Keeps the oscillator mode (command 11), output level (command 12), frequency index, measured polarity
/// and signal health, and sends [20, mode, freqIdx, level, polarity, health] to the app every 250 ms and at
/// once after each command, unless it is switched off.
/// </summary>
public class Hardware
{
    public byte mode, freqIdx, level = 255, polarity, health;
    public bool on = true;
    /// <summary>Every frame received, as hex bytes such as "0B 01".</summary>
    public ConcurrentQueue<string> received = new ConcurrentQueue<string>();

    UdpClient udp;
    IPEndPoint app;
    Timer timer;

    public Hardware(int port, int appPort)
    {
        udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        app = new IPEndPoint(IPAddress.Loopback, appPort);
        new Thread(listen) { IsBackground = true }.Start();
        timer = new Timer(_ => sendStatus(), null, 0, 250);
    }

    void listen()
    {
        IPEndPoint sender = null;
        while (true)
        {
            byte[] frame = udp.Receive(ref sender);
            string hex = BitConverter.ToString(frame).Replace('-', ' ');
            Console.WriteLine("hardware <- " + hex);
            received.Enqueue(hex);
            if (frame[0] == 11) mode = frame[1];
            if (frame[0] == 12) level = frame[1];
            sendStatus();
        }
    }

    public void sendStatus()
    {
        if (on) udp.Send(new byte[] { 20, mode, freqIdx, level, polarity, health }, 6, app);
    }
}
