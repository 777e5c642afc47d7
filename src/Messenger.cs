/*
 * Routes messages keyed by a MessageType value to registered delegates, keeping one static table
 * where each type holds a list of distinct handlers. Every typed AddListener and RemoveListener
 * overload casts its callback to Delegate and funnels into the Delegate overload. Broadcast uses
 * reflection to pick the delegates whose parameter count and exact parameter types fit the
 * arguments, then calls each one through DynamicInvoke. A separate bit mask of fixed types shields
 * those types from removal; adding and broadcasting ignore it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Messenger
{
    /// <summary>
    /// Set of protected types, built with |= and cleared with &amp;= ~, so MessageType values are
    /// combined as flags.
    /// </summary>
    private static MessageType FixedMessage = 0;
    /// <summary>
    /// A present key always has at least one delegate. The per-handler removal drops a key once its
    /// list empties, so ContainsMessage(type) also means a listener exists.
    /// </summary>
    private static Dictionary<MessageType, List<Delegate>> eventTable = new Dictionary<MessageType, List<Delegate>>();

    public static void AddListener(MessageType MessageType, Callback handler)
    {
        AddListener(MessageType, (Delegate)handler);
    }

    public static void AddListener<T>(MessageType MessageType, Callback<T> handler)
    {
        AddListener(MessageType, (Delegate)handler);
    }

    public static void AddListener<T, U>(MessageType MessageType, Callback<T, U> handler)
    {
        AddListener(MessageType, (Delegate)handler);
    }

    public static void AddListener<T, U, V>(MessageType MessageType, Callback<T, U, V> handler)
    {
        AddListener(MessageType, (Delegate)handler);
    }

    public static void AddListener(MessageType MessageType, Delegate handler)
    {
        if (handler == null)
        {
            return;
        }
        if (!eventTable.ContainsKey(MessageType))
        {
            eventTable.Add(MessageType, new List<Delegate>());
        }
        List<Delegate> list = eventTable[MessageType];
        // Duplicates are compared by delegate equality, so the same target and method is refused
        // with a warning; a static handler has a null Target, which prints as empty.
        foreach (Delegate d in list)
        {
            if (d == handler)
            {
                Debug.LogWarning(string.Format("The event type {0} contains a method {1},you can't add the same method {2}.", MessageType, (d.Target + ":" + d.Method), (handler.Target + ":" + handler.Method)));
                return;
            }
        }
        eventTable[MessageType].Add(handler);
    }

    public static void RemoveListener()
    {
        // The keys are copied first because RemoveListener(mt) deletes entries, and deleting while
        // enumerating the live key collection would throw.
        MessageType[] types = new MessageType[eventTable.Keys.Count];
        eventTable.Keys.CopyTo(types, 0);
        foreach (MessageType mt in types)
        {
            // Fixed types are skipped inside the single-type overload, so after this loop only
            // fixed types keep their listeners.
            RemoveListener(mt);
        }
    }

    public static void RemoveListener(MessageType MessageType)
    {
        // A fixed type keeps every listener, and an unknown type is a no-op.
        if (CheckFixedMessage(MessageType) || !ContainsMessage(MessageType))
        {
            return;
        }
        eventTable[MessageType].Clear();
        eventTable.Remove(MessageType);
    }

    public static void RemoveListener(MessageType MessageType, Callback handler)
    {
        RemoveListener(MessageType, (Delegate)handler);
    }

    public static void RemoveListener<T>(MessageType MessageType, Callback<T> handler)
    {
        RemoveListener(MessageType, (Delegate)handler);
    }

    public static void RemoveListener<T, U>(MessageType MessageType, Callback<T, U> handler)
    {
        RemoveListener(MessageType, (Delegate)handler);
    }

    public static void RemoveListener<T, U, V>(MessageType MessageType, Callback<T, U, V> handler)
    {
        RemoveListener(MessageType, (Delegate)handler);
    }

    public static void RemoveListener(MessageType MessageType, Delegate handler)
    {
        // Removing a handler that was never added, or from a fixed type, does nothing. Lookup uses
        // delegate equality, so a new delegate for the same target and method still finds the
        // stored one.
        if (CheckFixedMessage(MessageType) || !ContainsMessage(MessageType, handler))
        {
            return;
        }
        eventTable[MessageType].Remove(handler);
        // Dropping the emptied list keeps the rule that a present key has listeners, so a later
        // Broadcast warns of no listener rather than no match.
        if (eventTable[MessageType].Count <= 0)
        {
            eventTable.Remove(MessageType);
        }
    }

    /// <summary>
    /// Each typed overload packs its arguments into an object array. Matching later compares the
    /// runtime types of those values, not T, U or V.
    /// </summary>
    public static bool Broadcast<T>(MessageType MessageType, T arg1)
    {
        return OnBroadcast(MessageType, arg1);
    }

    public static bool Broadcast<T, U>(MessageType MessageType, T arg1, U arg2)
    {
        return OnBroadcast(MessageType, arg1, arg2);
    }

    public static bool Broadcast<T, U, V>(MessageType MessageType, T arg1, U arg2, V arg3)
    {
        return OnBroadcast(MessageType, arg1, arg2, arg3);
    }

    public static bool Broadcast(MessageType MessageType, params object[] parm)
    {
        return OnBroadcast(MessageType, parm);
    }

    private static bool OnBroadcast(MessageType MessageType, params object[] parm)
    {
        if (!ContainsMessage(MessageType))
        {
            Debug.LogWarning(string.Format("Broadcasting message {0} but no listener found.", MessageType));
            return false;
        }
        // A null array, as from Broadcast(type, null), counts as zero arguments and therefore fits
        // only parameterless handlers.
        int alength = parm == null ? 0 : parm.Length;
        bool called = false;
        // Handlers run from a snapshot, so a handler may add or remove listeners for this type
        // mid-broadcast.
        Delegate[] handlers = eventTable[MessageType].ToArray();
        foreach (Delegate d in handlers)
        {
            ParameterInfo[] pArray = d.Method.GetParameters();
            // Matching is exact. For Broadcast(t, "x", 5), a Callback<string, int> runs, while a
            // Callback<object, int> (wrong type) and a Callback<string> (wrong count) are skipped.
            if (pArray.Length == alength)
            {
                bool match = true;
                for (int i = 0; i < alength; i++)
                {
                    if (parm[i] != null)
                    {
                        if (pArray[i].ParameterType != parm[i].GetType())
                        {
                            match = false;
                            break;
                        }
                    }
                    else
                    {
                        // A null argument can fill a reference-type parameter but never a
                        // value-type one.
                        if (pArray[i].ParameterType.IsValueType)
                        {
                            match = false;
                            break;
                        }
                        else
                        {
                            if (called)
                            {
                                return called;
                            }
                        }
                    }
                }
                if (!match)
                {
                    continue;
                }

                try
                {
                    d.DynamicInvoke(parm);
                    called = true;
                }
                catch (Exception e)
                {
                    // A throwing handler is logged; the result still tells whether any call succeeded.
                    Debug.LogError(e);
                }
            }
        }
        // This warning covers both cases: no handler fitted, or every fitting handler threw.
        if (!called)
        {
            Debug.LogWarning(string.Format("Broadcasting message {0} but no match method with {1} params found.", MessageType, alength));
        }
        return called;
    }

    public static void AddFixedMessage(MessageType MessageType)
    {
        FixedMessage |= MessageType;
    }

    public static void RemoveFixedMessage()
    {
        FixedMessage = 0;
    }

    public static void RemoveFixedMessage(MessageType MessageType)
    {
        FixedMessage &= ~MessageType;
    }

    public static bool CheckFixedMessage(MessageType MessageType)
    {
        // True only when all bits of the given type are fixed. With A|B fixed, A gives true and
        // A|C gives false.
        return (FixedMessage & MessageType) == MessageType;
    }

    public static bool ContainsMessage(MessageType MessageType)
    {
        return eventTable.ContainsKey(MessageType);
    }

    public static bool ContainsMessage(MessageType MessageType, Delegate handler)
    {
        if (!ContainsMessage(MessageType))
        {
            return false;
        }
        return eventTable[MessageType].Contains(handler);
    }
}
