// Stand-in for the Unity engine: Time, the clock the frame runner advances by a fixed step per frame.
namespace UnityEngine
{
	public static class Time
	{
		internal static bool s_bInFixedStep;
		internal static float s_fDeltaTime;

		public static float time { get; internal set; }

		public static float deltaTime => s_bInFixedStep ? fixedDeltaTime : s_fDeltaTime;

		public static float unscaledTime { get; internal set; }

		public static float unscaledDeltaTime { get; internal set; }

		public static float fixedTime { get; internal set; }

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float timeScale { get; set; } = 1f;

		public static int frameCount { get; internal set; }

		public static float realtimeSinceStartup => unscaledTime;
	}
}
