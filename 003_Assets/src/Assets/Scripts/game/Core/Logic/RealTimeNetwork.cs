/*
 * Keeps one TCP connection to a real-time game server. It sends protobuf messages with a 4-byte
 * big-endian length prefix and rebuilds messages from the incoming byte stream. A background
 * thread polls the socket, splits the bytes into a length header and a body, and queues each
 * completed message under a lock. A coroutine on the main thread drains that queue and raises the
 * receive delegates. Connect must succeed before anything is sent or read, and a ping goes out
 * after 10 seconds without traffic.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Net.Sockets;
using System.Threading;
using ProtoBuf;
using GameMessage;

public class RealTimeNetwork : MonoBehaviour {
    private static RealTimeNetwork instance = null;

    public string Host = "10.0.81.149";
    public int Port = 8099;

    public const int PROTO_TYPE_SIZE = 4;
    public const int PROTO_SIZE = 4;

    public delegate void OnRecieve(int type, GameMessage.Message message);
    public delegate void OnRecieveMessage(GameMessage.Message message);

    public bool socketReady;
    public TcpClient mySocket;
    public NetworkStream theStream;

    public char[] currentReadData = new char[1024];

    /// <summary>
    /// Holds bytes received after a full 4-byte header; this can include the start of later
    /// messages, headers included.
    /// </summary>
    public Queue<byte> incomingData = new Queue<byte>();
    /// <summary>
    /// Holds the length header of the message being assembled, at most PROTO_SIZE bytes in
    /// big-endian order.
    /// </summary>
    public Queue<byte> protoSize = new Queue<byte>();
    /// <summary>
    /// Passes decoded messages from the reading thread to the main thread; access is guarded by
    /// recieveMutex.
    /// </summary>
    public Queue<GameMessage.Message> messagesToProcess = new Queue<GameMessage.Message>();

    public MySerializer mySerializer;
    public bool pauseProcessing;
    public int player;

    public object recieveMutex = new object();
    public object closeMutex = new object(); 
    public OnRecieve onRecieve;
    public OnRecieveMessage onRecieveMessage;
    public Thread readingThread;
    private static bool isShuttingDown = false;

    /// <summary>
    /// Stores the real time of the last connect or send and is used to schedule keep-alive pings.
    /// </summary>
    private double lastOperationTime;
    private GameMessage.Message pingMessage;

    /// <summary>
    /// Creates the component lazily on a new GameObject kept across scene loads, and returns null
    /// once shutdown has begun.
    /// </summary>
    public static RealTimeNetwork Instance {
        get {
            if (instance == null && !isShuttingDown) {
                GameObject gameObject = new GameObject("Singleton - NetGameClient");
                DontDestroyOnLoad(gameObject);
                instance = gameObject.AddComponent<RealTimeNetwork>();
            }
            return instance;
        }
    }

    void Start() {
        mySocket = null;
        pauseProcessing = false;
        // The thread starts before any connection exists; ReadSocket just returns until Connect
        // sets socketReady.
        readingThread = new Thread(RecieveThreadFunc);
        readingThread.Start();

        StartCoroutine("Receive");
        mySerializer = new MySerializer();

        onRecieve += ShareEvent;
        pingMessage = new GameMessage.Message();
        pingMessage.type = GameMessage.Message.MessageType.NquestPing;
    }

    void Update() {
        if (IsConnected()) {
            // For example, with the last send at 100.0 s there is no ping at 109.9 and a ping at
            // 110.1; Send then resets lastOperationTime, so the 10-second wait starts again.
            if (Time.realtimeSinceStartup - lastOperationTime > 10) {
                Debug.Log("******** Sending Ping Message ********");
                Send(pingMessage);
                lastOperationTime = Time.realtimeSinceStartup;
            }
        }
    }

    public void Connect(string server, int port) {
        try {
            Host = server;
            Port = port;
            // Connects synchronously; on failure the exception is logged and socketReady stays
            // false, so Send and ReadSocket stay idle.
            mySocket = new TcpClient(Host, Port);
            theStream = mySocket.GetStream();
            socketReady = true;
            lastOperationTime = Time.realtimeSinceStartup;
        }
        catch (Exception e) {
            Debug.Log("Socket error: " + e);
        }
    }

    public bool IsConnected() {
        return mySocket != null && mySocket.Connected;
    }

    public void Disconnect() {
        if (!socketReady) return;
        Host = string.Empty;
        // Closes and nulls the stream under the same lock ReadSocket holds while reading, so the
        // stream is not closed mid-read.
        lock (closeMutex) {
            theStream.Close();
            theStream = null;
            Debug.Log("mySocketClose");
            mySocket.Close();
            mySocket = null;
        }
        socketReady = false;
    }

    void OnApplicationQuit() {
        Disconnect();
        if (instance != null) {
            Destroy(instance.gameObject);

            if (readingThread != null) {
                readingThread.Abort();
                readingThread = null;
            }

            instance = null;
            isShuttingDown = true;
        }
    }

    public void Send(GameMessage.Message message, bool setUser = true, bool displayLoading = true) {
        if (!socketReady) return;
        try {
            // Replies echoed by ShareEvent pass false here, so they keep the userId they arrived
            // with.
            if (setUser) { 
                message.userId = InstanceManager.RequestNetwork.i_uid;
            }

            MemoryStream stream = new MemoryStream();
            // Requests a fixed 4-byte big-endian length prefix before the protobuf body, which is
            // the framing ReadSocket parses.
            mySerializer.SerializeWithLengthPrefix(stream, message, typeof(GameMessage.Message), PrefixStyle.Fixed32BigEndian, 1);
            byte[] msg = stream.ToArray();
            theStream.Write(msg, 0, msg.Length);
            theStream.Flush();
            lastOperationTime = Time.realtimeSinceStartup;
        }
        catch (Exception e) {
            Debug.Log(e.Message);
            PvPFlowManager.DebugAction_TrackError(PvPFlowManager.PvPNetError.SEND_EXCEPTION, e.Message);
            EventManager.Instance.DispatchEvent(EventManager.EventName.RealTimeNetFailure);
        }
    }

    public void SendAuthMessage(string ticket) {
        GameMessage.Message message = new GameMessage.Message();
        message.type = GameMessage.Message.MessageType.NquestAuth;
        message.auth = new GameMessage.Auth();
        message.auth.token = InstanceManager.RequestNetwork.token;
        message.auth.ticket = ticket;
        message.auth.clientBuild = InstanceManager.RequestNetwork.ClientBuild;
        message.auth.version = InstanceManager.RequestNetwork.ClientVersion;
        message.auth.model = SystemInfo.deviceModel;
        if ( LoginManager.Instance.isExternalAuthenticated() && LoginManager.Instance.hasMergedWithExternal() ) {
            message.auth.platform = LoginManager.Instance.SocialPlatform;
        } 
        else {
            message.auth.platform = LoginManager.Instance.AnonymousPlatform;
        }

        RealTimeNetwork.Instance.Send(message);
    }

    public void SendSearchMessage()
    {
        GameMessage.Message message = new GameMessage.Message();
        message.type = GameMessage.Message.MessageType.NquestSearch;
        RealTimeNetwork.Instance.Send(message);
    }

    /// <summary>
    /// Runs on the main thread each frame; while pauseProcessing is set, messages stay queued and
    /// are delivered once it is cleared.
    /// </summary>
    IEnumerator Receive() {
        while (true) {
            lock (recieveMutex) {
                while (!pauseProcessing && messagesToProcess.Count > 0) {
                    GameMessage.Message message = messagesToProcess.Dequeue();
                    if (onRecieve != null) {
                        onRecieve(1, message);
                    }
                }
            }
            yield return null;
        }
    }

    private void RecieveThreadFunc() {
        while (true) {
            ReadSocket();
            Thread.Sleep(1);
        }
    }

    void ReadSocket() {
        if (!socketReady) return;

        lock (closeMutex) {
            // Until four header bytes are held, new bytes go to protoSize; after that every byte
            // goes to incomingData, including the headers of later messages.
            while (theStream != null && theStream.DataAvailable) {
                byte[] readBuffer = new byte[1024];
                int newDataLength = theStream.Read(readBuffer, 0, 1024);
                for (int i = 0; i < newDataLength; i++) {
                    if (protoSize.Count < PROTO_SIZE) {
                        protoSize.Enqueue(readBuffer[i]);
                    } else {
                        incomingData.Enqueue(readBuffer[i]);
                    }
                }
            }
        }

        bool canReadMorePackages = true;
        while (protoSize.Count >= PROTO_SIZE && canReadMorePackages) {
            byte[] protosizeToArray = protoSize.ToArray();
            // Parse message length
            Array.Reverse(protosizeToArray);
            int messageLength = BitConverter.ToInt32(protosizeToArray, 0);

            // A negative length means the framing is lost, so all buffered bytes are dropped and
            // the connection is closed.
            if (messageLength < 0) {
                Debug.Log("Socket error: invalid message length " + messageLength);
                protoSize.Clear();
                incomingData.Clear();
                Disconnect();
                return;
            }

            // If the body is not complete yet, the loop stops and keeps the header, so a later
            // poll can finish the message.
            if (incomingData.Count >= messageLength) {
                MemoryStream ms = new MemoryStream(incomingData.ToArray(), 0, messageLength);
                GameMessage.Message message = new GameMessage.Message();
                mySerializer.Deserialize(ms, message, typeof(GameMessage.Message));

                protoSize.Clear();
                for (int i = 0; i < messageLength; i++) {
                    incomingData.Dequeue();
                }

                // The first bytes left after the consumed body are the next message's header and
                // move back into protoSize; for example, with 10 bytes left, 4 become the header
                // and 6 stay as body.
                while (incomingData.Count > 0 && protoSize.Count < PROTO_SIZE) {
                    protoSize.Enqueue(incomingData.Dequeue());
                }

                lock (recieveMutex) {
                    messagesToProcess.Enqueue(message);
                }
            }
            else {
                canReadMorePackages = false;
            }
        }
    }

    /// <summary>
    /// Receive only ever passes type 1, which is forwarded to onRecieveMessage.
    /// </summary>
    void ShareEvent(int type, GameMessage.Message msg) {
        switch (type) {
            case 1: {
                    if (onRecieveMessage != null) {
                        onRecieveMessage(msg);
                    }
                    break;
                }
        }

        // Sync messages are sent back to the server after the ping value is recorded in debug
        // builds, and ping messages are echoed the same way.
        if (msg.type == Message.MessageType.NquestSync)
        {
            if ( Config.GetMode() == BuildSettings.EBuildMode.DEBUG)
            {
                DebugConsole.Instance.LogPing = msg.sync.ping;
            }
            Send(msg, false);
        }
        else if (msg.type == Message.MessageType.NquestPing) {
            Send(msg, false); 
        }
    }
}
