using UnityEngine;

namespace ELLEDEX.ProgressionMilestoneSystem
{
	/// <summary>
	/// An object that others wait for until it has finished initializing, e.g. before checking
	/// conditions that depend on it.
	/// </summary>
	public interface IWaitForInitialize
	{
		public delegate void InitializationFunction(IWaitForInitialize _initializer);

		/// <summary>
		/// Raised once when the initialization has finished.
		/// </summary>
		event InitializationFunction OnWaitForInitializeDone;

		bool bInitialized { get; }

		/// <summary>
		/// The object that is turned on or off by the milestones waiting for it.
		/// </summary>
		GameObject goMilestoneEnabledObject { get; }
	}
}
