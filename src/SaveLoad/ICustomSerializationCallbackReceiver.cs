namespace ELLEDEX.SaveLoad
{
	/// <summary>
	/// Data saved through the SaveLoadManager that turns its runtime references into saved keys
	/// before it is written and rebuilds them after it is read back.
	/// </summary>
	public interface ICustomSerializationCallbackReceiver
	{
		void OnBeforeCustomSerialize();

		void OnAfterCustomDeserialize();
	}
}
