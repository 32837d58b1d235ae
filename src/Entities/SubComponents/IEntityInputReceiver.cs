/*
 * Input receiver that any Unity object can block or unblock, and whose inputs can be reset.
 */
using UnityEngine;

namespace ELLEDEX.Entities.SubComponents {
    public interface IEntityInputReceiver {
        void IAddInputBlocker(Object _blocker);
        void IRemoveInputBlocker(Object _blocker);
        void IResetInputs();
    }
}
