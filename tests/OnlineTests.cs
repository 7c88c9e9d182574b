/*
 * Runs the multiplayer game end to end. Online builds the "online" scene for a player name and
 * room and runs 90 frames before any check. Peer opens a second PlayerIO connection to the same
 * room and records every message it gets, so a test can read what the game sent and send messages
 * back. Room.Get sends messages from the room itself. Each test uses its own room name, and
 * Play.Do steps through key, mouse, click and frame-run commands in order.
 */
using System.Collections.Generic;
using System.Linq;
using PlayerIOClient;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Another player: a connection to the same room through the same client calls, keeping what it receives.</summary>
class Peer
{
    /// <summary>
    /// Set by the CreateJoinRoom success callback; the constructor uses it as soon as Authenticate
    /// returns, so that callback must have run by then.
    /// </summary>
    public Connection con;
    /// <summary>
    /// Keeps every received message of every type, in arrival order.
    /// </summary>
    public readonly List<Message> got = new List<Message>();

    public Peer(string name, string room)
    {
        Dictionary<string, string> auth = new Dictionary<string, string> { { "userId", name } };
        // The name becomes the userId. The error callback does nothing.
        PlayerIO.Authenticate("YOUR_GAME_ID", "public", auth, null,
            client => client.Multiplayer.CreateJoinRoom(room, "online", true, null, null, c => con = c), error => { });
        // The handler is attached before "init" is sent, so replies to it are recorded too.
        con.OnMessage += (sender, m) => got.Add(m);
        con.Send("init", "0.4.1b", name, "");
    }

    /// <summary>
    /// Returns a new list that keeps arrival order, so Of("m")[1] is the second movement message,
    /// and later arrivals don't change a list already taken.
    /// </summary>
    public List<Message> Of(string type) { return got.Where(m => m.Type == type).ToList(); }
}

public class OnlineTests
{
    static void Online(string name, string room)
    {
        Game.Build("online", name, room);
        Game.Run(90);
    }

    /// <summary>
    /// Looked up again on each use, so it reads the connection in the scene that is loaded now.
    /// </summary>
    static connection Con { get { return GameObject.Find("MultiplayerHandler").GetComponent<connection>(); } }
    static string Log { get { return Play.Get<InputField>("Canvas/Panel2/InputField").text; } }

    /// <summary>
    /// Return opens the chat, the text is typed, and Return sends it. A frame runs after each press
    /// and release so the game sees every key change.
    /// </summary>
    static void Say(string text)
    {
        Play.Do("key Return", "run 1", "unkey Return", "run 1", "type " + text, "key Return", "run 1", "unkey Return", "run 1");
    }

    [Fact]
    public void JoiningBuildsTheRoomsWorldAndGivesTheFirstPlayerGod()
    {
        Online("ann", "join");
        // A 30 by 20 world. The other tests index its cells as x + y * 30.
        Assert.Equal((30, 20), (Play.World.worldWidth, Play.World.worldHeight));
        Assert.Equal(1, Play.Cell(29, 5));
        Assert.Equal("Successfully joined room!\r\n", Log);
        TextMesh label = Play.Get<TextMesh>("Player/Text");
        Assert.Equal("ann", label.text);
        Assert.Equal((Color)new Color32(128, 0, 255, 255), label.color);
        Assert.Equal(0, Game.Find("Canvas/Overlay").transform.localScale.x);
        Assert.Equal(1, Game.Find("Canvas/Panel/Godmode").transform.localScale.x);
        Assert.Equal(15, Game.Find("Canvas/Panel/Panl/Image18").transform.localScale.z);

        // Ben joins the same room after ann, so he gets rank 0 and the Godmode button and Image18
        // are hidden (x scale 0).
        Online("ben", "join");
        Assert.Equal(0, Con.rank);
        Assert.Equal(0, Game.Find("Canvas/Panel/Godmode").transform.localScale.x);
        Assert.Equal(0, Game.Find("Canvas/Panel/Panl/Image18").transform.localScale.x);
    }

    [Fact]
    public void AnAlreadyConnectedNameIsRefused()
    {
        // The peer already holds the name "dup", so the game's own join with that name fails and
        // physics never starts.
        new Peer("dup", "refused");
        Online("dup", "refused");
        Assert.Contains("Error when connecting. Perhaps this account is already connected?", Game.Show());
        Assert.False(Play.World.physicsrunning);
    }

