using UnityEngine;

/// <summary>
/// The on-screen pad. A touch on Canvas/Mobile1/TouchP3 jumps; a touch elsewhere on Canvas/Mobile1
/// steers toward its side of the pad's centre (left, right, up or down).
/// </summary>
public class TouchControls : MonoBehaviour {

    public bool Enabled;
    /// <summary>Same slots as MultiplayerPPhysics.inputs: 0 left, 1 right, 2 jump, 3 up, 4 down.</summary>
    public bool[] inputs = new bool[5];

    void Start () {
        Enabled = Input.touchSupported;
    }

    void Update () {
        inputs = new bool[5];
        if (!Enabled) return;
        RectTransform pad = GameObject.Find("Canvas").transform.Find("Mobile1").GetComponent<RectTransform>();
        RectTransform jump = pad.transform.Find("TouchP3").GetComponent<RectTransform>();
        foreach (Touch touch in Input.touches)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(jump, touch.position))
            {
                inputs[2] = true;
            }
            else if (RectTransformUtility.RectangleContainsScreenPoint(pad, touch.position))
            {
                Vector2 offset = touch.position - (Vector2)pad.position;
                if (System.Math.Abs(offset.x) >= System.Math.Abs(offset.y))
                {
                    inputs[offset.x < 0 ? 0 : 1] = true;
                }
                else
                {
                    inputs[offset.y > 0 ? 3 : 4] = true;
                }
            }
        }
    }
}
