/*
 * Sends errors and warnings to Unity's Debug; LogWarning joins its arguments with single spaces,
 * e.g. ("a", 3) gives "a 3".
 */
using UnityEngine;

namespace ArtSharedDll
{
    // 日志输出，统一经过 Debug
    public static class LogWrapper
    {
        public static void LogError(string msg)
        {
            Debug.LogError(msg);
        }

        public static void LogWarning(params object[] args)
        {
            Debug.LogWarning(string.Join(" ", args));
        }
    }
}
