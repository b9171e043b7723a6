// Stand-in for iTween: ScaleTo scales linearly on the frame loop, then sends the "oncomplete" message.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    private Vector3 from;
    private Vector3 to;
    private float duration;
    private float elapsed;
    private string onComplete;
    private GameObject onCompleteTarget;
    private bool done;

    /// <summary>A Hashtable from key, value, key, value...</summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        // With an odd count, the last key is dropped without a message, while iTween's Hash logs
        // an error and returns null.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    /// <summary>Keys: "scale" (Vector3), "time" (seconds, default 1), "oncomplete" (method name), "oncompletetarget" (GameObject).</summary>
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        iTween running = target.GetComponent<iTween>();
        if (running != null && !running.done)
        {
            running.done = true;
            Destroy(running);
        }
        iTween tween = target.AddComponent<iTween>();
        tween.from = target.transform.localScale;
        tween.to = args.ContainsKey("scale") ? (Vector3)args["scale"] : tween.from;
        tween.duration = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween.onComplete = args["oncomplete"] as string;
        tween.onCompleteTarget = args["oncompletetarget"] as GameObject;
    }

    void Update()
    {
        if (done)
        {
            return;
        }
        elapsed += Time.deltaTime;
        float t = duration > 0f ? Math.Min(1f, elapsed / duration) : 1f;
        transform.localScale = new Vector3(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t, from.z + (to.z - from.z) * t);
        if (t < 1f)
        {
            return;
        }
        done = true;
        Destroy(this);
        if (!string.IsNullOrEmpty(onComplete))
        {
            GameObject receiver = onCompleteTarget != null ? onCompleteTarget : gameObject;
            receiver.SendMessage(onComplete, SendMessageOptions.DontRequireReceiver);
        }
    }
}
