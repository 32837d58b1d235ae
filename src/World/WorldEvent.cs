using WelroRix.Unity.EventManager;

namespace ELLEDEX.World
{
	/// <summary>
	/// Events of the game world, raised through UnityEventManager&lt;WorldEvent&gt;.
	/// </summary>
	public class WorldEvent : GameEvent
	{
	}

	/// <summary>
	/// The players entered a portal: a teleport has started.
	/// </summary>
	public class PortalEnteredEvent : WorldEvent
	{
	}

	/// <summary>
	/// The players left the portal: the teleport has finished and the screen is uncovered.
	/// </summary>
	public class PortalExitedEvent : WorldEvent
	{
	}
}
