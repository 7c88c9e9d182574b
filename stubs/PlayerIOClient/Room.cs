// Stand-in for the game's Player.IO room server (not rebuilt here): a plain room that keeps a 30 x 20
// world with block 1 on the border, and passes the players' messages on by the rules the client
// (connection.cs) expects. Its public Get and Send are the server operator's hold on a room.
using System.Collections.Generic;

namespace PlayerIOClient
{
    public class Room
    {
        const int Width = 30, Height = 20;
        static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        readonly byte[] cells = new byte[Width * Height];
        readonly List<Player> players = new List<Player>();
        string owner;

        class Player
        {
            public Connection connection;
            public string name;
            public float x = 1, y = -1;
            public int face, rank;
            public bool god;
        }

        Room()
        {
            for (int x = 0; x < Width; x++)
            {
                cells[x] = 1;
                cells[x + (Height - 1) * Width] = 1;
            }
            for (int y = 0; y < Height; y++)
            {
                cells[y * Width] = 1;
                cells[y * Width + Width - 1] = 1;
            }
        }

        /// <summary>The room of that id, made on first use; rooms are kept, with their edits, for the life of the process.</summary>
        public static Room Get(string roomId)
        {
            Room room;
            if (!rooms.TryGetValue(roomId, out room)) rooms[roomId] = room = new Room();
            return room;
        }

        /// <summary>Sends a message to every connection of the room, as the server's operator does (msg, kick, access).</summary>
        public void Send(string type, params object[] parameters)
        {
            SendOthers(null, type, parameters);
        }

        void SendOthers(Player from, string type, params object[] parameters)
        {
            foreach (Player p in players.ToArray())
            {
                if (p != from) p.connection.Deliver(new Message(type, parameters));
            }
        }

        static Message Join(Player p)
        {
            return new Message("join", p.connection.userId, p.x, p.y, p.name, new byte[1], 0, p.rank, p.face, p.god);
        }

        internal void Handle(Connection from, Message m)
        {
            Player player = players.Find(p => p.connection == from);
            if (m.Type == "init")
            {
                if (player != null) return;
                if (owner == null) owner = from.userId;
                bool first = owner == from.userId;
                player = new Player { connection = from, name = m.GetString(1), rank = first ? 1 : 0 };
                from.Deliver(new Message("initblocks", (byte[])cells.Clone(), Width, Height));
                from.Deliver(new Message("access", true, first));
                foreach (Player p in players.ToArray()) from.Deliver(Join(p));
                players.Add(player);
                foreach (Player p in players.ToArray()) p.connection.Deliver(Join(player));
                return;
            }
            if (player == null) return;
            switch (m.Type)
            {
                case "m":
                    player.x = m.GetFloat(0);
                    player.y = m.GetFloat(1);
                    SendOthers(player, "m", from.userId, player.x, player.y, m.GetByteArray(2));
                    break;
                case "say":
                    Send("say", player.name, m.GetString(0));
                    break;
                case "b":
                    int x = m.GetInt(0), y = m.GetInt(1), block = m.GetInt(2);
                    cells[x + y * Width] = (byte)block;
                    SendOthers(player, "b", from.userId, x, y, block);
                    break;
                case "f":
                    player.face = m.GetInt(0);
                    SendOthers(player, "f", from.userId, player.face);
                    break;
                case "god":
                    player.god = m.GetBoolean(0);
                    SendOthers(player, "god", from.userId, player.god);
                    break;
            }
        }

        internal void Leave(Connection from)
        {
            Player player = players.Find(p => p.connection == from);
            if (player == null) return;
            players.Remove(player);
            SendOthers(player, "part", from.userId, player.x, player.y, player.name);
        }
    }
}
