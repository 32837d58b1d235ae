// Stand-in for the Unity engine: ScriptableObject, a data asset that lives outside scenes.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type _type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(_type, true);
			so.name = "";
			EngineLoop.InitScriptableObject(so);
			return so;
		}

		public void SetDirty()
		{
		}
	}
}
