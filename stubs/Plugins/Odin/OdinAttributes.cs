// Stand-in for the Odin Inspector plug-in: the inspector attributes the game's files carry (no inspector here).
using System;

namespace Sirenix.OdinInspector
{
	/// <summary>Put on an attribute class: its own attributes apply to every member it tags.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class IncludeMyAttributesAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public sealed class TitleAttribute : Attribute
	{
		public string Title;

		public TitleAttribute(string _strTitle)
		{
			Title = _strTitle;
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class ShowInInspectorAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class ReadOnlyAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public sealed class ShowIfAttribute : Attribute
	{
		public string Condition;

		public ShowIfAttribute(string _strCondition)
		{
			Condition = _strCondition;
		}
	}
}
