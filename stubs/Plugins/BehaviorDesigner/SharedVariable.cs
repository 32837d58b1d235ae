// Stand-in for the Behavior Designer plug-in: the variables a tree shares between its tasks, found by name.
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	public abstract class SharedVariable
	{
		/// <summary>The name the tree knows the variable by; empty for a task's own unshared value.</summary>
		public string Name { get; set; }

		public abstract object GetValue();

		public abstract void SetValue(object _value);
	}

	public abstract class SharedVariable<T> : SharedVariable
	{
		protected T mValue;

		public T Value
		{
			get { return mValue; }
			set { mValue = value; }
		}

		public override object GetValue()
		{
			return mValue;
		}

		/// <summary>Null sets the type's default value.</summary>
		public override void SetValue(object _value)
		{
			mValue = _value == null ? default : (T)_value;
		}

		public override string ToString()
		{
			return mValue == null ? "(null)" : mValue.ToString();
		}
	}

	[Serializable]
	public class SharedBool : SharedVariable<bool>
	{
	}

	[Serializable]
	public class SharedInt : SharedVariable<int>
	{
	}

	[Serializable]
	public class SharedFloat : SharedVariable<float>
	{
	}

	[Serializable]
	public class SharedVector3 : SharedVariable<Vector3>
	{
	}

	[Serializable]
	public class SharedTransform : SharedVariable<Transform>
	{
	}

	/// <summary>Holds a value set by name before any task declared the variable's type.</summary>
	internal sealed class SharedUntypedVariable : SharedVariable<object>
	{
	}
}
