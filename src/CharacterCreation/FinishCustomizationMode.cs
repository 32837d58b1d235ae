namespace ELLEDEX.CharacterCreation
{
	/// <summary>
	/// How a customization session ended.
	/// </summary>
	public enum FinishCustomizationMode
	{
		Confirmed,
		Cancelled,
	}
}
