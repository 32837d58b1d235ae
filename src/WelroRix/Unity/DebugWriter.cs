using UnityEngine;

namespace WelroRix.Unity
{
    /// <summary>
    /// Writes trace lines (such as the seed trail of spawns and drops) to the log, each stamped with
    /// the frame it was written in.
    /// </summary>
    public static class DebugWriter
    {
        public static void AddDebugLine(string _strLine)
        {
            Debug.Log($"[{Time.frameCount}] {_strLine}");
        }
    }
}
