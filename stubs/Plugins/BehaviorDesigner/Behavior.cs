// Stand-in for the Behavior Designer plug-in: the tree component, running a list of tasks (and their children) in order.
using System;
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	/// <summary>
	/// A tree of the stand-in: a plain list of tasks. While enabled, each frame it runs the list from the top in
	/// order: a task that succeeds ends and the next one runs, a task still running ends the frame's pass (it goes
	/// on next frame without a new OnStart), a failing task ends the pass. The next frame starts over at the top, so
	/// the tasks before a running one are checked again each frame; when one of them fails or runs, the tasks after
	/// it that were running are aborted (OnConditionalAbort, OnEnd). A composite in the list runs its children as
	/// Behavior Designer does (see Composite).
	/// A task's SharedVariable field is one of the tree's variables, found by name: by the variable's Name when it
	/// has one, by the field's name when the field is empty; a variable given without a name stays the task's own.
	/// </summary>
	public abstract class Behavior : MonoBehaviour
	{
		private readonly List<Task> m_liTasks = new List<Task>();
		private readonly Dictionary<string, SharedVariable> m_dictVariables = new Dictionary<string, SharedVariable>();
		private ExternalBehavior m_externalBehavior;
		private bool m_bRunning;

		/// <summary>The asset the tree takes its tasks from: setting it ends the current tasks and gives the tree
		/// its own copies of the asset's tasks and variables.</summary>
		public ExternalBehavior ExternalBehavior
		{
			get { return m_externalBehavior; }
			set
			{
				m_externalBehavior = value;
				List<Task> liTasks = new List<Task>();
				if (value != null)
				{
					foreach (Task template in value.Tasks)
					{
						liTasks.Add(CopyTask(template));
					}
				}
				ReplaceTasks(liTasks, value?.Variables);
			}
		}

		/// <summary>True between EnableBehavior and DisableBehavior.</summary>
		public bool IsRunning => m_bRunning;

		/// <summary>Gives the tree these task objects to run (replacing its current tasks and variables).</summary>
		public void SetTasks(params Task[] _arTasks)
		{
			ReplaceTasks(new List<Task>(_arTasks), null);
		}

		public void EnableBehavior()
		{
			if (m_bRunning)
			{
				return;
			}
			m_bRunning = true;
			AwakeTasks();
		}

		/// <summary>Stops the tree; unless paused, the running tasks end and the next start begins at the top.</summary>
		public void DisableBehavior(bool _bPause = false)
		{
			if (!m_bRunning)
			{
				return;
			}
			m_bRunning = false;
			if (!_bPause)
			{
				EndTasksFrom(0, false);
			}
		}

		public SharedVariable GetVariable(string _strName)
		{
			return _strName != null && m_dictVariables.TryGetValue(_strName, out SharedVariable variable) ? variable : null;
		}

		/// <summary>Sets the named variable; a name no task uses yet keeps the value for the task that declares it.</summary>
		public void SetVariableValue(string _strName, object _value)
		{
			SharedVariable variable = GetVariable(_strName);
			if (variable == null)
			{
				variable = new SharedUntypedVariable { Name = _strName };
				m_dictVariables[_strName] = variable;
			}
			variable.SetValue(_value);
		}

		public T FindTask<T>() where T : Task
		{
			foreach (Task task in AllTasks(m_liTasks))
			{
				if (task is T found)
				{
					return found;
				}
			}
			return null;
		}

		public List<T> FindTasks<T>() where T : Task
		{
			List<T> liFound = new List<T>();
			foreach (Task task in AllTasks(m_liTasks))
			{
				if (task is T found)
				{
					liFound.Add(found);
				}
			}
			return liFound;
		}

		protected virtual void Update()
		{
			if (m_bRunning)
			{
				Tick();
			}
		}

		/// <summary>One pass over the task list, as the tree's Update makes it each frame.</summary>
		public void Tick()
		{
			AwakeTasks();
			for (int i = 0; i < m_liTasks.Count; i++)
			{
				Task task = m_liTasks[i];
				TaskStatus eStatus = task.Run();
				if (!m_bRunning || i >= m_liTasks.Count || m_liTasks[i] != task)
				{
					// A task disabled the tree or replaced its tasks.
					return;
				}
				if (eStatus == TaskStatus.Running || eStatus == TaskStatus.Failure)
				{
					EndTasksFrom(i + 1, true);
					return;
				}
			}
		}

		private void AwakeTasks()
		{
			foreach (Task task in new List<Task>(AllTasks(m_liTasks)))
			{
				if (!task.m_bAwoken)
				{
					task.m_bAwoken = true;
					task.OnAwake();
				}
			}
		}

		private void EndTasksFrom(int _iFirst, bool _bAbort)
		{
			for (int i = _iFirst; i < m_liTasks.Count; i++)
			{
				m_liTasks[i].End(_bAbort);
			}
		}

		/// <summary>The tasks and, after each composite, its children, in the order they run.</summary>
		private static IEnumerable<Task> AllTasks(IEnumerable<Task> _tasks)
		{
			foreach (Task task in _tasks)
			{
				yield return task;
				if (task is ParentTask parent)
				{
					foreach (Task child in AllTasks(parent.Children))
					{
						yield return child;
					}
				}
			}
		}

		private void ReplaceTasks(List<Task> _liTasks, IEnumerable<KeyValuePair<string, object>> _initialValues)
		{
			EndTasksFrom(0, false);
			m_liTasks.Clear();
			m_dictVariables.Clear();
			if (_initialValues != null)
			{
				foreach (KeyValuePair<string, object> pair in _initialValues)
				{
					SetVariableValue(pair.Key, pair.Value);
				}
			}
			foreach (Task task in AllTasks(_liTasks))
			{
				task.Owner = this;
				task.m_bAwoken = false;
				task.m_bStarted = false;
				task.m_eStatus = TaskStatus.Inactive;
				BindVariables(task);
			}
			m_liTasks.AddRange(_liTasks);
		}

		/// <summary>Points the task's empty or named SharedVariable fields at the tree's variables of those names.</summary>
		private void BindVariables(Task _task)
		{
			foreach (FieldInfo field in SharedVariableFields(_task.GetType()))
			{
				SharedVariable current = (SharedVariable)field.GetValue(_task);
				if (current != null && string.IsNullOrEmpty(current.Name))
				{
					continue;
				}
				string strName = current != null ? current.Name : field.Name;
				SharedVariable variable = GetVariable(strName);
				if (variable == null || variable is SharedUntypedVariable)
				{
					SharedVariable typed = current ?? (SharedVariable)Activator.CreateInstance(field.FieldType, true);
					typed.Name = strName;
					if (variable != null)
					{
						typed.SetValue(variable.GetValue());
					}
					m_dictVariables[strName] = typed;
					variable = typed;
				}
				if (!field.FieldType.IsInstanceOfType(variable))
				{
					throw new InvalidOperationException($"Tree variable '{strName}' is a {variable.GetType().Name}, but {_task.GetType().Name}.{field.Name} is a {field.FieldType.Name}.");
				}
				field.SetValue(_task, variable);
			}
		}

		private static IEnumerable<FieldInfo> SharedVariableFields(Type _type)
		{
			for (Type type = _type; type != null && type != typeof(Task); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(SharedVariable).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
					{
						yield return field;
					}
				}
			}
		}

		/// <summary>
		/// A new task of the template's type with the template's serialized fields (public or [SerializeField]; lists
		/// and arrays copied); its own unnamed variables are copied, named or empty ones are bound to this tree's
		/// variables.
		/// </summary>
		private static Task CopyTask(Task _template)
		{
			Type type = _template.GetType();
			Task copy = (Task)Activator.CreateInstance(type, true);
			for (Type t = type; t != null && t != typeof(Task); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || !(field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
					{
						continue;
					}
					object value = field.GetValue(_template);
					if (value is SharedVariable variable && string.IsNullOrEmpty(variable.Name))
					{
						SharedVariable own = (SharedVariable)Activator.CreateInstance(variable.GetType(), true);
						own.SetValue(variable.GetValue());
						value = own;
					}
					else if (value is Array array)
					{
						value = array.Clone();
					}
					else if (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
					{
						value = Activator.CreateInstance(value.GetType(), value);
					}
					field.SetValue(copy, value);
				}
			}
			if (copy is ParentTask parent)
			{
				for (int i = 0; i < parent.Children.Count; i++)
				{
					parent.Children[i] = CopyTask(parent.Children[i]);
				}
			}
			return copy;
		}
	}

	public class BehaviorTree : Behavior
	{
	}
}
