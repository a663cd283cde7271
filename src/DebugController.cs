/*
 * Writes messages to Unity's console only when a GameState instance exists and debugging is
 * enabled in it; otherwise each of the three calls does nothing.
 */
using UnityEngine;

public class DebugController : MonoBehaviour
{
    public static void Log(string log)
    {
        if (GameState.Instance && GameState.IsDebuggingEnabled)
        {
            Debug.Log(log);
        }
    }

    public static void LogWarning(string warning)
    {
        if (GameState.Instance && GameState.IsDebuggingEnabled)
        {
            Debug.LogWarning(warning);
        }

    }

    public static void LogError(string error)
    {
        if (GameState.Instance && GameState.IsDebuggingEnabled)
        {
            Debug.LogError(error);
        }
    }
}
