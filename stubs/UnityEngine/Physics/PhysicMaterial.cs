// Stand-in for the Unity engine: PhysicMaterial, friction and bounce of a collider (kept as state).
namespace UnityEngine
{
	public enum PhysicMaterialCombine
	{
		Average = 0,
		Multiply = 1,
		Minimum = 2,
		Maximum = 3,
	}

	public class PhysicMaterial : Object
	{
		public PhysicMaterial()
		{
		}

		public PhysicMaterial(string _strName) => name = _strName;

		public float dynamicFriction { get; set; } = 0.6f;

		public float staticFriction { get; set; } = 0.6f;

		public float bounciness { get; set; }

		public PhysicMaterialCombine frictionCombine { get; set; }

		public PhysicMaterialCombine bounceCombine { get; set; }
	}
}
