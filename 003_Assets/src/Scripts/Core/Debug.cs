/*
 * Shadows UnityEngine.Debug for the project, so logging and line or ray drawing only happen in a
 * DEBUG build while the application is playing. Each message that is logged is also mirrored to
 * the in-game DebugConsole.
 */
using UnityEngine;

public static class Debug {

    /// <summary>
    /// True only when BuildSettings marks a DEBUG build and the game is in play mode; every logging
    /// and drawing method checks it.
    /// </summary>
    public static bool isDebugBuild{
        get { return BuildSettings.BUILD_MODE==BuildSettings.EBuildMode.DEBUG&&Application.isPlaying; }
    }

    public static void Log(object message){
        // Skipped entirely once the console is shutting down. A null message is written to the
        // console as the text Null.
        if (!DebugConsole.isShuttingDown)
        {
            if (isDebugBuild)
            {
                UnityEngine.Debug.Log(message);
                if (message != null)
                {
                    DebugConsole.Instance.Log(message.ToString());
                }
                else
                {
                    DebugConsole.Instance.Log("Null");
                }
            }
        }
    }

    public static void Log(object message,Object context){
        if (isDebugBuild) {
            UnityEngine.Debug.Log(message,context);
            DebugConsole.Instance.Log(message.ToString());
        }
    }

    public static void LogError(object message){
        if (isDebugBuild) {
            UnityEngine.Debug.LogError(message);
            if (DebugConsole.Instance != null)
                DebugConsole.Instance.Log(message.ToString());
        }
    }

    public static void LogError(object message,Object context){
        if (isDebugBuild) {
            UnityEngine.Debug.LogError(message,context);
            DebugConsole.Instance.Log(message.ToString());
        }
    }

    public static void LogWarning(object message){
        if (isDebugBuild) {
            UnityEngine.Debug.LogWarning(message.ToString());
            if (DebugConsole.Instance != null)
                DebugConsole.Instance.Log(message.ToString());
        }
    }

    public static void LogWarning(object message,Object context){
        if (isDebugBuild) {
            UnityEngine.Debug.LogWarning(message.ToString(),context);
            DebugConsole.Instance.Log(message.ToString());
        }
    }

    public static void DrawLine(Vector3 start, Vector3 end,Color color=new Color(),float duration=0.0f, bool depthTest=true){
        if (isDebugBuild) UnityEngine.Debug.DrawLine(start,end,color,duration,depthTest);
    }

    public static void DrawRay(Vector3 start, Vector3 dir,Color color=new Color(),float duration=0.0f, bool depthTest=true){
        if (isDebugBuild) UnityEngine.Debug.DrawRay(start,dir,color,duration,depthTest);
    }

    /// <summary>
    /// Unlike the logging methods, this check runs in every build and throws a plain exception when
    /// the condition is false.
    /// </summary>
    public static void Assert(bool condition){
        if (!condition){
            throw new System.Exception();
        }
    }
}
