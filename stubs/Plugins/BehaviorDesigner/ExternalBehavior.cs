// Stand-in for the Behavior Designer plug-in: a tree asset, the task list and starting variable values trees copy.
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	/// <summary>
	/// Holds template tasks: a tree given this asset runs its own new tasks of the same types with the templates'
	/// serialized field values (see Behavior for how their variables are shared).
	/// </summary>
	public class ExternalBehavior : ScriptableObject
	{
		private readonly List<Task> m_liTasks = new List<Task>();
		private readonly Dictionary<string, object> m_dictVariables = new Dictionary<string, object>();

		internal IReadOnlyList<Task> Tasks => m_liTasks;

		internal IEnumerable<KeyValuePair<string, object>> Variables => m_dictVariables;

		public void SetTasks(params Task[] _arTasks)
		{
			m_liTasks.Clear();
			m_liTasks.AddRange(_arTasks);
		}

		/// <summary>The value the named variable starts with in each tree given this asset.</summary>
		public void SetVariableValue(string _strName, object _value)
		{
			m_dictVariables[_strName] = _value;
		}
	}
}
