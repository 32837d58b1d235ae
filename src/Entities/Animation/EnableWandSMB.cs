using WelroRix.Unity.Animation;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Entities.Animation
{
    /// <summary>
    /// State machine behavior to enable and disable the wand mesh. Controls the wand's visibility through
    /// the lifecycle of casting an ability. Assign the wand container from the Base_Player_Prefab to the Wand entity field in the animator.
    /// </summary>
    public class EnableWandSMB : GenericAnimatorStateMachineBehaviour<EntityVisualComponent>
    {

        /// <summary>
        /// Entrance to the animation state, controls when the staff appears.
        /// </summary>
        /// <param name="animator"></param>
        /// <param name="stateInfo"></param>
        /// <param name="layerIndex"></param>
        protected override void Execute(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The component works out the wand's active state itself; this behaviour only triggers
            // that update on the state hook.
            m_classInstance.UpdateWandActiveState();
        }
    }
}//end of namespace
