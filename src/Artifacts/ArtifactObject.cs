/*
 * Places a pickable artifact in the world that shows its icon and name, and grants the artifact to
 * a player entity on contact. A trigger hit from a collider with an EntityCollisionHandler whose
 * Entity is tagged Player calls OnPickUp. OnPickUp adds the artifact to that player's controller
 * through the possession manager, notifies OnArtifactPickUp listeners and destroys the object.
 * Line-of-sight registration waits for the manager's creation callback if the manager does not
 * exist yet.
 */
using System;
using WelroRix.Singletons;
using ELLEDEX.LineOfSight;
using TMPro;
using UnityEngine;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;

namespace ELLEDEX.Artifacts
{
    public class ArtifactObject : MonoBehaviour, ILineOfSightObject
    {
        [SerializeField] private ArtifactData m_artifactData;
        [SerializeField] private SpriteRenderer m_spriteRenderer;
        [SerializeField] private TextMeshPro m_txtName;

        /// <summary>
        /// Set before Destroy because Unity removes the object only at the end of the frame, so
        /// further trigger hits in that frame would otherwise grant the artifact again.
        /// </summary>
        private bool m_bDestroyed;

        public ArtifactData ArtifactData => m_artifactData;
        public ILineOfSightObject.LineOfSightObjectType ILineOfSightObjectType => ILineOfSightObject.LineOfSightObjectType.None;
        public Action<ILineOfSightObject, bool> OnLineOfSightVisibilityChanged { get; set; }
        public event Action<ArtifactObject> OnArtifactPickUp;

        private void Awake()
        {
            UpdateVisuals();
        }

        /// <summary>
        /// Each of the renderer, the text and the data may be missing; without data, the sprite is
        /// cleared and the text shows a placeholder key.
        /// </summary>
        private void UpdateVisuals()
        {
            if (m_spriteRenderer != null)
            {
                m_spriteRenderer.sprite = m_artifactData != null ? m_artifactData.Icon : null;
            }

            if (m_txtName != null)
            {
                m_txtName.text = m_artifactData != null ? m_artifactData.strGetName() : "ARTIFACT_NO_DATA";
            }
        }

        /// <summary>
        /// OnArtifactPickUp fires only from OnPickUp; listeners are released here when the object
        /// is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            OnArtifactPickUp = null;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (m_artifactData == null) return;
            if (m_bDestroyed) return;

            // Colliders without an EntityCollisionHandler are ignored, as are entities without the
            // Player tag.
            EntityCollisionHandler entityCollisionHandler = other.GetComponent<EntityCollisionHandler>();
            if (entityCollisionHandler == null) return;

            Entity entity = entityCollisionHandler.Entity;
            if (entity != null && entity.CompareTag("Player"))
                OnPickUp(entity);
        }

        /// <summary>
        /// The artifact is granted first, then the flag is set, then listeners run while the object
        /// still exists, and only then is it queued for destruction.
        /// </summary>
        public void OnPickUp(Entity _entity)
        {
            UnlockArtifact(_entity);

            m_bDestroyed = true;
            OnArtifactPickUp?.Invoke(this);
            Destroy(gameObject);
        }

        private void UnlockArtifact(Entity _entity)
        {
            // If no controller is returned for the entity's player id, nothing is added, but
            // OnPickUp still notifies listeners and destroys the object.
            PlayerEntityController playerController = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(_entity.iPlayerId);
            playerController?.AddArtifact(m_artifactData, ArtifactChangeSource.Pickup);
        }

        /// <summary>
        /// Unlike UpdateVisuals, this assumes the data, renderer and text are all non-null.
        /// </summary>
        public void SetArtifactData(ArtifactData _artifactData)
        {
            m_artifactData = _artifactData;
            m_spriteRenderer.sprite = _artifactData.Icon;
            m_txtName.text = _artifactData.strGetName();
        }

        public void IRegisterLineOfSightObject()
        {
            // Unsubscribing before a possible resubscribe keeps at most one pending callback when
            // this runs again from OnInstanceCreated.
            MonoBehaviourSingleton<LineOfSightManager>.OnInstanceCreated -= IRegisterLineOfSightObject;
            if (MonoBehaviourSingleton<LineOfSightManager>.Instance != null)
            {
                MonoBehaviourSingleton<LineOfSightManager>.Instance.RegisterLineOfSightObject(this, false);
                return;
            }
            MonoBehaviourSingleton<LineOfSightManager>.OnInstanceCreated += IRegisterLineOfSightObject;
        }

        public void IUnregisterLineOfSightObject()
        {
            LineOfSightManager _instance = MonoBehaviourSingleton<LineOfSightManager>.Instance;
            if (_instance != null)
                _instance.UnregisterLineOfSightObject(this);
        }

        public Transform IGetLineOfSightReferencePoint() => transform;
        /// <summary>
        /// The visual hooks do nothing, so line-of-sight changes have no visible effect on
        /// artifacts.
        /// </summary>
        public void IOnScreenStateChanged(bool _bIsOnScreen) { }
        public void IEnableVisuals(bool _bEnable) { }
        public GameObject IGetColliderGameObject() => gameObject;
        public GameObject IGetParentGameObject() => gameObject;
        public void IOnPlayerLineOfSightStateChanged(bool _bInLineOfSight) => IEnableVisuals(_bInLineOfSight);
    }
}
