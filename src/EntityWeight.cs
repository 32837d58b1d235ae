using UnityEngine;

using Sirenix.OdinInspector;
using System;

[CreateAssetMenu(fileName = "EntityWeight_", menuName = "Entities/Weight")]
public class EntityWeight : ScriptableObject
{
#if UNITY_EDITOR
	void OnValidate()
	{
		if(m_eWeight == Weight.None)
		{
			m_fMass = 0;
			return;
		}

		if(m_fMass == 0)
		{
			m_fMass = 1;
		}

		UnityEditor.EditorUtility.SetDirty(this);
	}
#endif

	public enum Weight
    {
		None,
		VeryLight,
		Light,
		Heavy,
		VeryHeavy
    }

	[SerializeField] Weight m_eWeight;
	[SerializeField] float m_fMass;
	[SerializeField] float m_fPhysicsEffectForceMultiplier = 1;

	static string[] s_arWeights;

	public static int iWeightLength
    {
		get
        {
			if(s_arWeights == null)
            {
				s_arWeights = Enum.GetNames(typeof(Weight));
			}

			return s_arWeights.Length;
        }
    }

	public Weight eWeight => m_eWeight;
	public float fMass => m_fMass;
	public float fPhysicsEffectForceMultiplier => m_fPhysicsEffectForceMultiplier;
}
