// The host: plays Unity's part for the game's scripts. It sets PlayerPrefs as the game's menu
// would, builds the scene that the scripts look up by name (blank placeholder art), runs the frame
// loop and takes typed commands. Tests drive the same scene through this class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class Game
{
    /// <summary>Sets the menu's PlayerPrefs (no name: a guest) and builds the scene; no frame has run yet.</summary>
    public static void Build(string worldtype, string name, string room)
    {
        // Engine.Reset comes before anything else is set, so each Build starts from a fresh engine
        // state and the PlayerPrefs and objects below are not cleared after they are made.
        Engine.Reset();
        // Pixel reads these sizes to turn world cells into screen pixels, so they must stay in
        // step with the camera set up below.
        Screen.width = 1280;
        Screen.height = 720;
        PlayerPrefs.SetString("worldtype", worldtype);
        PlayerPrefs.SetString("name", name);
        PlayerPrefs.SetString("pass", "");
        PlayerPrefs.SetString("worldid", room);

        // SamplePlayer is the only child made here under MultiplayerHandler; Show counts every
        // other child of that handler as a remote player.
        Transform handler = Make("MultiplayerHandler", null, typeof(connection)).transform;
        // The SamplePlayer gets the same model children as the local player: a Text child with a
        // TextMesh, an Accessory renderer and an Aura.
        PlayerModel(Make("SamplePlayer", handler, typeof(MultiplayerPPhysics), typeof(MeshRenderer)));

        HandleWorld world = Make("World", null, typeof(HandleWorld)).GetComponent<HandleWorld>();
        // Sixteen block materials, named block0 to block15.
        world.mats = Blanks<Material>("block", 16);
        world.mesh2 = new Mesh();
        GameObject cube = Make("Cube0", world.transform, typeof(MeshRenderer), typeof(MeshFilter), typeof(BoxCollider));
        cube.transform.position = new Vector3(0, 0, -0.45f);
        cube.GetComponent<MeshRenderer>().material = new Material { name = "cube" };
        cube.GetComponent<MeshFilter>().mesh = new Mesh();
        Make("Background", null, typeof(MeshRenderer)).GetComponent<MeshRenderer>().material = new Material { name = "background" };
        Camera camera = Make("Camera", null, typeof(Camera)).GetComponent<Camera>();
        // With orthographicSize 12 on a 720-pixel screen, one cell is 720 / 24 = 30 pixels, and
        // the view is centred at world (9.5, -9.5).
        camera.transform.position = new Vector3(9.5f, -9.5f, -10);
        camera.orthographicSize = 12;
        camera.backgroundColor = new Color(0.2f, 0.3f, 0.5f, 1);

        GameObject player = Make("Player", null, typeof(PlayerBuild), typeof(TouchControls), typeof(PlayerPhysics), typeof(MeshRenderer));
        player.transform.position = new Vector3(1, -1, -0.48f);
        PlayerModel(player);

        BuildCanvas();
    }

    /// <summary>
    /// Show reads the name from the "Text" child made here, for both the local and the remote
    /// players.
    /// </summary>
    static void PlayerModel(GameObject player)
    {
        player.GetComponent<MeshRenderer>().material = new Material { name = "face0" };
        Make("Text", player.transform, typeof(TextMesh));
        Make("Accessory", player.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>().material = new Material { name = "accessory0" };
        Make("Aura", player.transform);
    }

    static void BuildCanvas()
    {
        Transform canvas = Ui("Canvas", null, 120, 260, 1280, 720).transform;
        Transform panel = Ui("Panel", canvas, 520, -226, 0, 0, typeof(guiscript)).transform;
        guiscript gui = panel.GetComponent<guiscript>();
        gui.smileys = Blanks<Sprite>("smiley", 4);
        gui.accessories = Blanks<Sprite>("accessory", 4);
        gui.accmats = Blanks<Material>("accessory", 4);
        gui.materials = Blanks<Material>("face", 17);
        // Face material 16 carries the coin texture, and palette tile 16 shows the same texture
        // object.
        gui.materials[16].mainTexture = new Texture { name = "coin" };

        Ui("Button", panel, 560, 0, 0, 0, typeof(Image));
        Transform smiley = Ui("Smiley", panel, 0, 0, 0, 0, typeof(Image)).transform;
        Ui("Accessory", smiley, 0, 0, 40, 40, typeof(Image));
        // The faces panel starts closed; its four children are named "1" to "4".
        Transform faces = Closed(Ui("Panel2", smiley, 0, 0, 0, 0)).transform;
        for (int i = 1; i <= 4; i++) Ui(i.ToString(), faces, 0, 0, 0, 0, typeof(Image));
        Transform chat = Ui("Chat", panel, 0, 0, 0, 0).transform;
        Ui("Button", chat, 0, 0, 58, 58, typeof(Image));
        Transform chatbar = Closed(Ui("Panel2", chat, 0, 0, 0, 0)).transform;
        Ui("InputField", chatbar, -80, 0, 0, 0, typeof(InputField));
        Ui("Button", chatbar, 240, 0, 0, 0, typeof(Image));
        Ui("Godmode", panel, 0, 0, 0, 0, typeof(Text)).GetComponent<Text>().text = "God";
        Ui("Text", panel, 0, 80, 0, 0, typeof(Text)).GetComponent<Text>().text = "You may not edit this world.";

        Transform palette = Closed(Ui("Panl", panel, 300, 300, 0, 0)).transform;
        // Palette tiles run over ids 0 to 18 and skip 15 and 17, which gives 17 tiles. Each tile's
        // z scale is set to its id, except that tile 18 gets 15.
        for (int id = 0; id <= 18; id++)
        {
            if (id == 15 || id == 17) continue;
            // Tile 16 is a RawImage so that it can show the coin texture; every other tile is an
            // Image.
            GameObject tile = Ui("Image" + id, palette, 0, 0, 0, 0, id == 16 ? typeof(RawImage) : typeof(Image));
            tile.transform.localScale = new Vector3(1, 1, id == 18 ? 15 : id);
            if (id == 16) tile.GetComponent<RawImage>().texture = gui.materials[16].mainTexture;
            Ui("Button", tile.transform, 0, 0, 52, 52, typeof(Image));
        }
        Ui("Text2", palette, 0, 0, 300, 30, typeof(Text)).GetComponent<Text>().text = "Blocks";
        Ui("Text3", palette, 0, 0, 300, 30, typeof(Text)).GetComponent<Text>().text = "Special";
        // Ten hotbar slots, Image0 to Image9, sit directly under Panel. Their paths differ from
        // the palette tiles, which sit under Panel/Panl.
        for (int slot = 0; slot < 10; slot++)
        {
            Transform image = Ui("Image" + slot, panel, 0, 0, 0, 0, typeof(Image)).transform;
            Ui("Button", image, 0, 0, 52, 52, typeof(Image));
            Ui("RawImage", image, 0, 0, 40, 40, typeof(RawImage));
        }

        // Show prints the overlay text only while this object's x scale is not zero.
        Transform overlay = Ui("Overlay", canvas, 520, 100, 1280, 720, typeof(Image)).transform;
        Transform join = Ui("TextJoin", overlay, 0, 0, 1280, 200, typeof(Text)).transform;
        Ui("Button", join, 0, -200, 0, 0, typeof(Image));
        Transform pad = Ui("Mobile1", canvas, 0, 0, 0, 0, typeof(Image)).transform;
        Ui("TouchP3", pad, 0, 0, 0, 0, typeof(Image));
        Transform coins = Ui("CoinDisplay", canvas, -40, 420, 0, 0).transform;
        Ui("Text", coins, 100, 0, 0, 0, typeof(Text));
        // This Panel2 sits under Canvas and holds the chat log. Another Panel2 sits under Chat and
        // holds the chat bar, so the two can only be told apart by their full paths.
        Transform log = Ui("Panel2", canvas, 1000, 134, 0, 0, typeof(ScrollRect)).transform;
        InputField field = Ui("InputField", log, 0, 0, 320, 0, typeof(InputField)).GetComponent<InputField>();
        field.textComponent = Ui("Text", field.transform, 0, 0, 320, 0, typeof(Text)).GetComponent<Text>();
        Transform dragger = Ui("Dragger", canvas, 0, 0, 48, 48, typeof(Dragger), typeof(Image)).transform;
        Ui("RawImage", dragger, 0, 0, 40, 40, typeof(RawImage));
    }

    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        if (parent != null) go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// RectTransform heads the component list because the cast below needs the object's transform
    /// to be a RectTransform. The x and y arguments become anchoredPosition, and width and height
    /// become sizeDelta.
    /// </summary>
    static GameObject Ui(string name, Transform parent, float x, float y, float width, float height, params Type[] components)
    {
        Type[] types = new Type[components.Length + 1];
        types[0] = typeof(RectTransform);
        components.CopyTo(types, 1);
        GameObject go = Make(name, parent, types);
        RectTransform rect = (RectTransform)go.transform;
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(width, height);
        return go;
    }

    /// <summary>A panel that starts closed (scale 0).</summary>
    static GameObject Closed(GameObject go)
    {
        go.transform.localScale = new Vector3(0, 0, 1);
        return go;
    }

    /// <summary>Blank placeholder assets named name0, name1, ...</summary>
    static T[] Blanks<T>(string name, int count) where T : UnityEngine.Object, new()
    {
        T[] list = new T[count];
        for (int i = 0; i < count; i++) list[i] = new T { name = name + i };
        return list;
    }

    /// <summary>The object at a path of names, e.g. Canvas/Panel/Panl/Image5, or null.</summary>
    public static GameObject Find(string path)
    {
        // Only the first name is searched scene-wide with GameObject.Find. Each later name must be
        // a direct child of the one before it. The walk stops at the first missing name and
        // returns null.
        string[] names = path.Split('/');
        GameObject go = GameObject.Find(names[0]);
        for (int i = 1; go != null && i < names.Length; i++)
        {
            Transform child = go.transform.Find(names[i]);
            go = child == null ? null : child.gameObject;
        }
        return go;
    }

    /// <summary>The screen pixel of world cell (x, y).</summary>
    public static Vector3 Pixel(int x, int y)
    {
        // The result depends on the camera's current position and size. Example, with the camera
        // set in Build: unit is 30, and cell (1, 1) gives x = 640 + (1 - 9.5) * 30 = 385 and y =
        // 360 + (-1 + 9.5) * 30 = 615.
        Camera camera = GameObject.Find("Camera").GetComponent<Camera>();
        float unit = Screen.height / (2 * camera.orthographicSize);
        Vector3 at = camera.transform.position;
        // The cell's y is negated because cell (x, y) sits at world (x, -y).
        return new Vector3(Screen.width / 2f + (x - at.x) * unit, Screen.height / 2f + (-y - at.y) * unit, 0);
    }

    public static void Run(int frames)
    {
        // Running stops early once a scene load has been recorded, because LoadScene has then
        // destroyed this scene's objects.
        for (int i = 0; i < frames && SceneManager.loadedScene == null; i++) Engine.RunFrame();
    }

    /// <summary>Carries out one typed command; returns what it prints.</summary>
    public static string Command(string line)
    {
        // The line is split into at most three words, and empty entries are dropped. rest is
        // everything after the first word. Example: "click Canvas/Panel/Button OnClick" gives the
        // path in words[1] and the message name in words[2].
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        string rest = line.Trim().Substring(words[0].Length).Trim();
        GameObject target;
        switch (words[0])
        {
            case "key":
            case "unkey":
                KeyCode key;
                // rest must parse as a KeyCode name, such as LeftArrow, or as a number; "key
                // Mouse0" holds the left mouse button.
                if (!Enum.TryParse(rest, out key)) return "no key " + rest;
                Input.SetKey(key, words[0] == "key");
                return "";
            case "mouse":
                // The mouse and touch commands read words[1] and words[2] as screen pixels, such
                // as Pixel returns.
                Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0);
                return "";
            case "touch":
                Input.touchSupported = true;
                // The single touch given here replaces any earlier touches; untouch clears them
                // all.
                Input.touches = new[] { new Touch { position = new Vector2(Number(words[1]), Number(words[2])) } };
                return "";
            case "untouch":
                Input.touches = new Touch[0];
                return "";
            case "copy":
                GUIUtility.systemCopyBuffer = rest;
                return "";
            case "point":
                target = Find(rest);
                if (target == null) return "no object " + rest;
                Input.mousePosition = target.transform.position;
                return "";
            case "click":
                // Click needs exactly three words, a path and a message name; the message goes to
                // the object found by SendMessage.
                target = words.Length == 3 ? Find(words[1]) : null;
                if (target == null) return "no object " + (words.Length > 1 ? words[1] : "");
                target.SendMessage(words[2]);
                return "";
            case "type":
                // The chat bar's field is checked before the log's field, and the text is appended
                // to the first one that has the focus.
                foreach (string path in new[] { "Canvas/Panel/Chat/Panel2/InputField", "Canvas/Panel2/InputField" })
                {
                    InputField field = Find(path).GetComponent<InputField>();
                    if (field.isFocused)
                    {
                        field.text += rest;
                        return "";
                    }
                }
                return "no input field has the focus";
            case "run":
                Run(int.Parse(rest));
                return "";
            case "show":
                return Show();
            default:
                return "unknown command " + words[0];
        }
    }

    /// <summary>
    /// The invariant culture makes "1.5" parse the same way whatever the machine's locale is.
    /// </summary>
    static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

    /// <summary>The state: cells with the players, positions, coins, the overlay, open panel and face, clipboard, hotbar, chat log and other players.</summary>
    public static string Show()
    {
        StringBuilder s = new StringBuilder();
        HandleWorld world = GameObject.Find("World").GetComponent<HandleWorld>();
        PlayerPhysics player = GameObject.Find("Player").GetComponent<PlayerPhysics>();
        List<MultiplayerPPhysics> others = new List<MultiplayerPPhysics>();
        foreach (Transform t in GameObject.Find("MultiplayerHandler").transform)
        {
            if (t.name != "SamplePlayer") others.Add(t.GetComponent<MultiplayerPPhysics>());
        }
        s.AppendLine("World " + world.worldWidth + " x " + world.worldHeight + (world.physicsrunning ? ", running" : ", not running"));
        // The map is printed only while the world array holds exactly width × height cells;
        // otherwise its rows are skipped.
        for (int y = 0; y < world.worldHeight && world.world.Length == world.worldWidth * world.worldHeight; y++)
        {
            for (int x = 0; x < world.worldWidth; x++)
            {
                char c = Cell(world, x + y * world.worldWidth);
                // Marks cover the cell character, and the local player 'P', set after the others,
                // wins over an 'O' in the same cell.
                foreach (MultiplayerPPhysics other in others) if (At(other, x, y)) c = 'O';
                if (At(player, x, y)) c = 'P';
                s.Append(c);
            }
            s.AppendLine();
        }
        s.AppendLine("Player \"" + player.transform.Find("Text").GetComponent<TextMesh>().text + "\" at " + player.scroll + (player.isgod ? ", god mode" : ""));
        s.AppendLine("Coins " + Find("Canvas/CoinDisplay/Text").GetComponent<Text>().text);
        if (Find("Canvas/Overlay").transform.localScale.x != 0)
        {
            s.AppendLine("Overlay: " + Find("Canvas/Overlay/TextJoin").GetComponent<Text>().text.Trim());
        }
        guiscript gui = GameObject.Find("Panel").GetComponent<guiscript>();
        // Only one panel is named, in the order chat, then faces, then blocks.
        s.AppendLine("Open panel: " + (gui.chatopen ? "chat" : gui.smileyopen ? "faces" : gui.blockopen ? "blocks" : "none") + "; face " + player.GetComponent<MeshRenderer>().material.name);
        if (GUIUtility.systemCopyBuffer.Length > 0) s.AppendLine("Clipboard: " + GUIUtility.systemCopyBuffer);
        PlayerBuild build = player.GetComponent<PlayerBuild>();
        s.AppendLine("Hotbar " + string.Join(" ", build.blockbar) + ", selected slot " + build.selectedblock);
        s.AppendLine("Chat log:");
        // The log is split on CRLF, and blank lines are dropped.
        foreach (string line in Find("Canvas/Panel2/InputField").GetComponent<InputField>().text.Split("\r\n", StringSplitOptions.RemoveEmptyEntries))
        {
            s.AppendLine("  " + line);
        }
        foreach (MultiplayerPPhysics other in others)
        {
            s.AppendLine("Other player " + other.name + " \"" + other.transform.Find("Text").GetComponent<TextMesh>().text + "\" at " + other.scroll);
        }
        return s.ToString();
    }

    /// <summary>'.' empty, 1-9, A-F for 10-15, '$' a coin, 'c' a collected coin.</summary>
    static char Cell(HandleWorld world, int index)
    {
        byte block = world.world[index];
        if (block == 16) return world.collectedcoins[index] ? 'c' : '$';
        // Example: block 11 gives 'B' and block 7 gives '7'.
        return block == 0 ? '.' : block < 10 ? (char)('0' + block) : (char)('A' + block - 10);
    }

    static bool At(MultiplayerPPhysics p, int x, int y)
    {
        // The position is rounded to the nearest cell, with y negated. Example: scroll (2.4, -3.6)
        // gives x = Floor(2.9) = 2 and y = Floor(4.1) = 4, and a value of exactly .5 rounds up.
        return Mathf.Floor(p.scroll.x + 0.5f) == x && Mathf.Floor(-p.scroll.y + 0.5f) == y;
    }
}