    [Fact]
    public void AGuestHasNoChat()
    {
        // An empty name gets a server name starting with "guest". The chat panel has zero size,
        // and Return doesn't open it.
        Online("", "guests");
        Assert.StartsWith("guest", Con.sadname);
        Assert.Equal(new Vector2(0, 0), Play.Rect("Canvas/Panel/Chat").sizeDelta);
        Play.Do("key Return", "run 2");
        Assert.False(Play.Gui.chatopen);
    }

    [Fact]
    public void OtherPlayersAppearMoveChangeAndLeave()
    {
        // Dan joins first, so cat finds him in the room when it joins.
        Peer dan = new Peer("dan", "others");
        Online("cat", "others");
        GameObject other = Game.Find("MultiplayerHandler/dan");
        TextMesh label = other.transform.Find("Text").GetComponent<TextMesh>();
        Assert.Equal(("dan", (Color)new Color32(128, 0, 255, 255)), (label.text, label.color));
        Assert.Equal("face0", other.GetComponent<MeshRenderer>().material.name);
        Assert.False(other.GetComponent<MultiplayerPPhysics>().isgod);
        // The same layout the game sends: two floats, then five input bytes. Byte 1 set means
        // RightArrow held (see the sync test), so after 30 frames dan's x moves from 5 to past
        // 5.5.
        dan.con.Send("m", 5f, -18f, new byte[] { 0, 1, 0, 0, 0 });
        Game.Run(30);
        Assert.True(other.GetComponent<MultiplayerPPhysics>().scroll.x > 5.5f);
        // Face 3 sets both the face material and the accessory material to 3.
        dan.con.Send("f", 3);
        dan.con.Send("god", true);
        Assert.Equal("face3", other.GetComponent<MeshRenderer>().material.name);
        Assert.Equal("accessory3", other.transform.Find("Accessory").GetComponent<MeshRenderer>().material.name);
        Assert.True(other.GetComponent<MultiplayerPPhysics>().isgod);
        dan.con.Disconnect();
        Assert.Null(GameObject.Find("dan"));
    }

