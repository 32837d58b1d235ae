/*
 * Pairs the reason an ability area stopped with an optional finish-using-ability mode;
 * default(AbilityAreaStopData) gives LifeTimeExpired, the first enum value.
 */
namespace ELLEDEX.AbilityArea {
    public struct AbilityAreaStopData {
        public AbilityAreaStopReason m_abilityAreaStopReason;
        public Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode m_finishUsingAbilityMode;

        /// <summary>
        /// The single-argument form sets the finish mode to None, for stops that carry no finish
        /// mode.
        /// </summary>
        public AbilityAreaStopData(AbilityAreaStopReason _eAbilityAreaStopReason) {
            m_abilityAreaStopReason = _eAbilityAreaStopReason;
            m_finishUsingAbilityMode = Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode.None;
        }

        public AbilityAreaStopData(AbilityAreaStopReason _eAbilityAreaStopReason, Entities.SubComponents.EntityAbilityHandler.FinishUsingAbilityMode _eFinishUsingAbilityMode) {
            m_abilityAreaStopReason = _eAbilityAreaStopReason;
            m_finishUsingAbilityMode = _eFinishUsingAbilityMode;
        }
    }
}
