/*
 * Serializable base for one kind of drop, holding its type, an optional percentage chance and
 * virtual hooks that do nothing here. DropManager rolls the chance only when bHasDropChance is
 * set, then asks iGetDropAmountAndDropObjects what to spawn.
 */
using ELLEDEX.Entities.PossessionSystem;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ELLEDEX.DropFramework
{
    [System.Serializable]
    public class DropBase
    {
        #region Variables

        [SerializeField, HideInInspector] protected DropEntry.DropType m_eDropType;
        [SerializeField] protected bool m_bHasDropChance;
        /// <summary>
        /// DropManager compares this against a roll in [0, 100), so 50 drops on rolls under 50 and
        /// 0 never drops.
        /// </summary>
        [SerializeField, Tooltip("Drop Chance in Percent. I.e. 50 = 50% drop chance")] private float m_fDropChancePercentage = 50;

        #endregion

        #region Properties
        public DropEntry.DropType eDropType => m_eDropType;
        public bool bHasDropChance => m_bHasDropChance;
        public float fDropChancePercentage => m_fDropChancePercentage;

        #endregion

        #region Virtual methods
        public virtual void OnDropSpawn(DropObject _dropObject) { }
        public virtual void OnDropPickup(Entities.Entity _entity, DropObject _dropObject) { }
        public virtual void OnEditorValidate() { }
        /// <summary>
        /// Overrides fill both lists in pairs, one drop base and one prefab per spawned object,
        /// because DropManager reads the prefab at each base's index. This default adds nothing but
        /// still reports 1.
        /// </summary>
        public virtual int iGetDropAmountAndDropObjects(System.Collections.Generic.List<DropBase> _liDropBases, System.Collections.Generic.List<DropObject> _liDropObjects, GameConstants.RandomSeedData _seed = null) => 1;
        public virtual int iGetTotalDropAmount() => 0;
        /// <summary>
        /// Returns a memberwise copied version of this instance
        /// </summary>
        public DropBase GetShallowCopy() => (DropBase)this.MemberwiseClone();
        public virtual void OnDispose() { }
        #endregion
    }
}
