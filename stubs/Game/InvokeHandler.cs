// Stand-in for the game's InvokeHandler (Facepunch): delayed calls tied to a Behaviour, run from
// the frame loop by Time.time.

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs an action once, delay seconds of frame time after it was scheduled, unless it is cancelled
/// first or its behaviour has been destroyed. Actions are matched with Equals, so passing the same
/// method group again finds the pending call.
/// </summary>
public static class InvokeHandler
{
    private class Entry
    {
        public Behaviour behaviour;
        public Action action;
        public float time;
    }

    /// <summary>
    /// Ticks the pending calls each frame. It lives on its own GameObject, created on demand.
    /// </summary>
    private class Runner : MonoBehaviour
    {
        private void Update()
        {
            Tick();
        }
    }

    private static readonly List<Entry> entries = new List<Entry>();
    private static Runner runner;

    /// <summary>
    /// Schedules action for behaviour. A call already pending for the same pair is moved to the
    /// new time, so the action still runs once.
    /// </summary>
    public static void Invoke(Behaviour behaviour, Action action, float delay)
    {
        EnsureRunner();

        float time = Time.time + delay;
        Entry entry = Find(behaviour, action);
        if (entry != null)
        {
            entry.time = time;
            return;
        }

        entries.Add(new Entry { behaviour = behaviour, action = action, time = time });
    }

    public static bool IsInvoking(Behaviour behaviour, Action action)
    {
        return Find(behaviour, action) != null;
    }

    public static void CancelInvoke(Behaviour behaviour, Action action)
    {
        Entry entry = Find(behaviour, action);
        if (entry != null)
        {
            entries.Remove(entry);
        }
    }

    private static Entry Find(Behaviour behaviour, Action action)
    {
        for (int i = 0; i < entries.Count; i++)
        {
            Entry entry = entries[i];
            if (ReferenceEquals(entry.behaviour, behaviour) && entry.action.Equals(action))
            {
                return entry;
            }
        }

        return null;
    }

    /// <summary>
    /// Loading a scene destroys every object, the runner's too, so it is made again when gone.
    /// </summary>
    private static void EnsureRunner()
    {
        if (!runner)
        {
            var host = new GameObject("InvokeHandler");
            runner = host.AddComponent<Runner>();
        }
    }

    /// <summary>
    /// Runs every call that was pending when the tick began and is now due, each at most once per
    /// tick; new calls added by the actions wait for a later tick. Calls of destroyed behaviours
    /// are dropped. An exception in one action is logged and the others still run.
    /// </summary>
    private static void Tick()
    {
        if (entries.Count == 0)
        {
            return;
        }

        float now = Time.time;
        var pending = entries.ToArray();

        foreach (Entry entry in pending)
        {
            // An earlier action may have cancelled or rescheduled this one.
            if (!entries.Contains(entry))
            {
                continue;
            }

            if (!entry.behaviour)
            {
                entries.Remove(entry);
                continue;
            }

            if (entry.time > now)
            {
                continue;
            }

            entries.Remove(entry);

            try
            {
                entry.action();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
