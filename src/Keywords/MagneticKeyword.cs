/*
 * Magnetic keyword asset. Its public field holds the MagneticTrigger prefab that each
 * implementation spawns from the pool and attaches to the entity.
 */
using UnityEngine;

namespace ELLEDEX.Keywords
{
    [CreateAssetMenu(fileName = "MagneticKeyword", menuName = "Entities/Keywords/Magnetic")]
    public class MagneticKeyword : KeywordBase
    {
        public MagneticTrigger p_goMagneticTrigger = null;

        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new MagneticKeywordImplementation(this, _implementationData);
        }
    }
}
