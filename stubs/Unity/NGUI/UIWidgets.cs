// Stand-in for NGUI's drawing widgets (UIRect, UIWidget, UILabel, UISprite, UITexture): they hold their values, nothing is drawn.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public enum AnchorUpdate
    {
        OnEnable,
        OnUpdate,
        OnStart,
    }

    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

    /// <summary>The object the widget is anchored to (SetAnchor).</summary>
    public Transform anchorTarget { get; private set; }

    /// <summary>How many times the anchors were recomputed (SetAnchor or the "UpdateAnchors" message).</summary>
    public int anchorUpdates { get; private set; }

    public void SetAnchor(GameObject go)
    {
        SetAnchor(go != null ? go.transform : null);
    }

    public void SetAnchor(Transform t)
    {
        anchorTarget = t;
        UpdateAnchors();
    }

    /// <summary>Receiver of the "UpdateAnchors" broadcast. There is no layout here, so it only counts.</summary>
    public void UpdateAnchors()
    {
        anchorUpdates++;
    }
}

public class UIWidget : UIRect
{
    public Color color;
}

public class UILabel : UIWidget
{
    [SerializeField] private string mText = "";

    public bool overflowEllipsis;
    public int maxLineCount;

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }
}

public class UISprite : UIWidget
{
    public string spriteName;
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}
