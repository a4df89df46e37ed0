using System.Net;
using System.Net.Sockets;
using UnityEngine;

/// <summary>
/// The link to the hardware over UDP. Commands go to hardwareAddress:hardwarePort; the hardware's status
/// frames, [20, oscillatorMode, oscillatorFreqIdx, outputLevel, polarity (1 = "+"), signalHealth], arrive on
/// listenPort and are copied into Persister.
/// </summary>
public class CommManager : MonoBehaviour
{
    public static CommManager instance;

    public string hardwareAddress;
    public int hardwarePort;
    public int listenPort;

    UdpClient udpClient;
    float lastStatusTime = float.NegativeInfinity;

    void Awake()
    {
        instance = this;
        // A hardware on this machine is answered on loopback only.
        IPAddress local = IPAddress.IsLoopback(IPAddress.Parse(hardwareAddress)) ? IPAddress.Loopback : IPAddress.Any;
        udpClient = new UdpClient(new IPEndPoint(local, listenPort));
    }

    void Update()
    {
        IPEndPoint sender = null;
        while (udpClient.Available > 0)
        {
            byte[] frame = udpClient.Receive(ref sender);
            if (frame.Length == 6 && frame[0] == 20)
            {
                Persister.instance.oscillatorMode = frame[1];
                Persister.instance.oscillatorFreqIdx = frame[2];
                Persister.instance.hardwareOutputLevel = frame[3];
                Persister.instance.polarityStatus = frame[4] == 1;
                Persister.instance.polaritySignalHealth = frame[5];
                lastStatusTime = Time.time;
            }
        }
        // The hardware counts as alive while its last status frame is less than a second old.
        Persister.instance.hardwareIsAlive = Time.time - lastStatusTime < 1f;
    }

    public static void sendDataToHardware(byte[] data)
    {
        instance.udpClient.Send(data, data.Length, instance.hardwareAddress, instance.hardwarePort);
    }
}
