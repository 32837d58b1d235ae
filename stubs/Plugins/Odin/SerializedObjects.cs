// Stand-in for the Odin Serializer plug-in: the script bases whose [OdinSerialize] fields the engine copies like its own.
using UnityEngine;

namespace Sirenix.OdinInspector
{
	public abstract class SerializedMonoBehaviour : MonoBehaviour
	{
	}

	public abstract class SerializedScriptableObject : ScriptableObject
	{
	}
}
