/*
 * Receives entity collisions: exposes its collision SFX, handler transform, layer and time scale,
 * and resolves collision data, returning a bool.
 */
using ELLEDEX.Audio;
using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.Entities {

    public interface ICollisionReceiver {
        AudioClipData SfxSelfOnCollision { get; }

        Transform tCollisionHandler { get; }

        int iLayer { get; }

        float fTimeScale { get; }

        bool ResolveCollision(EntityCollisionManager.EntityCollisionData _collisionData);
    }
}
