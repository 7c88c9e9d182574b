/*
 * Drives the game's local mode through the host's Game helpers and checks the scene and the
 * scripts' state after a set number of frames. The Play helpers find scripts by object name
 * (World, Player, Panel) or by slash path through Game.Find, and they read the world grid as one
 * byte per cell at index x + y * worldWidth. Each test builds a local world, usually through
 * Play.Local, then sends command strings such as key, unkey, run, mouse, click and point through
 * Play.Do and asserts on positions, cells and UI. Parallel test runs are turned off because the
 * engine keeps the scene in static lists that every test shares.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Helpers over the host's scene: commands as typed at the host, and the scripts' state.</summary>
static class Play
{
    public static void Do(params string[] commands)
    {
        foreach (string command in commands) Game.Command(command);
    }

    /// <summary>
    /// Each read searches the scene by name again, so after a rebuild it returns the new object. In
    /// the stub, GameObject.Find returns the first exact name match in depth-first order.
    /// </summary>
    public static HandleWorld World { get { return GameObject.Find("World").GetComponent<HandleWorld>(); } }
    public static PlayerPhysics Player { get { return GameObject.Find("Player").GetComponent<PlayerPhysics>(); } }
    public static guiscript Gui { get { return GameObject.Find("Panel").GetComponent<guiscript>(); } }
    public static T Get<T>(string path) { return Game.Find(path).GetComponent<T>(); }
    public static RectTransform Rect(string path) { return (RectTransform)Game.Find(path).transform; }
    /// <summary>
    /// Row-major lookup. In the 20-wide room1 world, cell (19, 19) is index 19 + 19 * 20 = 399,
    /// which is why the first test reads Cube399 as the last cube.
    /// </summary>
    public static byte Cell(int x, int y) { return World.world[x + y * World.worldWidth]; }
    /// <summary>
    /// Puts a space between the screen x and y of a cell so the result can follow a command word
    /// such as mouse.
    /// </summary>
    public static string Pixel(int x, int y) { Vector3 p = Game.Pixel(x, y); return p.x + " " + p.y; }

    /// <summary>A local world, run until the player rests on the floor.</summary>
    public static void Local()
    {
        Game.Build("local", "", "room1");
        Game.Run(90);
    }
}

public class LocalTests
{
    [Fact]
    public void LocalWorldStartsWithBorderCubesAndLayout()
    {
        Game.Build("local", "", "room1");
        Game.Run(2);
        HandleWorld world = Play.World;
        Assert.True(world.physicsrunning);
        // Only the outer ring of the 20 by 20 grid holds block 1, and every inner cell is empty.
        for (int y = 0; y < 20; y++)
            for (int x = 0; x < 20; x++)
                Assert.Equal(x == 0 || y == 0 || x == 19 || y == 19 ? 1 : 0, Play.Cell(x, y));
        // Cell (19, 19) sits at scene (19, -19): scene y is the negated row number.
        Vector3 last = Game.Find("World/Cube399").transform.position;
        Assert.Equal((19f, -19f), (last.x, last.y));
        Assert.Equal(0, Game.Find("Canvas/Overlay").transform.localScale.x);
        Assert.Equal("0/0", Play.Get<Text>("Canvas/CoinDisplay/Text").text);
        Assert.Equal(-530, Play.Rect("Canvas/Panel/Image0").anchoredPosition.x);
        Assert.Equal(new Vector2(0, 0), Play.Rect("Canvas/Panel/Chat").sizeDelta);
    }

    [Fact]
    public void KeyboardWalksJumpsAndLands()
    {
        Play.Local();
        // The player rests at column 1, just right of the wall, and row 18, just above the floor
        // row 19. Scroll uses the same negated row as the cubes.
        Assert.Equal((1f, -18f), (Play.Player.scroll.x, Play.Player.scroll.y));
        Play.Do("key RightArrow", "run 300", "unkey RightArrow", "run 30");
        // After walking right, the player stops at x 18, the last free column before the wall at
        // 19.
        Assert.Equal((18f, -18f), (Play.Player.scroll.x, Play.Player.scroll.y));
        Play.Do("key Space", "run 10", "unkey Space");
        Assert.True(Play.Player.scroll.y > -16);
        Play.Do("run 120");
        Assert.Equal(-18f, Play.Player.scroll.y);
        Play.Do("key LeftArrow", "run 300");
        Assert.Equal(1f, Play.Player.scroll.x);
    }

    [Theory]
    [InlineData(12, 10, -1)]
    [InlineData(11, 1, -10)]
    [InlineData(13, 18, -10)]
    [InlineData(14, 10, -18)]
    [InlineData(10, 10, -10)]
    public void SpecialBlocksPullTheirWay(byte block, float x, float y)
    {
        Play.Local();
        HandleWorld world = Play.World;
        // Every empty cell becomes the block under test, so the player at (10, -10) is surrounded
        // by it. Each row of data gives where that block carries the player: 12 goes up to row 1,
        // 11 goes left to column 1, 13 goes right to 18, 14 goes down to row 18, and 10 keeps the
        // player in place.
        for (int i = 0; i < world.world.Length; i++) if (world.world[i] == 0) world.world[i] = block;
        Play.Player.scroll = new Vector2(10, -10);
        Play.Do("run 300");
        Assert.Equal(x, Play.Player.scroll.x, 2);
        Assert.Equal(y, Play.Player.scroll.y, 2);
        // Only block 10 goes on to check that the arrow keys move the player on both axes inside
        // it.
        if (block != 10) return;
        Play.Do("key RightArrow", "key UpArrow", "run 20", "unkey RightArrow", "unkey UpArrow", "run 60");
        Assert.True(Play.Player.scroll.x > 11 && Play.Player.scroll.y > -9);
        Play.Do("key LeftArrow", "key DownArrow", "run 40", "unkey LeftArrow", "unkey DownArrow", "run 60");
        Assert.True(Play.Player.scroll.x < 10 && Play.Player.scroll.y < -10);
    }

    [Fact]
    public void BuildingPlacesTheSelectedSlotsBlockOutsideUiWhileEditing()
    {
        Play.Local();
        Play.Do("key Alpha3", "run 1", "unkey Alpha3");
        Assert.Equal(3, Play.Get<PlayerBuild>("Player").selectedblock);
        Assert.Equal(255, Play.Get<Image>("Canvas/Panel/Image3/Button").color.a);
        Assert.Equal(0, Play.Get<Image>("Canvas/Panel/Image0/Button").color.a);

        // Clicks the screen point of cell (5, 18), which is index 5 + 18 * 20 = 365, so the cube
        // that changes is Cube365.
        Play.Do("mouse " + Play.Pixel(5, 18), "key Mouse0", "run 2", "unkey Mouse0");
        Assert.Equal(3, Play.Cell(5, 18));
        Assert.NotNull(Play.Get<MeshFilter>("World/Cube365").mesh);
        Assert.Equal(1, Play.Get<BoxCollider>("World/Cube365").size.z);
        Play.Do("key RightArrow", "run 200", "unkey RightArrow");
        // The new block at column 5 stops the walk one cell short, at x 4.
        Assert.Equal(4f, Play.Player.scroll.x);

        // Slot 0 holds block 0, so this click clears the cell, and the cube's mesh becomes null.
        Play.Do("key Alpha0", "key Mouse0", "run 2", "unkey Mouse0", "unkey Alpha0");
        Assert.Equal(0, Play.Cell(5, 18));
        Assert.Null(Play.Get<MeshFilter>("World/Cube365").mesh);

        // The face panel's first button lies over cell (16, 18).
        Play.Do("key Alpha1", "run 1", "click Canvas/Panel Smileybutton", "run 12", "point Canvas/Panel/Smiley/Panel2/1", "key Mouse0", "run 2", "unkey Mouse0");
        // The click lands on the face button, so the cell under it stays empty.
        Assert.Equal(0, Play.Cell(16, 18));
        // With edit off, a click over open world cells places nothing.
        GameObject.Find("MultiplayerHandler").GetComponent<connection>().edit = false;
        Play.Do("mouse " + Play.Pixel(8, 10), "key Mouse0", "run 2");
        Assert.Equal(0, Play.Cell(8, 10));
    }

    [Fact]
    public void CubesBlockThePlayerAndFlatBlocksLetItThrough()
    {
        Play.Local();
        // Cell (3, 18), which is Cube363, gets block 15. Cell (1, 16), two rows above the player,
        // gets block 2, and that block caps the jump.
        Play.World.world[3 + 18 * 20] = 15;
        Play.World.world[1 + 16 * 20] = 2;
        Play.Do("key Space", "run 20", "unkey Space");
        Assert.True(Play.Player.scroll.y <= -17);
        Assert.Equal(GameObject.Find("Camera").GetComponent<Camera>().backgroundColor, Play.Get<MeshRenderer>("World/Cube363").material.color);
        Play.Do("run 60", "key RightArrow", "run 100");
        // Block 15 stops the walk at x 2, even though its cube takes the camera's background
        // colour.
        Assert.Equal(2f, Play.Player.scroll.x);
        // Once the cell holds block 14, the player can walk on to the far wall.
        Play.World.world[3 + 18 * 20] = 14;
        Play.Do("run 200");
        Assert.Equal((18f, -18f), (Play.Player.scroll.x, Play.Player.scroll.y));
    }

    [Theory]
    [InlineData("<b>hi</b> there", true, "hi there")]
    [InlineData("x < y", true, "x < y")]
    [InlineData("<b>hi</b>", false, "<b>hi</b>")]
    public void PastingIntoTheFocusedChatLogStripsWholeTags(string copied, bool focused, string pasted)
    {
        Play.Local();
        if (focused) Play.Get<InputField>("Canvas/Panel2/InputField").ActivateInputField();
        Play.Do("copy " + copied, "run 1");
        // When the chat field is focused, every complete tag is dropped from the buffer. A lone
        // '<' with no closing '>' stays. When the field is not focused, the text stays as copied.
        Assert.Equal(pasted, GUIUtility.systemCopyBuffer);
    }

    [Fact]
    public void DraggingAPaletteTileFillsTheHotbarSlotItIsDroppedOn()
    {
        Play.Local();
        Play.Do("click Canvas/Panel Blockbutton", "run 12");
        Play.Do("point Canvas/Panel/Panl/Image12", "key Mouse0", "run 1", "point Canvas/Panel/Image2", "unkey Mouse0", "run 1");
        Play.Do("point Canvas/Panel/Panl/Image16", "key Mouse0", "run 1", "point Canvas/Panel/Image4", "unkey Mouse0", "run 1");
        Play.Do("point Canvas/Panel/Panl/Image7", "key Mouse0", "run 1", "mouse 5 700", "unkey Mouse0", "run 1");
        // Slots 2 and 4 take the dragged tiles 12 and 16. Tile 7 is dropped at (5, 700), which
        // lies over no slot, so nothing else changes, and every other slot i still holds block i.
        Assert.Equal(new byte[] { 0, 1, 12, 3, 16, 5, 6, 7, 8, 9 }, Play.Get<PlayerBuild>("Player").blockbar);
    }

    [Fact]
    public void CoinsInThePathAreCollectedAndCounted()
    {
        Play.Local();
        Play.World.world[3 + 18 * 20] = 16;
        Play.World.world[7 + 18 * 20] = 16;
        Play.Do("run 1");
        Assert.Equal("0/2", Play.Get<Text>("Canvas/CoinDisplay/Text").text);
        Play.Do("key RightArrow");
        while (Play.Player.scroll.x < 4) Game.Run(1);
        Game.Run(1);
        Assert.Equal("1/2", Play.Get<Text>("Canvas/CoinDisplay/Text").text);
        Play.Do("run 200");
        Assert.Equal("2/2", Play.Get<Text>("Canvas/CoinDisplay/Text").text);
    }

    [Fact]
    public void PanelsOpenOneAtATimeAndLocalChatStaysClosed()
    {
        Play.Local();
        guiscript gui = Play.Gui;
        Play.Do("click Canvas/Panel Blockbutton", "run 12");
        // The panel scale animates over the 12 frames, so it is checked to three decimals.
        Assert.Equal(1, Game.Find("Canvas/Panel/Panl").transform.localScale.x, 3);
        Play.Do("click Canvas/Panel Smileybutton", "run 12");
        Assert.True(gui.smileyopen && !gui.blockopen);
        // Opening the face panel shrinks the block panel back to nearly zero.
        Assert.True(Game.Find("Canvas/Panel/Panl").transform.localScale.x <= 0.05f);
        Play.Do("click Canvas/Panel Chatbutton", "key Return", "run 2");
        // In a local world, chat stays closed even after Return is pressed.
        Assert.False(gui.chatopen);
        Play.Do("click Canvas/Panel Blockbutton");
        // No frame runs between the click and this check, so the click alone switches the open
        // flags.
        Assert.True(gui.blockopen && !gui.smileyopen);
    }

    [Fact]
    public void ChoosingAFaceChangesImageMaterialAndAccessory()
    {
        Play.Local();
        // The face button numbered 3 selects the assets numbered 2.
        Play.Do("click Canvas/Panel SetSmiley3");
        Assert.Equal("smiley2", Play.Get<Image>("Canvas/Panel/Smiley").sprite.name);
        Assert.Equal("accessory2", Play.Get<Image>("Canvas/Panel/Smiley/Accessory").sprite.name);
        Assert.Equal("face2", Play.Get<MeshRenderer>("Player").material.name);
        Assert.Equal("accessory2", Play.Get<MeshRenderer>("Player/Accessory").material.name);
    }

    [Fact]
    public void GodModeIsRefusedInALocalWorld()
    {
        Play.Local();
        Play.Do("click Player Godmode", "run 1");
        Assert.False(Play.Player.isgod);
        Assert.Equal(0, Game.Find("Canvas/Panel/Godmode").transform.localScale.x);
    }

    [Fact]
    public void TouchPadIsLaidOutAndSteersOnlyWithTouchSupport()
    {
        Play.Local();
        Assert.Equal(new Vector2(0, 0), Play.Rect("Canvas/Mobile1").sizeDelta);

        // A second build with touch support turned on before any frame runs. The first build,
        // without touch, left the pad's size at zero.
        Game.Build("local", "", "room1");
        Input.touchSupported = true;
        Game.Run(90);
        Assert.Equal(new Vector2(240, 240), Play.Rect("Canvas/Mobile1").sizeDelta);
        Vector3 pad = Game.Find("Canvas/Mobile1").transform.position;
        // A touch 50 pixels right of the pad's centre steers the player right.
        Play.Do("touch " + (pad.x + 50) + " " + pad.y, "run 60");
        Assert.True(Play.Player.scroll.x > 3);
        Vector3 jump = Game.Find("Canvas/Mobile1/TouchP3").transform.position;
        // A touch on TouchP3 makes the player jump.
        Play.Do("touch " + jump.x + " " + jump.y, "run 10");
        Assert.True(Play.Player.scroll.y > -17);
    }

    [Fact]
    public void GotoMenuLoadsTheMenuScene()
    {
        Play.Local();
        Play.Do("click Canvas/Panel gotoMenu");
        Assert.Equal("menu", SceneManager.loadedScene);
        Assert.Null(GameObject.Find("World"));
    }
}
