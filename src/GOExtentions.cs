/*
 * Runs a callback once after a wall-clock delay. AddDelayedActionToObject attaches an
 * ExecuteOnTime component to the object. Each frame, Update compares the elapsed time with the
 * remaining span. Once the span has passed, it calls action with the GameObject as sender and
 * removes the component.
 */
using UnityEngine;
using System;

public class ExecuteOnTime : MonoBehaviour {
    private DateTime startTime;
    private bool paused;
    public TimeSpan time;
    public EventHandler action;

    private ExecuteOnTime(TimeSpan time, EventHandler action) {
        this.time = time;
        this.action = action;
    }

    void Start() {
        Reset();
    }

    public void Reset() {
        startTime = DateTime.Now;
    }

    public void Pause() {
        if (paused)
            return;

        // Pause turns time into the time still left, and Resume restarts the clock from there. For
        // example, a 10 s span paused after 4 s leaves 6 s.
        time -= (DateTime.Now - startTime);
        paused = true;
    }

    public void Resume() {
        if (!paused)
            return;

        startTime = DateTime.Now;
        paused = false;
    }

    public void Stop() {
        NGUITools.Destroy(this);
    }


    void Update() {
        if (paused)
            return;

        if ((DateTime.Now - startTime) >= time) {
            if (action != null)
                action(gameObject, null);

            NGUITools.Destroy(this);
        }
    }

    public static ExecuteOnTime AddDelayedActionToObject(GameObject obj, TimeSpan time, EventHandler action) {
        var res = obj.AddComponent<ExecuteOnTime>();
        res.time = time;
        // += combines the handler with any delegate already on the field.
        res.action += action;
        res.Reset();

        return res;
    }
}

public static class GOExtentions {
    public static ExecuteOnTime AddDelayedActionToObject(this GameObject obj, TimeSpan time, EventHandler action) {
        return ExecuteOnTime.AddDelayedActionToObject(obj, time, action);
    }
}
