// Stand-in for the Behavior Designer plug-in: the task base that the game's tree actions and conditionals derive from.
using System;
using System.Collections;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	public enum TaskStatus
	{
		Inactive,
		Failure,
		Success,
		Running
	}

	/// <summary>
	/// One step of a tree. The tree that runs it calls OnAwake once, OnStart when the task begins, OnUpdate each
	/// frame it is reached, OnEnd when it finishes, and OnConditionalAbort (then OnEnd) when an earlier task
	/// interrupts it while it was running.
	/// </summary>
	public abstract class Task
	{
		internal bool m_bAwoken;
		internal bool m_bStarted;
		/// <summary>What OnUpdate returned last.</summary>
		internal TaskStatus m_eStatus;

		/// <summary>The tree that runs this task.</summary>
		public Behavior Owner { get; internal set; }

		public GameObject gameObject => Owner != null ? Owner.gameObject : null;

		public Transform transform => Owner != null ? Owner.transform : null;

		public virtual void OnAwake()
		{
		}

		public virtual void OnStart()
		{
		}

		public virtual TaskStatus OnUpdate()
		{
			return TaskStatus.Success;
		}

		public virtual void OnEnd()
		{
		}

		public virtual void OnConditionalAbort()
		{
		}

		public virtual void OnDrawGizmos()
		{
		}

		/// <summary>One update as its tree makes it: OnStart when the task begins, OnUpdate, OnEnd unless it runs on (or
		/// was ended meanwhile, by its tree being stopped or given other tasks).</summary>
		internal TaskStatus Run()
		{
			if (!m_bStarted)
			{
				m_bStarted = true;
				OnStart();
			}
			m_eStatus = OnUpdate();
			if (m_eStatus != TaskStatus.Running && m_bStarted)
			{
				m_bStarted = false;
				OnEnd();
			}
			return m_eStatus;
		}

		/// <summary>Ends the task if it has begun, with OnConditionalAbort first when _bAbort.</summary>
		internal void End(bool _bAbort)
		{
			if (m_bStarted)
			{
				m_bStarted = false;
				if (_bAbort)
				{
					OnConditionalAbort();
				}
				OnEnd();
			}
		}

		public T GetComponent<T>()
		{
			return Owner.GetComponent<T>();
		}

		/// <summary>Runs the routine on the owning tree's component.</summary>
		public Coroutine StartCoroutine(IEnumerator _routine)
		{
			return Owner.StartCoroutine(_routine);
		}
	}

	public abstract class Action : Task
	{
	}

	public abstract class Conditional : Task
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TaskDescriptionAttribute : Attribute
	{
		public string Description;

		public TaskDescriptionAttribute(string _strDescription)
		{
			Description = _strDescription;
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
	public sealed class TooltipAttribute : Attribute
	{
		public string Tooltip;

		public TooltipAttribute(string _strTooltip)
		{
			Tooltip = _strTooltip;
		}
	}
}
