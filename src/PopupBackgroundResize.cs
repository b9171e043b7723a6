/*
 * On start, anchors this object's UIWidget to the PopupPanel object and updates those anchors only
 * once, at start.
 */
using UnityEngine;

public class PopupBackgroundResize : MonoBehaviour
{
    private UIWidget widget;

    void Start()
    {
        widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.SetAnchor(GameObject.Find("PopupPanel"));
            widget.updateAnchors = UIRect.AnchorUpdate.OnStart;
        }            
    }
}
