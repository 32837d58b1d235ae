/*
 * Places the interactor at the target's position and rotation, but only if the interactor
 * GameObject carries an Entity component; missing references and other interactors are ignored.
 */
using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class TeleportInteractingPlayerGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private Transform m_tTarget = null;
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (_goInteractor == null || m_tTarget == null)
                return;

            if (!_goInteractor.TryGetComponent(out Entity interactingEntity))
                return;

            interactingEntity.transform.SetPositionAndRotation(m_tTarget.position, m_tTarget.rotation);
        }
    }
}
