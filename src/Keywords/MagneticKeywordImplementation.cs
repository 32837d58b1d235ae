/*
 * On apply, this instance registers itself as a magnetic source on the entity's material
 * component, if there is one. It also spawns a pooled MagneticTrigger at the entity, parented to
 * it and owned by it. Removal unregisters the source, disposes the trigger and returns it to the
 * pool under the same prefab.
 */
using LB_ObjectPooling.Unity;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Keywords
{
    public class MagneticKeywordImplementation : KeywordImplementation<MagneticKeyword>
    {
        // Cache for pooling
        private MagneticTrigger m_magneticTriggerInstance = null;

        public MagneticKeywordImplementation(MagneticKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        { }

        // In Base, _entityTarget is the one with the keyword on it.
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            if (_entityTarget.bTryGetSubComponent(out EntityMaterialComponent entityMat))
            {
                entityMat.AddMagneticSource(this);
            }

            // The trigger is spawned at the entity's position and rotation with the entity's
            // transform as parent, so it moves with the entity.
            m_magneticTriggerInstance = UnityObjectPooler.Spawn(Keyword.p_goMagneticTrigger, _entityTarget.transform.position, _entityTarget.transform.rotation, _entityTarget.transform);
            m_magneticTriggerInstance.name = _entityTarget.transform.name + "_magneticTrigger";
            m_magneticTriggerInstance.SetOwnerEntity(_entityTarget);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            if (_entityTarget.bTryGetSubComponent(out EntityMaterialComponent entityMat))
            {
                entityMat.TryRemoveMagneticSource(this);
            }

            m_magneticTriggerInstance.Dispose();
            // Recycle takes the same prefab that Spawn used, and the cached instance from apply is
            // read here without a check.
            UnityObjectPooler.Recycle(Keyword.p_goMagneticTrigger, m_magneticTriggerInstance);
        }
    }
}
