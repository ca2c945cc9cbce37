using UnityEngine;

namespace EvoLogger
{
    /// <summary>
    /// Logging for EvoScript and rule errors.
    /// </summary>
    public static class EvoLog
    {
        public static void LogError(string message)
        {
            Debug.LogError(message);
        }
    }
}
