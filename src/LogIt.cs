using UnityEngine;

/// <summary>
/// The game's logger: a tag (a string, or the object that logs) before each message, to the engine's log.
/// Garth, Mukul and Tom are developers' own channels, logged as plain messages.
/// </summary>
public static class LogIt
{
    private static string Format(object context, string message)
    {
        string tag = context as string ?? context?.GetType().Name;
        return string.IsNullOrEmpty(tag) ? message : "[" + tag + "] " + message;
    }

    public static void Log(string message)
    {
        Debug.Log(message);
    }

    public static void Log(object context, string message)
    {
        Debug.Log(Format(context, message));
    }

    public static void Warn(string message)
    {
        Debug.LogWarning(message);
    }

    public static void Warn(object context, string message)
    {
        Debug.LogWarning(Format(context, message));
    }

    public static void WarnFormat(object context, string format, params object[] args)
    {
        Debug.LogWarning(Format(context, string.Format(format, args)));
    }

    public static void Error(object context, string message)
    {
        Debug.LogError(Format(context, message));
    }

    public static void Garth(object context, string message)
    {
        Debug.Log(Format(context, message));
    }

    public static void Mukul(string message)
    {
        Debug.Log(message);
    }

    public static void Tom(string message, Object context)
    {
        Debug.Log(Format(context, message));
    }
}
