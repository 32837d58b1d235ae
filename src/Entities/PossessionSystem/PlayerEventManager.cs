/*
 * Event manager typed to PlayerEvent, adding nothing to UnityEventManager.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;

namespace ELLEDEX.Entities.PossessionSystem
{
	public class PlayerEventManager : UnityEventManager<PlayerEvent>
	{

	}
}
