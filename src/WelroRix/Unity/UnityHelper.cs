using UnityEngine;

namespace WelroRix.Unity
{
    public static class UnityHelper
    {
        private static int s_iPhysicsBlockers;

        /// <summary>
        /// Layer number of a mask that holds exactly one layer (the lowest one if it holds more);
        /// -1 for an empty mask.
        /// </summary>
        public static int SingularLayerMaskToLayerNumber(this LayerMask _layerMask)
        {
            int iMask = _layerMask.value;
            for (int i = 0; i < 32; i++)
            {
                if ((iMask & (1 << i)) != 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Pauses the physics simulation until every blocker has been removed again.
        /// </summary>
        public static void AddPhysicsBlocker()
        {
            s_iPhysicsBlockers++;
            Physics.autoSimulation = false;
        }

        public static void RemovePhysicsBlocker()
        {
            if (s_iPhysicsBlockers > 0)
            {
                s_iPhysicsBlockers--;
            }

            if (s_iPhysicsBlockers == 0)
            {
                Physics.autoSimulation = true;
            }
        }
    }
}
