/*
 * Flags for sleep state; Asleep is -1, so its bits include EffectHandlerUpdates.
 */
using System;

namespace ELLEDEX.Entities {
    [Flags]
    public enum EntitySleepMode {
        NotAsleep = 0,
        EffectHandlerUpdates = 1,
        Asleep = -1 
    }
}
