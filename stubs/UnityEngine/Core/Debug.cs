// Stand-in for the Unity engine: Debug, logging to the console with its level; drawing does nothing.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4,
	}

	public static class Debug
	{
		/// <summary>
		/// Fixed at true here; Unity gives true only in the Editor and in development builds.
		/// </summary>
		public static bool isDebugBuild => true;

		public static void Log(object _message) => Write(LogType.Log, _message, null);

		public static void Log(object _message, Object _context) => Write(LogType.Log, _message, _context);

		public static void LogFormat(string _strFormat, params object[] _arArgs) => Write(LogType.Log, string.Format(_strFormat, _arArgs), null);

		public static void LogWarning(object _message) => Write(LogType.Warning, _message, null);

		public static void LogWarning(object _message, Object _context) => Write(LogType.Warning, _message, _context);

		public static void LogWarningFormat(string _strFormat, params object[] _arArgs) => Write(LogType.Warning, string.Format(_strFormat, _arArgs), null);

		public static void LogError(object _message) => Write(LogType.Error, _message, null);

		public static void LogError(object _message, Object _context) => Write(LogType.Error, _message, _context);

		public static void LogErrorFormat(string _strFormat, params object[] _arArgs) => Write(LogType.Error, string.Format(_strFormat, _arArgs), null);

		public static void LogException(Exception _exception) => LogException(_exception, null);

		public static void LogException(Exception _exception, Object _context)
		{
			string strText = $"{_exception.GetType().Name}: {_exception.Message}";
			Console.Error.WriteLine("[Exception] " + strText + Environment.NewLine + _exception.StackTrace);
			Application.RaiseLog(strText, _exception.StackTrace ?? "", LogType.Exception);
		}

		public static void Assert(bool _bCondition)
		{
			if (!_bCondition)
			{
				Write(LogType.Assert, "Assertion failed", null);
			}
		}

		public static void Assert(bool _bCondition, object _message)
		{
			if (!_bCondition)
			{
				Write(LogType.Assert, _message, null);
			}
		}

		public static void Assert(bool _bCondition, object _message, Object _context)
		{
			if (!_bCondition)
			{
				Write(LogType.Assert, _message, _context);
			}
		}

		public static void DrawLine(Vector3 _v3Start, Vector3 _v3End, Color _color = default, float _fDuration = 0f, bool _bDepthTest = true)
		{
		}

		public static void DrawRay(Vector3 _v3Start, Vector3 _v3Direction, Color _color = default, float _fDuration = 0f, bool _bDepthTest = true)
		{
		}

		/// <summary>
		/// Does nothing here, while Unity pauses the Editor.
		/// </summary>
		public static void Break()
		{
		}

		/// <summary>
		/// The context object is ignored here; Unity uses it to highlight that object from the
		/// console entry.
		/// </summary>
		private static void Write(LogType _eType, object _message, Object _context)
		{
			string strText = _message?.ToString() ?? "Null";
			if (_eType == LogType.Log)
			{
				Console.WriteLine(strText);
			}
			else
			{
				Console.Error.WriteLine($"[{_eType}] {strText}");
			}
			Application.RaiseLog(strText, "", _eType);
		}
	}
}
