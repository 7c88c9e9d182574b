/*
 * Connects to a Player.IO multiplayer room unless the saved world type is "local", then keeps the
 * shared world and the other players in step with server messages. Start authenticates and joins
 * the room, onJoin attaches onMessage and sends "init", and the "initblocks" reply loads the world
 * and sets physicsrunning. Until that flag is set, Update sends nothing. onMessage fills the
 * HandleWorld blocks, the remote player objects (children of this object, named by connect id) and
 * playerranks, which "say" reads for name colours. Update sends the local player's input changes
 * and god toggles back to the server.
 */
using UnityEngine;
using PlayerIOClient;
using UnityEngine.UI;
using System.Collections.Generic;
public class connection : MonoBehaviour
{
    /// <summary>
    /// Stays null in local mode and until onJoin runs; OnApplicationQuit checks for null before
    /// disconnecting.
    /// </summary>
    public Connection con;
    private HandleWorld world;
    private PlayerPhysics physics;
    public string sadname;
    public string sadpass;
    public bool LocalWorld;
    public bool god;
    private bool lastgod;
    public byte rank;
    /// <summary>
    /// The local connect user id; handlers compare a message's first string to it to skip echoes of
    /// this client's own actions.
    /// </summary>
    private string thisid = string.Empty;
    public string ver = "0.4.1b";
    /// <summary>
    /// The previous frame's five input states, which Update compares against to send "m" only on a
    /// change.
    /// </summary>
    private bool[] oldinputs = new bool[5];
    public byte[] items = new byte[1];
    public bool edit = true;
    /// <summary>
    /// Keyed by display name (join index 3) and read by "say" with the sender name at index 0, so
    /// both must use the same name.
    /// </summary>
    private Dictionary<string, sbyte> playerranks = new Dictionary<string, sbyte>();
    void Start()
    {
        world = GameObject.Find("World").GetComponent<HandleWorld>();
        if (PlayerPrefs.GetString("worldtype") != "local")
        {
            physics = GameObject.Find("Player").GetComponent<PlayerPhysics>();
            // An empty saved name becomes "guest" plus an integer from 0 to 9998, for example
            // "guest4217".
            sadname = PlayerPrefs.GetString("name") == string.Empty ? ("guest" + Random.Range(0, 9999)) : PlayerPrefs.GetString("name");
            sadpass = PlayerPrefs.GetString("pass");
            Dictionary<string, string> authArgs = new Dictionary<string, string>();
            authArgs.Add("userId", sadname);
            PlayerIO.Authenticate("YOUR_GAME_ID",
                    "public", authArgs, null, delegate (Client client)
            {
                thisid = client.ConnectUserId;
                Debug.Log("Successfully connected to Player.IO");
                // Joins or creates the room whose id and type come from PlayerPrefs, and calls
                // onJoin on success.
                client.Multiplayer.CreateJoinRoom(PlayerPrefs.GetString("worldid"), PlayerPrefs.GetString("worldtype"), true, null, null, new Callback<Connection>(onJoin));
            }, delegate (PlayerIOError error)
            {
                // On failure, the error text is shown through the panel's guiscript.displayscript.
                guiscript gui = GameObject.Find("Panel").GetComponent<guiscript>();
                gui.displayscript = "Error when connecting. Perhaps this account is already connected?";
            });
        }
        else
        {
            // No connection exists in local mode, so physics starts at once and Update skips all
            // networking.
            LocalWorld = true;
            world.physicsrunning = true;
        }
    }
    private void onJoin(Connection con)
    {
        // The handler is attached before "init" is sent so that replies to it reach onMessage.
        con.OnMessage += new MessageReceivedEventHandler(onMessage);
        this.con = con;
        con.Send("init", ver, sadname, sadpass);
        Debug.Log("Ready");
    }
    private void onMessage(object sender, Message m)
    {
        switch (m.Type)
        {
            case "initblocks":
                // Layout of initblocks: index 0 holds the block bytes, 1 the width and 2 the
                // height; the casts keep only the low 16 bits.
                world.worldWidth = (ushort)m.GetInt(1);
                world.worldHeight = (ushort)m.GetInt(2);
                world.mpworld = m.GetByteArray(0);
                world.physicsrunning = true;
                TextMesh playerText = GameObject.Find("Player").transform.FindChild("Text").GetComponent<TextMesh>();
                playerText.text = sadname;
                InputField chatField = GameObject.Find("Canvas").transform.FindChild("Panel2").FindChild("InputField").GetComponent<InputField>();
                chatField.text += "Successfully joined room!\r\n";
                break;
            // Layout of "m": 0 sender id, 1 and 2 scroll, 3 one byte per input where nonzero means
            // pressed; for example {0,1,0,0,1} sets inputs[1] and inputs[4].
            case "m":
                if (m.GetString(0) != thisid)
                {
                    try
                    {
                        // A sender with no child of that name makes this line throw, and the catch
                        // only logs a warning.
                        MultiplayerPPhysics remotePhysics = transform.FindChild(m.GetString(0)).GetComponent<MultiplayerPPhysics>();
                        remotePhysics.scroll = new Vector2(m.GetFloat(1), m.GetFloat(2));
                        bool[] inputs = new bool[5];
                        byte index = 0;
                        foreach (byte value in m.GetByteArray(3))
                        {
                            if (value != 0)
                            {
                                inputs[index] = true;
                            }
                            index += 1;
                        }
                        remotePhysics.inputs = inputs;
                    }
                    catch
                    {
                        Debug.Log("Warning: Player " + m.GetString(0) + " doesn't exist!");
                    }
                }
                break;
            // Layout of "join": 0 id, 1 and 2 scroll, 3 display name, 4 item bytes, 6 rank, 7 face
            // index, 8 god flag.
            case "join":
                if (m.GetString(0) != thisid)
                {
                    Debug.Log("Player joined: " + m.GetString(0));
                    Object samplePlayer = transform.FindChild("SamplePlayer");
                    Object clone = Instantiate(samplePlayer);
                    clone.name = m.GetString(0);
                    GameObject newPlayer = GameObject.Find(m.GetString(0));
                    Destroy(clone);
                    newPlayer.transform.SetParent(transform);
                    TextMesh nameText = newPlayer.transform.FindChild("Text").GetComponent<TextMesh>();
                    nameText.text = m.GetString(3);
                    // Ranks 1 to 4 give purple, blue, yellow and red; any other rank keeps the
                    // text's existing colour. "say" uses the same colours as hex codes.
                    switch (m.GetInt(6))
                    {
                        case 1: nameText.color = new Color32(128, 0, 255, 255); break;
                        case 2: nameText.color = new Color32(0, 0, 255, 255); break;
                        case 3: nameText.color = new Color32(255, 255, 0, 255); break;
                        case 4: nameText.color = new Color32(255, 0, 0, 255); break;
                        default: break;
                    }
                    MultiplayerPPhysics playerPhysics = transform.FindChild(m.GetString(0)).GetComponent<MultiplayerPPhysics>();
                    playerPhysics.scroll = new Vector2(m.GetFloat(1), m.GetFloat(2));
                    MeshRenderer playerRenderer = GameObject.Find(m.GetString(0)).GetComponent<MeshRenderer>();
                    guiscript gui = GameObject.Find("Panel").GetComponent<guiscript>();
                    // One index, 7, selects from both materials and accmats, so both arrays must
                    // cover every face index.
                    playerRenderer.material = gui.materials[m.GetInt(7)];
                    playerRenderer = GameObject.Find(m.GetString(0)).transform.Find("Accessory").GetComponent<MeshRenderer>();
                    playerRenderer.material = gui.accmats[m.GetInt(7)];
                    playerPhysics.isgod = m.GetBoolean(8);
                }
                else
                {
                    // For this client's own join, only the name colour, items and rank are taken.
                    TextMesh ownText = GameObject.Find("Player").transform.FindChild("Text").GetComponent<TextMesh>();
                    switch (m.GetInt(6))
                    {
                        case 1: ownText.color = new Color32(128, 0, 255, 255); break;
                        case 2: ownText.color = new Color32(0, 0, 255, 255); break;
                        case 3: ownText.color = new Color32(255, 255, 0, 255); break;
                        case 4: ownText.color = new Color32(255, 0, 0, 255); break;
                        default: break;
                    }
                    items = m.GetByteArray(4);
                    rank = (byte)m.GetInt(6);
                }
                // Dictionary.Add throws on a duplicate name, and the empty catch keeps the rank
                // stored first.
                try
                {
                    playerranks.Add(m.GetString(3), (sbyte)m.GetInt(6));
                }
                catch
                {
                }
                break;
            case "part":
                if (m.GetString(0) != thisid)
                {
                    try
                    {
                        Debug.Log("Player left: " + m.GetString(0));
                        GameObject leftPlayer = GameObject.Find(m.GetString(0));
                        Destroy(leftPlayer);
                        // Removes the entry by display name (index 3), the same key that join
                        // used.
                        playerranks.Remove(m.GetString(3));
                    }
                    catch
                    {
                    }
                }
                break;
            case "b":
                if (m.GetString(0) != thisid)
                {
                    // Cells are stored row-major at x + y * width; with width 100, cell (3,2) is
                    // index 203, and the coin flag and oldworld change at that same index.
                    world.world[m.GetInt(1) + m.GetInt(2) * world.worldWidth] = (byte)m.GetInt(3);
                    world.collectedcoins[m.GetInt(1) + m.GetInt(2) * world.worldWidth] = false;
                    world.oldworld[m.GetInt(1) + m.GetInt(2) * world.worldWidth] = 255;
                }
                break;
            case "f":
                if (m.GetString(0) != thisid)
                {
                    // Face change: index 1 selects the body material and the accessory material,
                    // as join's index 7 does.
                    MeshRenderer faceRenderer = GameObject.Find(m.GetString(0)).GetComponent<MeshRenderer>();
                    guiscript faceGui = GameObject.Find("Panel").GetComponent<guiscript>();
                    faceRenderer.material = faceGui.materials[m.GetInt(1)];
                    faceRenderer = GameObject.Find(m.GetString(0)).transform.Find("Accessory").GetComponent<MeshRenderer>();
                    faceRenderer.material = faceGui.accmats[m.GetInt(1)];
                }
                break;
            case "kick":
                string reason = m.GetString(0);
                // Clearing physicsrunning also stops Update from sending anything more.
                world.physicsrunning = false;
                guiscript kickGui = GameObject.Find("Panel").GetComponent<guiscript>();
                kickGui.displayscript = reason;
                break;
            case "say":
                InputField chatLog = GameObject.Find("Canvas").transform.FindChild("Panel2").FindChild("InputField").GetComponent<InputField>();
                string colour = "#ffffff";
                // The sender name must already be in playerranks from a join; the indexer throws
                // KeyNotFoundException otherwise, and nothing here catches it.
                switch (playerranks[m.GetString(0)])
                {
                    case 1: colour = "#8000ff"; break;
                    case 2: colour = "#0000ff"; break;
                    case 3: colour = "#ffff00"; break;
                    case 4: colour = "#ff0000"; break;
                    default: break;
                }
                // Adds a rich-text line with the sender's name in bold and in their rank colour,
                // then the message text.
                chatLog.text += "<b><color=" + colour + ">" + m.GetString(0) + "</color></b>: " + m.GetString(1) + "\r\n";
                break;
            case "msg":
                InputField messageLog = GameObject.Find("Canvas").transform.FindChild("Panel2").FindChild("InputField").GetComponent<InputField>();
                messageLog.text += m.GetString(0) + "\r\n";
                break;
            case "access":
                // A god value of false stops Update from sending "god" messages.
                edit = m.GetBoolean(0);
                god = m.GetBoolean(1);
                break;
            case "god":
                try
                {
                    // Sets a remote player's god flag; an unknown id throws, and the empty catch
                    // ignores it.
                    MultiplayerPPhysics godPhysics = transform.FindChild(m.GetString(0)).GetComponent<MultiplayerPPhysics>();
                    godPhysics.isgod = m.GetBoolean(1);
                }
                catch { }
                break;
            default:
                Debug.Log("Received unknown message " + m.Type);
                break;
        }
    }
    void Update()
    {
        // Any exception, such as a missing component, is swallowed and skips the rest of this
        // frame's sends.
        try
        {
            if (!LocalWorld && world.physicsrunning)
            {
                // At the first input that differs from last frame, every input is packed and one
                // "m" is sent, then the loop stops; unchanged frames send nothing.
                byte index = 0;
                foreach (bool input in physics.inputs)
                {
                    if (input != oldinputs[index])
                    {
                        byte[] packed = new byte[5];
                        byte slot = 0;
                        foreach (bool pressed in physics.inputs)
                        {
                            if (pressed)
                            {
                                packed[slot] = 1;
                            }
                            slot += 1;
                        }
                        // For example, inputs {true,false,false,true,false} send packed
                        // {1,0,0,1,0} with the current scroll, in the layout the "m" handler
                        // decodes.
                        con.Send("m", physics.scroll.x, physics.scroll.y, packed);
                        break;
                    }
                    index += 1;
                }
                // The snapshot is copied after the comparison so that the next frame compares
                // against this frame's inputs.
                byte copyIndex = 0;
                foreach (bool current in physics.inputs)
                {
                    oldinputs[copyIndex] = current;
                    copyIndex += 1;
                }
                // The god state is sent only when it has changed since the last send and the
                // server's "access" message allowed god mode.
                if (physics.isgod != lastgod && god)
                {
                    con.Send("god", physics.isgod);
                    lastgod = physics.isgod;
                }
            }
        }
        catch
        {
        }
    }
    void OnApplicationQuit()
    {
        // con is null in local mode or when no room was joined.
        if (con != null)
        {
            con.Disconnect();
        }
    }
}
