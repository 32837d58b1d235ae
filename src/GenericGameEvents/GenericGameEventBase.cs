using System;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    /// <summary>
    /// Base for designer-configured events. Subclasses are serialized polymorphically in arrays, so
    /// subclasses need a parameterless-constructible shape.
    /// </summary>
    [Serializable]
    public abstract class GenericGameEventBase
    {
        public abstract void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null);

        /// <summary>
        /// Used to initialize Event Data with GameObject-Data, like Events that need data synced through the local network.
        /// </summary>
        public virtual void Initialize(GameObject _goEventOwner, GameConstants.RandomSeedData _seedData)
        { }

        /// <summary>
        /// Returns default(T) if no Entity is found, either directly or through an
        /// EntityCollisionHandler. The interactor must not be null, since TryGetComponent is called
        /// on it directly.
        /// </summary>
        protected T GetEntitySubComponent<T>(GameObject _goInteractor) where T : EntitySubComponent
        {
            if (!_goInteractor.TryGetComponent(out Entity entity))
            {
                if (_goInteractor.TryGetComponent(out EntityCollisionHandler collisionHandler))
                    entity = collisionHandler.Entity;
            }

            return (entity == null) ? default(T) : entity.SubComponent<T>();
        }
    }
}
