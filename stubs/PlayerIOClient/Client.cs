// Stand-in for the Player.IO client library: authentication, joining a room and a room connection's
// messages. Everything runs in this process against the stand-in room server (Room.cs): a message
// sent is handled at once, and replies reach OnMessage before Send returns.
using System.Collections.Generic;

namespace PlayerIOClient
{
    public delegate void Callback<T>(T value);

    public delegate void MessageReceivedEventHandler(object sender, Message e);

    public class PlayerIOError : System.Exception
    {
        public PlayerIOError(string message) : base(message) { }
    }

    public static class PlayerIO
    {
        /// <summary>Users with an open room connection.</summary>
        internal static readonly HashSet<string> connected = new HashSet<string>();

        /// <summary>Succeeds with a client for authArgs["userId"], unless that user already has an open connection.</summary>
        public static void Authenticate(string gameId, string connectionId, Dictionary<string, string> authArgs, string[] playerInsightSegments, Callback<Client> successCallback, Callback<PlayerIOError> errorCallback)
        {
            string userId = authArgs["userId"];
            if (connected.Contains(userId))
            {
                errorCallback(new PlayerIOError("User " + userId + " is already connected"));
                return;
            }
            successCallback(new Client(userId));
        }
    }

    public class Client
    {
        public string ConnectUserId { get; private set; }
        public Multiplayer Multiplayer { get; private set; }

        internal Client(string userId)
        {
            ConnectUserId = userId;
            Multiplayer = new Multiplayer(userId);
        }
    }

    public class Multiplayer
    {
        readonly string userId;

        internal Multiplayer(string userId) { this.userId = userId; }

        /// <summary>Opens a connection to the room of that id, made on first use.</summary>
        public void CreateJoinRoom(string roomId, string roomType, bool visible, Dictionary<string, string> roomData, Dictionary<string, string> joinData, Callback<Connection> successCallback)
        {
            PlayerIO.connected.Add(userId);
            successCallback(new Connection(Room.Get(roomId), userId));
        }
    }

    public class Connection
    {
        internal readonly Room room;
        internal readonly string userId;
        internal bool open = true;
        public event MessageReceivedEventHandler OnMessage;

        internal Connection(Room room, string userId)
        {
            this.room = room;
            this.userId = userId;
        }

        public void Send(string type, params object[] parameters)
        {
            if (open) room.Handle(this, new Message(type, parameters));
        }

        public void Disconnect()
        {
            if (!open) return;
            open = false;
            PlayerIO.connected.Remove(userId);
            room.Leave(this);
        }

        internal void Deliver(Message message)
        {
            if (open && OnMessage != null) OnMessage(this, message);
        }
    }

    public class Message
    {
        readonly object[] values;
        public string Type { get; private set; }

        public Message(string type, params object[] values)
        {
            Type = type;
            this.values = values;
        }

        public int GetInt(int index) { return System.Convert.ToInt32(values[index]); }
        public float GetFloat(int index) { return System.Convert.ToSingle(values[index]); }
        public string GetString(int index) { return (string)values[index]; }
        public bool GetBoolean(int index) { return (bool)values[index]; }
        public byte[] GetByteArray(int index) { return (byte[])values[index]; }
    }
}
