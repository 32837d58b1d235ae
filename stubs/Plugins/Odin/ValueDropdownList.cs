// Stand-in for the Odin Inspector plug-in: the value lists that inspector dropdowns offer.
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
	/// <summary>One dropdown entry: the text shown and the value it stands for.</summary>
	public struct ValueDropdownItem<T>
	{
		public string Text;
		public T Value;

		public ValueDropdownItem(string _strText, T _value)
		{
			Text = _strText;
			Value = _value;
		}

		public override string ToString() => Text ?? Value?.ToString() ?? "";
	}

	public class ValueDropdownList<T> : List<ValueDropdownItem<T>>
	{
		public void Add(string _strText, T _value)
		{
			Add(new ValueDropdownItem<T>(_strText, _value));
		}

		/// <summary>Adds the value under its own text.</summary>
		public void Add(T _value)
		{
			Add(new ValueDropdownItem<T>(_value?.ToString(), _value));
		}
	}
}
