using UnityEngine;

/// <summary>
/// The local player's physics: the arrow keys, Space and the touch pad fill the inputs, the player
/// then moves as any other, and a coin (16) in the cell under its centre is collected.
/// </summary>
public class PlayerPhysics : MultiplayerPPhysics {

    protected override void Update() {
        TouchControls touch = GetComponent<TouchControls>();
        inputs[0] = Input.GetKey(KeyCode.LeftArrow);
        inputs[1] = Input.GetKey(KeyCode.RightArrow);
        inputs[2] = Input.GetKey(KeyCode.Space);
        inputs[3] = Input.GetKey(KeyCode.UpArrow);
        inputs[4] = Input.GetKey(KeyCode.DownArrow);
        if (touch.Enabled) {
            for (int i = 0; i < inputs.Length; i++) {
                inputs[i] |= touch.inputs[i];
            }
        }
        base.Update();
        // Same cell index as SimPhysics: column - y * width.
        HandleWorld hw = GameObject.Find("World").GetComponent<HandleWorld>();
        int cell = (int)(Mathf.Floor(scroll.x + 0.5f) - Mathf.Floor(scroll.y + 0.5f) * hw.worldWidth);
        if (hw.world[cell] == 16) {
            hw.collectedcoins[cell] = true;
        }
    }
}
