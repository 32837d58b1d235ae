// Stand-in for the Behavior Designer plug-in: the composite tasks Sequence and Selector, with conditional aborts.
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	/// <summary>Which conditional tasks of a composite are checked again while other tasks run.</summary>
	public enum AbortType
	{
		None,
		/// <summary>Its conditional children that ran, while a later sibling of the composite runs.</summary>
		LowerPriority
	}

	/// <summary>A task with child tasks.</summary>
	public abstract class ParentTask : Task
	{
		[SerializeField] private List<Task> m_liChildren = new List<Task>();

		public List<Task> Children => m_liChildren;
	}

	/// <summary>
	/// Runs its children in order, each to its end: a child still running is updated again on the next update of the
	/// composite (without a new OnStart), the children before it are not run again. When a conditional its abort type
	/// watches returns another status than it did, the running child is aborted (OnConditionalAbort, OnEnd) and the
	/// composite goes on from the watching composite, which starts at that conditional.
	/// </summary>
	public abstract class Composite : ParentTask
	{
		public AbortType abortType;

		private int m_iChild;
		private int m_iStartAt;

		/// <summary>The status of a child that ends the composite with that status (Failure for a sequence).</summary>
		protected abstract TaskStatus eStopStatus { get; }

		public override void OnStart()
		{
			m_iChild = m_iStartAt;
			m_iStartAt = 0;
		}

		public override TaskStatus OnUpdate()
		{
			if (m_iChild < Children.Count && Children[m_iChild].m_bStarted)
			{
				CheckConditionalAborts();
			}
			for (; m_iChild < Children.Count; m_iChild++)
			{
				TaskStatus eStatus = Children[m_iChild].Run();
				if (!m_bStarted || eStatus == TaskStatus.Running || eStatus == eStopStatus)
				{
					return eStatus;
				}
			}
			return eStopStatus == TaskStatus.Failure ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnConditionalAbort()
		{
			EndChild(true);
		}

		public override void OnEnd()
		{
			EndChild(false);
		}

		private void EndChild(bool _bAbort)
		{
			if (m_iChild < Children.Count)
			{
				Children[m_iChild].End(_bAbort);
			}
		}

		/// <summary>Before the running child goes on: the conditionals of the earlier composite children that watch
		/// lower priorities.</summary>
		private void CheckConditionalAborts()
		{
			for (int i = 0; i < m_iChild; i++)
			{
				if (Children[i] is Composite composite && composite.abortType == AbortType.LowerPriority)
				{
					int iChanged = composite.iChangedConditional(composite.m_iChild);
					if (iChanged >= 0)
					{
						EndChild(true);
						m_iChild = i;
						composite.m_iStartAt = iChanged;
						return;
					}
				}
			}
		}

		/// <summary>Updates the conditional children up to _iLast again; the first whose status changed, or -1.</summary>
		private int iChangedConditional(int _iLast)
		{
			for (int i = 0; i <= _iLast && i < Children.Count; i++)
			{
				if (Children[i] is Conditional conditional && conditional.m_eStatus != TaskStatus.Inactive)
				{
					TaskStatus eStatus = conditional.OnUpdate();
					if (eStatus != conditional.m_eStatus)
					{
						conditional.m_eStatus = eStatus;
						return i;
					}
				}
			}
			return -1;
		}
	}

	/// <summary>Runs its children in order until one fails (failure); success when all succeed.</summary>
	public class Sequence : Composite
	{
		protected override TaskStatus eStopStatus => TaskStatus.Failure;
	}

	/// <summary>Runs its children in order until one succeeds (success); failure when all fail.</summary>
	public class Selector : Composite
	{
		protected override TaskStatus eStopStatus => TaskStatus.Success;
	}
}
