/*
 * Lets the player drag a block from one UI panel onto a slot of another, with this object acting
 * as a ghost image that follows the mouse. While the left button is held, it raycasts the UI to
 * pick up a source image and copy its look. On release it raycasts again and writes the carried
 * block id into PlayerBuild's blockbar at the slot under the pointer. The dragging flag and
 * blockid carry state from the pickup frame to the drop frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class Dragger : MonoBehaviour {

    /// <summary>
    /// Set on pickup and cleared on release; the end of Update reads it to decide whether the ghost
    /// is shown.
    /// </summary>
    public bool dragging = false;
    /// <summary>
    /// Block id held from pickup until drop.
    /// </summary>
    int blockid;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (Input.GetMouseButton(0))
        {
            // Pickup runs only while no drag is active, so holding the button does not pick up
            // again every frame.
            if (!dragging)
            {
                PointerEventData pointer = new PointerEventData(EventSystem.current);
                List<RaycastResult> raycastResults = new List<RaycastResult>();

                // this is very fucking dirty but its running in an update() loop so less of an issue

                pointer.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

                EventSystem.current.RaycastAll(pointer, raycastResults);
                foreach (RaycastResult result in raycastResults)
                {
                    // The source must have the name prefix "Image" and a parent named "Panl". The
                    // loop does not break, so when several hits match, the last one processed
                    // decides the ghost's final look.
                    if (result.gameObject.name.StartsWith("Image") && result.gameObject.transform.parent.name == "Panl")
                    {
                        try
                        {
                            // The block id is read from the z scale and truncated to an int, so
                            // 4.0 gives 4.
                            blockid = (int)result.gameObject.GetComponent<RectTransform>().localScale.z;
                            // The drag is marked as started before the image copy. If the copy
                            // throws, the drag stays active and the catch only changes which
                            // visual the ghost shows.
                            dragging = true;
                            Image from = result.gameObject.GetComponent<Image>();
                            Image to = this.GetComponent<Image>();
                            to.sprite = from.sprite;
                            to.color = from.color;
                            RawImage raw = this.transform.Find("RawImage").GetComponent<RawImage>();
                            raw.color = new Color(0, 0, 0, 0);
                        }
                        catch
                        {
                            // Fallback for a source drawn as a RawImage. It hides this object's
                            // Image with zero alpha and shows the source texture through the child
                            // RawImage instead.
                            try
                            {
                                Image to = this.GetComponent<Image>();
                                to.color = new Color(0, 0, 0, 0);

                                RawImage from = result.gameObject.GetComponent<RawImage>();
                                RawImage raw = this.transform.Find("RawImage").GetComponent<RawImage>();
                                raw.texture = from.texture;
                                raw.color = from.color;
                            }
                            catch
                            {
                                Debug.Log("wtf something broke");
                            }
                        }
                    }
                }
            }
        }
        else
        {
            if (dragging)
            {
                PointerEventData pointer = new PointerEventData(EventSystem.current);
                List<RaycastResult> raycastResults = new List<RaycastResult>();

                pointer.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

                EventSystem.current.RaycastAll(pointer, raycastResults);
                foreach (RaycastResult result in raycastResults)
                {
                    // Drop targets need a parent named "Panel", which is not the same as the
                    // pickup parent "Panl".
                    if (result.gameObject.name.StartsWith("Image") && result.gameObject.transform.parent.name == "Panel" )
                    {
                        try
                        {

                            PlayerBuild pb = GameObject.Find("Player").GetComponent<PlayerBuild>();
                            // Removing the first five characters strips "Image", so "Image3"
                            // writes to blockbar[3], with blockid narrowed to a byte. A
                            // non-numeric suffix or an out-of-range index throws and is only
                            // logged.
                            pb.blockbar[int.Parse(result.gameObject.name.Remove(0, 5))] = (byte)blockid;
                        } catch
                        {
                            Debug.Log("wtf something broke");
                        }

                    }
                }
                // Cleared whether or not a slot was hit, so releasing anywhere else just drops the
                // block.
                dragging = false;
            }
        }
        RectTransform rectTransform = GetComponent<RectTransform>();
        if (dragging)
        {
            // While dragging, the ghost is pinned to the mouse at unit scale. Otherwise it is
            // scaled to zero, which hides it but keeps the object active so Update keeps running.
            rectTransform.anchoredPosition = Input.mousePosition;
            rectTransform.localScale = new Vector2(1, 1);
        } else
        {
            rectTransform.localScale = new Vector2(0, 0);
        }
	}
}
