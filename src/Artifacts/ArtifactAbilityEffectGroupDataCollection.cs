/*
 * Groups an artifact's effect-group changes for one ability into three power tiers: min, medium
 * and max. Each tier has a list of ArtifactAbilityEffectGroupData entries that modify the
 * ability's existing groups, plus a list of plain AbilityEffectGroupData that the artifact adds.
 * Desync checks compare each modify list's length with the matching list on the stored ability.
 * The medium and max tiers are displayed only for a powered ability. The colour helpers tint each
 * add list blue, yellow or red while it is empty, and switch to the shared modified colour once it
 * has entries.
 */
using System.Collections.Generic;
using UnityEngine;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.EntityAbilities;

namespace ELLEDEX.Artifacts
{
    [System.Serializable]
    public class ArtifactAbilityEffectGroupDataCollection
    {
        /// <summary>
        /// The ability these tier lists mirror. The desync checks read its three effect-group
        /// lists, and a null ability counts as in sync.
        /// </summary>
        [SerializeField] [HideInInspector] private AbilityBase m_ability;
        [SerializeField] [HideInInspector] private AbilityUsageData.AbilityPowerlevel m_areasPowerLevel;
        [SerializeField] [HideInInspector] private ArtifactData m_artifact;
        /// <summary>
        /// Gates the display of the medium and max tiers; the min tier has no such check.
        /// </summary>
        [SerializeField] [HideInInspector] private bool m_bIsAbilityPowered;


        //==============================

        [SerializeField] private List<ArtifactAbilityEffectGroupData> m_liMinArtifactAbilityEffectGroupData;
        [SerializeField] private List<ArtifactAbilityEffectGroupData> m_liMediumArtifactAbilityEffectGroupData;
        [SerializeField] private List<ArtifactAbilityEffectGroupData> m_liMaxArtifactAbilityEffectGroupData;

        //==============================

        #region ~~ Editor Display ~~

        private Color GetColor(bool _bValue)
        {
            if (!_bValue)
                return AbilityBase.UnmodifiedColor;
            else
                return AbilityBase.ModifiedColor;
        }

        //==========

        private Color Blue
        {
            // The tier tints are built fresh on each read from RGBA components in the 0 to 1
            // range, with full alpha.
            get { return new Color(0, 0.8f, 1, 1); }
        }

        private Color Yellow
        {
            get { return new Color(1, 0.92f, 0.16f, 1); }
        }

        private Color Red
        {
            get { return new Color(1, 0.2f, 0.1f, 1); }
        }

        //==========

        private bool bShowMediumEffectGroups
        {
            // The medium list is shown only for a powered ability and only once the list exists.
            // The tier lists have no field initializer, so the null test matters here.
            get { return m_bIsAbilityPowered && m_liMediumArtifactAbilityEffectGroupData != null; }
        }

        private bool bShowMaxEffectGroups
        {
            get { return m_bIsAbilityPowered && m_liMaxArtifactAbilityEffectGroupData != null; }
        }

        //==========

        private Color MinAdditionalColor
        {
            // Blue while the min add list is empty, and the shared modified colour once it holds
            // an entry. The medium and max versions follow the same rule with yellow and red.
            get
            {
                if (!bHasAdditionalMinEffectGroupData)
                {
                    return Blue;
                }
                else
                {
                    return AbilityBase.ModifiedColor;
                }
            }
        }

        private bool bHasAdditionalMinEffectGroupData
        {
            // Reads Count without a null test, which relies on the add list's field initializer.
            get { return m_liAddMinAbilityEffectGroupData.Count > 0; }
        }

        private Color MediumAdditionalColor
        {
            get
            {
                if (!bHasAdditionalMediumEffectGroupData)
                {
                    return Yellow;
                }
                else
                {
                    return AbilityBase.ModifiedColor;
                }
            }
        }

        private bool bHasAdditionalMediumEffectGroupData
        {
            get { return m_liAddMediumAbilityEffectGroupData.Count > 0; }
        }

        private Color MaxAdditionalColor
        {
            get
            {
                if (!bHasAdditionalMaxEffectGroupData)
                {
                    return Red;
                }
                else
                {
                    return AbilityBase.ModifiedColor;
                }
            }
        }

        private bool bHasAdditionalMaxEffectGroupData
        {
            get { return m_liAddMaxAbilityEffectGroupData.Count > 0; }
        }

        #endregion

        //==============================

        public List<ArtifactAbilityEffectGroupData> liMinArtifactAbilityEffectGroupData
        {
            // Returns the field's list object itself, which may be null because the tier lists
            // have no initializer.
            get { return m_liMinArtifactAbilityEffectGroupData; }
        }

