// Stand-in for the Unity engine: ISerializationCallbackReceiver, called around (de)serialization of an object.
namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
