using WelroRix.Unity.EventManager;
using ELLEDEX.DataConditions;
using ELLEDEX.Interactables;
using UnityEngine;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Encounter.DataConditions
{
	/// This condition cannot compare events!
	/// Since there is no way to listen for this change. Consider it as an independent condition (IsOnly) from the parent object.
	public class InteractableActiveCondition : EncounterDataConditionBase<IsComparer, Interactable>, INonEventBasedConditionOnly
	{
		/// <summary>
		/// Evaluated only on demand; there is no change event to listen for.
		/// </summary>
		protected override bool bGetConditionMetStateInternal( Encounter _checkTarget, Encounter _checkSource = null )
		{
			// An unassigned interactable fails for both Is and IsNot.
			if ( m_eTCompareValue == null ) return false;
			return m_eTCompareValue.bInteractableActive == ( m_eTComparer == IsComparer.Is );
		}
	}
}
