/*
 * Each time Execute runs, sets the left-leg-dominant animator bool on the bound EntityAnimation to
 * false. The call is skipped when no instance is bound.
 */
using WelroRix.Unity.Animation;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Entities.Animation
{
	public class ResetDominantLegSMB : GenericAnimatorStateMachineBehaviour<EntityAnimation>
	{
		protected override void Execute(Animator _animator, AnimatorStateInfo stateInfo, int _iLayerIndex)
		{
		    if (m_classInstance != null)
		    {
		        m_classInstance.SetBool(EntityAnimatorParameters.s_iLeftLegDominantAnimParam, false);
		    }
			
		}
	}
}
