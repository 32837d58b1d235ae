// Stand-in for the Rewired plug-in: the kinds of update loop, input event and controller.
namespace Rewired
{
	public enum UpdateLoopType
	{
		Update,
		FixedUpdate
	}

	/// <summary>When an input event delegate is called for its action (each once per input tick at most).</summary>
	public enum InputActionEventType
	{
		/// <summary>Every tick.</summary>
		Update,
		/// <summary>Every tick, whatever the action's state.</summary>
		All,
		/// <summary>While the button is held.</summary>
		ButtonPressed,
		/// <summary>On the tick the button goes down.</summary>
		ButtonJustPressed,
		/// <summary>On the tick the button comes up.</summary>
		ButtonJustReleased,
		/// <summary>While the axis is not zero.</summary>
		AxisActive,
		/// <summary>While the axis is not zero, and on the tick it returns to zero.</summary>
		AxisActiveOrJustInactive
	}

	public enum ControllerType
	{
		Keyboard,
		Mouse,
		Joystick,
		Custom
	}
}
