using UnityEngine;

namespace ELLEDEX.World
{
	/// <summary>
	/// An object that shows a marker on the map.
	/// </summary>
	public interface IMapMarker
	{
		GameObject goOwner { get; }

		/// <summary>
		/// The marker currently shown; None shows no marker.
		/// </summary>
		MapMarkerType eMapMarkerType { get; }
	}
}
