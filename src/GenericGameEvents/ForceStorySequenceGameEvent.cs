/*
 * On activation, makes the configured story sequence the active one through the static
 * StoryStateHandler; interactor and owner are ignored.
 */
using ELLEDEX.World.Story;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class ForceStorySequenceGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private StorySequence_SO m_storySequenceSO = null;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            StoryStateHandler.SetActiveStorySequence(m_storySequenceSO);
        }
    }
}
