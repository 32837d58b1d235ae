namespace ELLEDEX.LoadingScreenSystem
{
	/// <summary>
	/// The kind of screen transition; each kind fades in and out at its own speed.
	/// </summary>
	public enum TransitionType
	{
		Fade,
		Short,
		Medium,
		Long,
		AreaTransition,
		RespawnTransition,
	}
}
