// Stand-in for the game's Panda.SimpleMessageSystem: listeners registered by message name, called with the message's payload.
using System;
using System.Collections.Generic;

namespace Panda;

public static class SimpleMessageSystem
{
    static readonly Dictionary<string, List<Action<object>>> s_listeners = new Dictionary<string, List<Action<object>>>();

    public static bool AddListener(string message, Action<object> listener)
    {
        if (!s_listeners.TryGetValue(message, out var listeners)) s_listeners[message] = listeners = new List<Action<object>>();
        if (listeners.Contains(listener)) return false;
        listeners.Add(listener);
        return true;
    }

    public static void RemoveListener(string message, Action<object> listener)
    {
        if (s_listeners.TryGetValue(message, out var listeners)) listeners.Remove(listener);
    }

    public static void SendMessage(string message, object payload = null)
    {
        if (s_listeners.TryGetValue(message, out var listeners))
            foreach (var listener in listeners.ToArray()) listener(payload);
    }
}
