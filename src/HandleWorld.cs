/*
 * Keeps a grid of byte cell values and mirrors it onto one cube GameObject per cell, and counts
 * collectible coins for an on-screen display. DoBlocks sizes the arrays, fills in a bordered
 * default level or adopts mpworld, and clones a reference cube for every cell. It runs in Start
 * for a local world; otherwise it runs on the first Update where physicsrunning is true. Each
 * Update compares world against oldworld, restyles only the cells that changed, and then recounts
 * coins.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class HandleWorld : MonoBehaviour {

    public ushort worldWidth = 20, worldHeight = 20;
    public byte[] mpworld = new byte[0];
    /// <summary>
    /// Both arrays are row-major, so index = row * worldWidth + column; oldworld holds the value
    /// last rendered for each cell.
    /// </summary>
    public byte[] world = new byte[20 * 20], oldworld = new byte[20 * 20];
    /// <summary>
    /// Per-cell collected flags, consulted only for cells whose value is 16.
    /// </summary>
    public bool[] collectedcoins = new bool[20*20];
    public Material[] mats = new Material[13];
    private List<GameObject> blocks = new List<GameObject>();
    public uint gotcoins = 0;
    public uint maxcoins = 0;
    /// <summary>
    /// Ensures the non-local build in Update runs only once.
    /// </summary>
    private bool physicswasrunning = false;

    private Material defaultmat; 
    private Mesh mesh;
    public Mesh mesh2;
    public bool physicsrunning = false;
    bool flicker = false;

    // Use this for initialization
    void Start () {
        connection conn = GameObject.Find("MultiplayerHandler").GetComponent<connection>();

        if (conn.LocalWorld == true)
        {
            DoBlocks();
        }

    }

    void DoBlocks()
    {
        world = new byte[worldWidth * worldHeight];
        oldworld = new byte[worldWidth * worldHeight];
        collectedcoins = new bool[worldWidth * worldHeight];
        // An empty mpworld means a default level is built: a border of value 1 around empty cells.
        if (mpworld.Length == 0)
        {
            for (ulong x = 0; x < worldWidth; x++) 
            {
                world[x] = 1;
            }
            // Bottom row; for a 20x20 grid this covers indices 380 to 399.
            for (ulong x = (ulong)(worldWidth * (worldHeight - 1)); x < (ulong)(worldWidth * worldHeight); x++)
            {
                world[x] = 1;
            }
            // Left column for rows 0 to height-2; the bottom-left cell was already set by the
            // bottom-row loop.
            for (ulong x = 0; x < (ulong)(worldHeight - 1); x++)
            {
                world[x * worldWidth] = 1;
            }
            for (ulong x = 0; x < (ulong)(worldHeight - 1); x++)
            {
                world[x * worldWidth + worldWidth - 1] = 1;
            }
        }
        else
        {
            // Array assignment shares the reference, so later writes to world also change mpworld.
            world = mpworld;
        }
        // 0xFF marks each cell as not yet rendered, so the first Update styles every cell whose
        // value differs from 0xFF.
        for (ulong x = 0; x < (ulong)oldworld.Length; x++)
        {
            oldworld[x] = 0xFF;
        }
        ulong i;
        i = 1;
        // Cube0 serves both as cell 0 and as the template that cells 1 onward are cloned from.
        GameObject referencecube = this.transform.FindChild("Cube0").gameObject;
        blocks.Add(referencecube);
        MeshRenderer mr = referencecube.transform.GetComponent<MeshRenderer>(); defaultmat = mr.material;
        MeshFilter mf = referencecube.transform.GetComponent<MeshFilter>(); mesh = mf.mesh;
        for (; i < (ulong)world.Length; i++)
        {
            GameObject go = (GameObject)Instantiate(referencecube);
            go.transform.SetParent(this.transform);
            // The column is i % worldWidth, and rows go downward as negative y; with width 20, i =
            // 45 lands at (5, -2).
            go.transform.position = new Vector3((i % worldWidth), -(Mathf.Floor((int)i / worldWidth)), -0.45F);
            go.name = "Cube" + i;
            blocks.Add(go);
            // Forces a garbage collection after every 1000 clones.
            if (i % 1000 == 0) { System.GC.Collect(); }
        }
        Transform bgt = GameObject.Find("Background").transform;
        // Centres the background on the grid; width 20 gives x = 9.5, midway between cube centres
        // 0 and 19. The texture is tiled once per cell.
        bgt.position = new Vector3(worldWidth / 2f-0.5f, -worldHeight / 2f+0.5f, 0);
        bgt.localScale = new Vector3(worldWidth, worldHeight, 1);
        MeshRenderer bgmr = bgt.GetComponent<MeshRenderer>();
        bgmr.material.mainTextureScale = new Vector2(worldWidth, worldHeight);

    }
    // Update is called once per frame
    void Update () {
        long i = 0;
        gotcoins = 0;
        maxcoins = 0;
        connection conn = GameObject.Find("MultiplayerHandler").GetComponent<connection>();

        // For a non-local world, the build waits until physicsrunning first turns true;
        // physicswasrunning stops it from repeating.
        if(physicsrunning && !this.physicswasrunning && !conn.LocalWorld)
        {
            physicswasrunning = true;
            DoBlocks();
        }
        for (; i < world.Length; i++)
        {
            // Only cells whose value changed since the last render are restyled.
            if (world[i] != oldworld[i])
            {
                GameObject go = blocks[(int)i];
                MeshRenderer mr = go.GetComponent<MeshRenderer>();
                MeshFilter mf = go.GetComponent<MeshFilter>();
                BoxCollider bc = go.GetComponent<BoxCollider>();
                if (world[i] == 0) {
                    // An empty cell loses its mesh, and its collider is flattened to zero depth.
                    mf.mesh = null;
                    bc.size = new Vector3(1F, 1F, 0F);
                } else
                {
                    mr.material.color = new Color(1F, 1F, 1F, 1F);
                    // Values 10 and up, except 15, use mesh2 with a flat collider. Values 1 to 9
                    // and 15 use the cube mesh with a full-depth collider.
                    if (world[i] >= 10 && world[i] != 15)
                    {
                        bc.size = new Vector3(1F, 1F, 0F);
                        mf.mesh = this.mesh2;
                        go.transform.rotation = Quaternion.identity;

                    }
                    else
                    {
                        bc.size = new Vector3(1F, 1F, 1F);
                        mf.mesh = mesh;
                        go.transform.rotation = new Quaternion(0F, 0F, 180F, 0F);
                    }
                        // Value v uses mats[v-1], so value 1 maps to mats[0].
                        mr.material = mats[world[i] - 1];
                    // A collected coin loses its mesh outside edit mode. This runs only when the
                    // cell's value changes, so a coin collected later keeps its mesh and is hidden
                    // by the alpha below instead.
                    if (world[i] == 16 && collectedcoins[i] && !conn.edit)
                    {
                        mf.mesh = null;
                    }
                    
                    if (world[i] == 15)
                    {
                        // Value 15 takes the camera's background colour, so it blends into the
                        // backdrop.
                        mr.material.color = GameObject.Find("Camera").GetComponent<Camera>().backgroundColor;
                    }
                }
                oldworld[i] = world[i];
            }
            // Every value-16 cell counts toward maxcoins on every frame; collected ones also count
            // toward gotcoins.
            if(world[i] == 16)
            {
                if (collectedcoins[i])
                {
                    gotcoins += 1;
                    if (world[i] == 16 && collectedcoins[i])
                    {
                        // In edit mode, collected coins blink between white and transparent as
                        // flicker flips each frame; outside edit mode they stay transparent.
                        if (flicker && conn.edit)
                        {
                            GameObject go = blocks[(int)i];
                            MeshRenderer mr = go.GetComponent<MeshRenderer>();
                            mr.material.color = new Color(1F, 1F, 1F, 1F);
                        }
                        else
                        {
                            GameObject go = blocks[(int)i];
                            MeshRenderer mr = go.GetComponent<MeshRenderer>();
                            mr.material.color = new Color(0F, 0F, 0F, 0F);
                        }
                    }
                }
                maxcoins += 1;
            }
        }
        GameObject coindisp = GameObject.Find("CoinDisplay").transform.Find("Text").gameObject;
        // Shows the counts as collected over total, such as "3/10".
        coindisp.GetComponent<Text>().text = gotcoins + "/" + maxcoins;
        // Flips once per frame, which drives the blinking above.
        flicker = !flicker;
    }
}