    [Fact]
    public void ChatReachesEveryPlayerWithRankColoursAndKeepsTwoHundredLines()
    {
        Online("eve", "chat");
        Peer fay = new Peer("fay", "chat");
        Say("hello there");
        Assert.Equal(new object[] { "eve", "hello there" }, new object[] { fay.Of("say")[0].GetString(0), fay.Of("say")[0].GetString(1) });
        // Eve's name shows in #8000ff, the same colour as her label. Fay's shows in #ffffff.
        Assert.Contains("<b><color=#8000ff>eve</color></b>: hello there\r\n", Log);
        Assert.False(Play.Gui.chatopen);
        fay.con.Send("say", "hi eve");
        Assert.Contains("<b><color=#ffffff>fay</color></b>: hi eve\r\n", Log);
        Room.Get("chat").Send("msg", "Server notice");
        Assert.EndsWith("\r\nServer notice\r\n", Log);

        for (int i = 0; i < 200; i++) Room.Get("chat").Send("msg", "line " + i);
        Game.Run(10);
        string[] lines = Log.Split("\r\n", System.StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(200, lines.Length);
        Assert.Equal("line 199", lines[199]);
        Assert.Equal("line 0", lines[0]);
    }

    [Fact]
    public void BlocksAreSharedWithTheRoomAndLaterPlayers()
    {
        Online("gus", "build");
        Peer hal = new Peer("hal", "build");
        // Alpha2 picks block 2, and a click on cell (5,10) places it. Hal gets one "b" message:
        // name, x, y, block.
        Play.Do("key Alpha2", "mouse " + Play.Pixel(5, 10), "key Mouse0", "run 2", "unkey Mouse0");
        Message b = hal.Of("b").Single();
        Assert.Equal(("gus", 5, 10, 2), (b.GetString(0), b.GetInt(1), b.GetInt(2), b.GetInt(3)));
        hal.con.Send("b", 8, 18, 3);
        Game.Run(1);
        Assert.Equal(3, Play.Cell(8, 18));
        // The cube is named by its cell index: 8 + 18 * 30 = 548.
        Assert.Equal(1, Play.Get<BoxCollider>("World/Cube548").size.z);
        Peer ida = new Peer("ida", "build");
        // A later joiner gets the whole world as bytes. 5 + 10 * 30 = 305 holds 2, and 548 holds
        // 3.
        byte[] cells = ida.Of("initblocks")[0].GetByteArray(0);
        Assert.Equal((2, 3), (cells[5 + 10 * 30], cells[8 + 18 * 30]));
    }

    [Fact]
    public void MovementIsSentWhenInputsChangeAndGodWhenItChanges()
    {
        Online("jo", "sync");
        Peer kim = new Peer("kim", "sync");
        // A message is sent only when the inputs change. Pressing sends one, and releasing sends a
        // second whose first float shows the move past 1.5.
        Play.Do("key RightArrow", "run 20");
        Message m = kim.Of("m").Single();
        Assert.Equal("jo", m.GetString(0));
        Assert.Equal(new byte[] { 0, 1, 0, 0, 0 }, m.GetByteArray(3));
        Play.Do("unkey RightArrow", "run 20");
        Assert.Equal(2, kim.Of("m").Count);
        Assert.True(kim.Of("m")[1].GetFloat(1) > 1.5f);
        Play.Do("click Player Godmode", "run 2");
        Assert.True(kim.Of("god").Single().GetBoolean(1));
    }

    [Fact]
    public void AChosenFaceIsSentToTheOthers()
    {
        Online("lea", "faces");
        Peer max = new Peer("max", "faces");
        // The SetSmiley2 button sends face number 1.
        Play.Do("click Canvas/Panel SetSmiley2");
        Message f = max.Of("f").Single();
        Assert.Equal(("lea", 1), (f.GetString(0), f.GetInt(1)));
    }

    [Fact]
    public void AccessCanTakeEditAwayAndAKickStopsTheWorld()
    {
        Online("ned", "access");
        // With both flags false, Alpha1 and a click leave cell (5,10) at 0. Image1 and Godmode are
        // hidden, and Text is shown.
        Room.Get("access").Send("access", false, false);
        Play.Do("run 1", "key Alpha1", "mouse " + Play.Pixel(5, 10), "key Mouse0", "run 2");
        Assert.Equal(0, Play.Cell(5, 10));
        Assert.Equal(0, Game.Find("Canvas/Panel/Image1").transform.localScale.x);
        Assert.Equal(1, Game.Find("Canvas/Panel/Text").transform.localScale.x);
        Assert.Equal(0, Game.Find("Canvas/Panel/Godmode").transform.localScale.x);
        Room.Get("access").Send("kick", "Kicked by the owner");
        Game.Run(1);
        Assert.False(Play.World.physicsrunning);
        Assert.Contains("Overlay: Kicked by the owner", Game.Show());
    }

    [Fact]
    public void GodModeFliesThroughBlocksAndIsRefusedWhileChatting()
    {
        Online("oda", "god");
        Play.Do("click Player Godmode", "run 1");
        Assert.True(Play.Player.isgod);
        Assert.Equal(-1.48f, Play.Player.transform.position.z, 3);
        // Cell (3,18) lies in the player's path at y -18. In god mode the player passes it, and y
        // stays at -18 until UpArrow lifts it above -16.
        Play.World.world[3 + 18 * 30] = 1;
        Play.Do("run 1", "key RightArrow", "run 60", "unkey RightArrow", "run 30");
        Assert.True(Play.Player.scroll.x > 4);
        Assert.Equal(-18f, Play.Player.scroll.y);
        Play.Do("key UpArrow", "run 30", "unkey UpArrow");
        Assert.True(Play.Player.scroll.y > -16);
        Play.Do("click Player Godmode", "run 1");
        Assert.False(Play.Player.isgod);
        // Once Return has opened the chat, the Godmode click doesn't toggle god mode.
        Play.Do("key Return", "run 1", "click Player Godmode");
        Assert.False(Play.Player.isgod);
    }

    [Fact]
    public void GotoMenuLeavesTheRoom()
    {
        Online("pam", "leave");
        Peer quin = new Peer("quin", "leave");
        // Leaving sends "part" with pam's name to the room and loads the "menu" scene.
        Play.Do("click Canvas/Panel gotoMenu");
        Assert.Equal("pam", quin.Of("part").Single().GetString(0));
        Assert.Equal("menu", SceneManager.loadedScene);
    }
}
