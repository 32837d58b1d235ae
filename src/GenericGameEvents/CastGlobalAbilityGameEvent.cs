/*
 * Registers a global ability with the GlobalAbilityManager, owned by the interactor's Entity. A
 * new registration object is built from the serialized data, and the owner and a target transform
 * are set on it. The target is either the event owner's transform or the interactor's own
 * transform. Nothing is registered if the interactor is null, has no Entity, or no event owner is
 * given.
 */
using System;
using WelroRix.Singletons;
using ELLEDEX.Entities;
using ELLEDEX.EntityAbilities.GlobalAbilities;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    [Serializable]
    public class CastGlobalAbilityGameEvent : GenericGameEventBase
    {
        [SerializeField] GlobalAbilityRegistrationData m_globalAblityRegistrationData = new GlobalAbilityRegistrationData();
        [SerializeField] bool m_bInteractableIsTarget;
        
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (_goInteractor == null)
            {
                return;
            }
            
            _goInteractor.TryGetComponent(out Entity interactorEntity);
            
            // An event owner is required even when the interactor will be its own target.
            if (interactorEntity == null || _goEventOwner == null)
            {
                Debug.LogError($"Could not find entity to use as entity owner for the global ability invoked by a generic globalAbilityGameEvent!");
                return;
            }
            

            // Owner and target are set on this per-activation object rather than on the serialized
            // field.
            GlobalAbilityRegistrationData _tempRegistrationData =
                new GlobalAbilityRegistrationData(m_globalAblityRegistrationData);

            // Set Target Data
            if (m_bInteractableIsTarget)
            {
                // Interactor is CacheData.OwnerEntity | Interactable is CacheData.Target
                _tempRegistrationData.SetOwnerEntity(interactorEntity);
                _tempRegistrationData.SetTargetTransform(_goEventOwner.transform);
            }
            // Interactor is both CacheData.OwnerEntity and CacheData.Target
            else
            {
                _tempRegistrationData.SetOwnerEntity(interactorEntity);
                _tempRegistrationData.SetTargetTransform(interactorEntity.transform);
            }

            // Register with GlobalAbilityManager
            MonoBehaviourSingleton<GlobalAbilityManager>.Instance.RegisterGlobalAbility(_tempRegistrationData);
        }
    }
}