        public List<ArtifactAbilityEffectGroupData> liMediumArtifactAbilityEffectGroupData
        {
            get { return m_liMediumArtifactAbilityEffectGroupData; }
        }

        public List<ArtifactAbilityEffectGroupData> liMaxArtifactAbilityEffectGroupData
        {
            get { return m_liMaxArtifactAbilityEffectGroupData; }
        }

        //==============================

        [SerializeField] private List<AbilityEffectGroupData> m_liAddMinAbilityEffectGroupData = new List<AbilityEffectGroupData>();
        [SerializeField] private List<AbilityEffectGroupData> m_liAddMediumAbilityEffectGroupData = new List<AbilityEffectGroupData>();
        [SerializeField] private List<AbilityEffectGroupData> m_liAddMaxAbilityEffectGroupData = new List<AbilityEffectGroupData>();

        //==========

        public bool bAddsMinAbilityEffectGroupData
        {
            // These public counterparts of the bHasAdditional checks give code outside the editor
            // display a way to ask whether a tier adds groups. Each is true from one entry upward.
            get { return m_liAddMinAbilityEffectGroupData.Count > 0; }
        }

        public bool bAddsMediumAbilityEffectGroupData
        {
            get { return m_liAddMediumAbilityEffectGroupData.Count > 0; }
        }

        public bool bAddsMaxAbilityEffectGroupData
        {
            get { return m_liAddMaxAbilityEffectGroupData.Count > 0; }
        }

        //==========

        public List<AbilityEffectGroupData> liAddMinAbilityEffectGroupData
        {
            // Returns the field's own list, so changes made through it change this collection.
            get { return m_liAddMinAbilityEffectGroupData; }
        }

        public List<AbilityEffectGroupData> liAddMediumAbilityEffectGroupData
        {
            get { return m_liAddMediumAbilityEffectGroupData; }
        }

        public List<AbilityEffectGroupData> liAddMaxAbilityEffectGroupData
        {
            get { return m_liAddMaxAbilityEffectGroupData; }
        }

        //==============================

        private bool bMinEffectGroupsDesynced
        {
            // True when the min list and the ability's liAbilityEffectGroups differ in length. For
            // example, 3 ability groups and 2 entries gives true, and 3 against 3 gives false.
            // With no ability the result is false.
            get
            {
                if (m_ability != null)
                {
                    return m_ability?.liAbilityEffectGroups.Count != m_liMinArtifactAbilityEffectGroupData.Count;
                }

                return false;
            }
        }

        private bool bMediumEffectGroupsDesynced
        {
            get
            {
                if (m_ability != null)
                {
                    // Same length comparison for the medium tier, against
                    // liMediumAbilityEffectGroups.
                    return m_ability?.liMediumAbilityEffectGroups.Count != m_liMediumArtifactAbilityEffectGroupData.Count;
                }

                return false;
            }
        }

        private bool bMaxEffectGroupsDesynced
        {
            get
            {
                if (m_ability != null)
                {
                    // Same length comparison for the max tier, against
                    // liMaximumAbilityEffectGroups.
                    return m_ability?.liMaximumAbilityEffectGroups.Count != m_liMaxArtifactAbilityEffectGroupData.Count;
                }

                return false;
            }
        }

        //==============================

        private void EditorDrawMinEffectGroupsRefreshButton()
        {
        }

        private void EditorDrawMediumEffectGroupsRefreshButton()
        {
        }

        private void EditorDrawMaxEffectGroupsRefreshButton()
        {
        }

        private void EditorDrawEffectGroupsRefreshButton(List<ArtifactAbilityEffectGroupData> _liArtifactEffectGroupData, AbilityUsageData.AbilityPowerlevel _ePowerLevel)
        {
        }

        //==========

        private void EditorBeginDrawMinEffectGroupListElement(int _iIndex)
        {
        }

        private void EditorBeginDrawMediumEffectGroupListElement(int _iIndex)
        {
        }

        private void EditorBeginDrawMaxEffectGroupListElement(int _iIndex)
        {
        }

        private void EditorBeginDrawEffectGroupListElement(bool _bEffectGroupDesynced, int _iIndex)
        {
        }

        //==========

        private void EditorEndDrawMinEffectGroupListElement(int _iIndex)
        {
        }

        private void EditorEndDrawMediumEffectGroupListElement(int _iIndex)
        {
        }

        private void EditorEndDrawMaxEffectGroupListElement(int _iIndex)
        {
        }

        private void EditorEndDrawEffectGroupListElement(int _iListCount, bool _bEffectGroupDesynced, int _iIndex)
        {
        }

        //==============================
    }
}
