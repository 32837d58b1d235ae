using UnityEngine;

namespace WelroRix.Unity
{
    /// <summary>
    /// Area a log line belongs to; it is written in front of the message.
    /// </summary>
    public enum LogPrefix
    {
        None,
        Gameplay,
        Entity,
        Spells,
        Artifacts,
        Shop,
        Drop,
        Encounter,
    }

    public static class DebugHelper
    {
        /// <summary>
        /// Logs the message, prefixed with its area unless that is None.
        /// </summary>
        public static void Log(string _strMessage, LogPrefix _ePrefix = LogPrefix.None, Object _context = null)
        {
            string strLine = _ePrefix == LogPrefix.None ? _strMessage : $"[{_ePrefix}] {_strMessage}";
            Debug.Log(strLine, _context);
        }
    }
}
