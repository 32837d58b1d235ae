/*
 * Unlocks an ability on the player entity controller by the spell reference's asset GUID,
 * optionally showing an info popup; a reference whose runtime key is invalid is skipped.
 */
using ELLEDEX.Entities.PossessionSystem;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ELLEDEX.GenericGameEvents
{
    public class UnlockSpellGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private AssetReference m_spellReference = null;
        [SerializeField]
        private bool m_bShowInfoPopUp = false;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (!m_spellReference.RuntimeKeyIsValid())
                return;

            PlayerEntityController.UnlockAbility(m_spellReference.AssetGUID, m_bShowInfoPopUp);
        }
    }
}
