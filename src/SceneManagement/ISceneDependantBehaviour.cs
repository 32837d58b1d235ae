using System;

namespace ELLEDEX.SceneManagement
{
	/// <summary>
	/// A scene object that is only active while the scene it lives in is fully loaded. It
	/// registers through s_registerSceneDependantObjectEvent, which the UnitySceneManager handles:
	/// the object is told it is registered, and then whenever its scene has been loaded or is
	/// about to be unloaded.
	/// </summary>
	public interface ISceneDependantBehaviour
	{
		public static Action<ISceneDependantBehaviour> s_registerSceneDependantObjectEvent = UnitySceneManager.RegisterSceneDependantBehaviour;

		public static Action<ISceneDependantBehaviour> s_unregisterSceneDependantObjectEvent = UnitySceneManager.UnregisterSceneDependantBehaviour;

		void OnSceneDependantBehaviourRegistered();

		void OnDependantSceneLoaded();

		void OnDependantSceneUnloaded();
	}
}
