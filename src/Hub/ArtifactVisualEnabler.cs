/*
 * On Start, shows the artifact visual only when a guid is set and the collected milestone is
 * unlocked in ProgressionSaveData; otherwise it hides the visual.
 */
using ELLEDEX.PlayerProgression;
using UnityEngine;

namespace ELLEDEX.Hub
{
    public class ArtifactVisualEnabler : MonoBehaviour
    {
        [SerializeField] private GameObject m_goArtifactVisual = null;
        [SerializeField] private string m_strGuid = null;
        [SerializeField] private ProgressionMilestoneBase_SO m_artifactCollectedMilestone = null;

        private void Start()
        {
            // The guid is only checked for being empty; its value is not otherwise read here.
            if (string.IsNullOrEmpty(m_strGuid))
            {
                m_goArtifactVisual.SetActive(false);
                return;
            }
            bool bMilestoneUnlocked = ProgressionSaveData.bIsProgressionMilestoneUnlocked(m_artifactCollectedMilestone);
            m_goArtifactVisual.SetActive(bMilestoneUnlocked);
        }
    }
}
