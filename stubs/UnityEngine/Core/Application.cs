// Stand-in for the Unity engine: Application, facts about the running program.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		WindowsPlayer = 2,
		OSXPlayer = 1,
		LinuxPlayer = 13,
	}

	public static class Application
	{
		private static string s_strPersistentDataPath;

		public static bool isPlaying => true;

		public static bool isEditor => false;

		public static bool IsPlaying(Object _obj) => true;

		public static int targetFrameRate { get; set; } = -1;

		public static string productName { get; set; } = "Game";

		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows())
				{
					return RuntimePlatform.WindowsPlayer;
				}
				return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
			}
		}

		/// <summary>A writable folder for saves: under the user's local app data, or under the temp folder.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (s_strPersistentDataPath == null)
				{
					string strBase = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
					if (string.IsNullOrEmpty(strBase))
					{
						strBase = Path.GetTempPath();
					}
					s_strPersistentDataPath = Path.Combine(strBase, productName);
					Directory.CreateDirectory(s_strPersistentDataPath);
				}
				return s_strPersistentDataPath;
			}
			set => s_strPersistentDataPath = value;
		}

		public static string dataPath => AppContext.BaseDirectory;

		public static event Action quitting;

		public static event LogCallback logMessageReceived;

		public delegate void LogCallback(string _strCondition, string _strStackTrace, LogType _eType);

		public static void Quit() => Quit(0);

		/// <summary>Sends OnApplicationQuit to the scripts and raises quitting; the process goes on (the caller ends it).</summary>
		public static void Quit(int _iExitCode)
		{
			EngineLoop.SendToAllScripts("OnApplicationQuit");
			quitting?.Invoke();
		}

		internal static void RaiseLog(string _strCondition, string _strStackTrace, LogType _eType) => logMessageReceived?.Invoke(_strCondition, _strStackTrace, _eType);
	}
}
