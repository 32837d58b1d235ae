// Stand-in for the Odin Inspector plug-in's Sirenix.Utilities: the sequence helpers the game calls.
using System;
using System.Collections.Generic;

namespace Sirenix.Utilities
{
	public static class LinqExtensions
	{
		/// <summary>Runs the action on every element, in order, and returns the sequence.</summary>
		public static IEnumerable<T> ForEach<T>(this IEnumerable<T> _source, Action<T> _action)
		{
			foreach (T item in _source)
			{
				_action(item);
			}
			return _source;
		}
	}
}
