using System;
using UnityEngine;

/// <summary>
/// Log lines through the engine log; the context's type name (or the
/// Type itself, from static classes) prefixes the message.
/// </summary>
public static class LogUtil
{
    public static void D(string message)
    {
        Debug.Log(message);
    }

    public static void D(object context, string message)
    {
        Debug.Log(Format(context, message));
    }

    public static void I(object context, string message)
    {
        Debug.Log(Format(context, message));
    }

    public static void W(object context, string message)
    {
        Debug.LogWarning(Format(context, message));
    }

    public static void E(object context, string message)
    {
        Debug.LogError(Format(context, message));
    }

    private static string Format(object context, string message)
    {
        if (context == null)
        {
            return message;
        }
        // Static classes pass their Type.
        var type = context as Type ?? context.GetType();
        return "[" + type.Name + "] " + message;
    }
}
