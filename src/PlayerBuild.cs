using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// The hotbar: ten slots of block ids and the selected slot. While the left button is held in edit
/// mode, the cell under the pointer gets the selected slot's block, unless the pointer is over UI.
/// </summary>
public class PlayerBuild : MonoBehaviour {

    public byte[] blockbar = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
    public byte selectedblock = 0;

    void Update () {
        for (byte slot = 0; slot < blockbar.Length; slot++)
        {
            if (Input.GetKey(KeyCode.Alpha0 + slot))
            {
                selectedblock = slot;
            }
        }
        connection con = GameObject.Find("MultiplayerHandler").GetComponent<connection>();
        HandleWorld hw = GameObject.Find("World").GetComponent<HandleWorld>();
        if (!Input.GetMouseButton(0) || !con.edit || !hw.physicsrunning) return;

        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, raycastResults);
        if (raycastResults.Count > 0) return;

        // Cell (x, y) sits at world (x, -y).
        Vector3 point = GameObject.Find("Camera").GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
        int x = (int)Mathf.Floor(point.x + 0.5f);
        int y = (int)Mathf.Floor(-point.y + 0.5f);
        if (x < 0 || y < 0 || x >= hw.worldWidth || y >= hw.worldHeight) return;
        byte block = blockbar[selectedblock];
        if (hw.world[x + y * hw.worldWidth] == block) return;
        hw.world[x + y * hw.worldWidth] = block;
        if (!con.LocalWorld)
        {
            con.con.Send("b", x, y, (int)block);
        }
    }
}
