/*
 * Keeps a map from event name to a list of delegates. The generic and plain AddListener and
 * RemoveListener overloads all go through one private Add and Remove, so one event name can hold
 * listeners of mixed argument types. Broadcast runs over a copy of the list and calls each
 * listener that casts to the delegate type it expects. The one-argument form logs a warning for
 * any other listener; the plain form skips them silently.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Named events with listeners of no or one argument. A listener is added once; an event stops
/// existing when its last listener is removed; listeners may remove themselves while being called.
/// </summary>
public class EventMessenger
{
    public static EventMessenger Instance { get; private set; } = new EventMessenger();

    private readonly Dictionary<string, List<Delegate>> events = new Dictionary<string, List<Delegate>>();

    public void AddListener(string eventName, Action listener)
    {
        Add(eventName, listener);
    }

    public void AddListener<T>(string eventName, Action<T> listener)
    {
        Add(eventName, listener);
    }

    public void RemoveListener(string eventName, Action listener)
    {
        Remove(eventName, listener);
    }

    public void RemoveListener<T>(string eventName, Action<T> listener)
    {
        Remove(eventName, listener);
    }

    public bool IsEventExist(string eventName)
    {
        return events.ContainsKey(eventName);
    }

    public void Broadcast(string eventName)
    {
        // Because the copy is taken before the loop, a listener added during this broadcast is
        // first called on the next one, and a listener removed by an earlier one is still called
        // this time.
        foreach (var listener in Listeners(eventName))
        {
            var action = listener as Action;
            if (action != null)
            {
                action();
            }
        }
    }

    public void Broadcast<T>(string eventName, T arg)
    {
        foreach (var listener in Listeners(eventName))
        {
            var action = listener as Action<T>;
            if (action != null)
            {
                action(arg);
            }
            else
            {
                LogUtil.W(this, string.Format("Listener of {0} does not take {1}", eventName, typeof(T).Name));
            }
        }
    }

    private void Add(string eventName, Delegate listener)
    {
        List<Delegate> list;
        if (!events.TryGetValue(eventName, out list))
        {
            list = new List<Delegate>();
            events[eventName] = list;
        }
        // Contains compares delegates by target and method, so adding the same method of the same
        // object again is ignored.
        if (!list.Contains(listener))
        {
            list.Add(listener);
        }
    }

    private void Remove(string eventName, Delegate listener)
    {
        List<Delegate> list;
        // The entry is deleted only when the removal took something out and left the list empty;
        // removing an unknown listener, or from an unknown event, does nothing.
        if (events.TryGetValue(eventName, out list) && list.Remove(listener) && list.Count == 0)
        {
            events.Remove(eventName);
        }
    }

    /// <summary>
    /// A copy, so listeners can change the list during a broadcast.
    /// </summary>
    private List<Delegate> Listeners(string eventName)
    {
        List<Delegate> list;
        return events.TryGetValue(eventName, out list) ? new List<Delegate>(list) : new List<Delegate>();
    }
}
