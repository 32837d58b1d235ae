// Stand-in for the Unity engine: namespaces the game imports without using anything from them; each holds one small engine type so the imports resolve.
using System;

namespace UnityEngine.Assertions
{
	/// <summary>Thrown by the engine's assertions when one fails.</summary>
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(userMessage != null ? message + " " + userMessage : message)
		{
		}
	}
}

namespace UnityEngine.AI
{
	/// <summary>How far a navigation path reaches its target.</summary>
	public enum NavMeshPathStatus
	{
		PathComplete = 0,
		PathPartial = 1,
		PathInvalid = 2,
	}
}

namespace UnityEngine.Rendering
{
	/// <summary>Whether a renderer casts shadows.</summary>
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3,
	}
}
