/*
 * Applies a fixed change to a player progression resource through the static
 * PlayerEntityController.ModifyResource. The interactor is not passed on, so the change is not
 * tied to the entity that triggered it.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using static ELLEDEX.PlayerProgression.PlayerResources;
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    [Serializable]
    public class ModifyProgressionResourceGameEvent : GenericGameEventBase
    {
        #region Variables

        [SerializeField] private ResourceType m_eResourceType = ResourceType.Currency;
        /// <summary>
        /// Signed amount applied to the resource; the default grants 100, and a negative value
        /// subtracts.
        /// </summary>
        [SerializeField] private int m_iModifyValue = 100;

        private static readonly Sirenix.OdinInspector.ValueDropdownList<ResourceType> s_liValidResourceTypes = new Sirenix.OdinInspector.ValueDropdownList<ResourceType>()
        {
            ResourceType.Currency,
            ResourceType.Sigils
        };
        #endregion Variables

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            PlayerEntityController.ModifyResource(m_eResourceType, m_iModifyValue);
        }
    }
}
