// Stand-in for NGUI's controls (input, toggle, popup list, button, progress bar, scroll view, localize, sprite animation).
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    [SerializeField] private string mValue = "";

    public string value
    {
        get { return mValue; }
        set { mValue = value ?? ""; }
    }
}

/// <summary>
/// Before Start a value only sets startsActive; Start applies startsActive and fires onChange, and
/// later changes fire onChange, except while another toggle is firing (UIToggle.current is set).
/// </summary>
public class UIToggle : MonoBehaviour
{
    public static UIToggle current;

    public bool startsActive;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    private bool mIsActive = true;
    private bool mStarted;

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set { Set(value); }
    }

    void Start()
    {
        mIsActive = !startsActive;
        mStarted = true;
        Set(startsActive);
    }

    private void Set(bool state)
    {
        if (!mStarted)
        {
            mIsActive = state;
            startsActive = state;
            return;
        }
        if (mIsActive == state)
        {
            return;
        }
        mIsActive = state;
        if (current != null)
        {
            return;
        }
        current = this;
        try
        {
            EventDelegate.Execute(onChange);
        }
        finally
        {
            current = null;
        }
    }
}

public class UIPopupList : MonoBehaviour
{
    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] private string mSelectedItem;
    private bool mExecuting;

    /// <summary>Setting a different non-null value fires onChange (not again from inside a handler).</summary>
    public string value
    {
        get { return mSelectedItem; }
        set
        {
            if (mSelectedItem == value)
            {
                return;
            }
            mSelectedItem = value;
            if (mSelectedItem == null || mExecuting)
            {
                return;
            }
            mExecuting = true;
            try
            {
                EventDelegate.Execute(onChange);
            }
            finally
            {
                mExecuting = false;
            }
        }
    }

    public void AddItem(string text)
    {
        items.Add(text);
    }
}

public class UIButton : MonoBehaviour
{
    public Sprite normalSprite2D;
    public Sprite hoverSprite2D;
    public Sprite disabledSprite2D;

    [SerializeField] private bool mIsEnabled = true;

    public bool isEnabled
    {
        get { return enabled && mIsEnabled; }
        set { mIsEnabled = value; }
    }

    /// <summary>Host side: a tap. Sends "OnClick" to the button's object when the button is enabled and active.</summary>
    public bool Click()
    {
        if (!isEnabled || !gameObject.activeInHierarchy)
        {
            Debug.Log("[UIButton] " + name + " ignores the click (disabled or inactive)");
            return false;
        }
        gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        return true;
    }
}

public class UIProgressBar : MonoBehaviour
{
    [SerializeField] private float mValue;

    public float value
    {
        get { return mValue; }
        set { mValue = value < 0f ? 0f : (value > 1f ? 1f : value); }
    }
}

public class UIScrollView : MonoBehaviour
{
    /// <summary>Nothing scrolls here (no content offset is simulated), so there is nothing to move back.</summary>
    public void ResetPosition()
    {
    }
}

/// <summary>Puts Localization.Get(key) into the UILabel on the same object at Start and on each later key change.</summary>
public class UILocalize : MonoBehaviour
{
    [SerializeField] private string mKey;
    private bool mStarted;

    public string key
    {
        get { return mKey; }
        set
        {
            mKey = value;
            if (mStarted)
            {
                OnLocalize();
            }
        }
    }

    void Start()
    {
        mStarted = true;
        OnLocalize();
    }

    void OnLocalize()
    {
        UILabel label = GetComponent<UILabel>();
        if (label != null && !string.IsNullOrEmpty(mKey))
        {
            label.text = Localization.Get(mKey);
        }
    }
}

/// <summary>Steps through frames at framerate while enabled; without loop it disables itself after the last frame.</summary>
public class UI2DSpriteAnimation : MonoBehaviour
{
    public int framerate = 20;
    public bool loop = true;
    public Sprite[] frames;

    private int mIndex;
    private float mUpdate;

    public bool isPlaying
    {
        get { return enabled; }
    }

    public void Play()
    {
        if (frames == null || frames.Length == 0)
        {
            return;
        }
        if (!enabled && !loop && mIndex + 1 >= frames.Length)
        {
            mIndex = 0;
        }
        enabled = true;
        mUpdate = Time.time + FrameTime();
    }

    public void ResetToBeginning()
    {
        mIndex = 0;
        mUpdate = Time.time + FrameTime();
    }

    void Update()
    {
        if (frames == null || frames.Length == 0)
        {
            enabled = false;
            return;
        }
        if (framerate <= 0 || mUpdate > Time.time)
        {
            return;
        }
        mUpdate = Time.time + FrameTime();
        if (mIndex + 1 < frames.Length)
        {
            mIndex++;
        }
        else if (loop)
        {
            mIndex = 0;
        }
        else
        {
            enabled = false;
        }
    }

    private float FrameTime()
    {
        return framerate > 0 ? 1f / framerate : 0f;
    }
}
