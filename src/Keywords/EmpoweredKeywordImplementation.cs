/*
 * Applying passes true to the target entity's SetIsEmpowered and removal passes false. The class
 * keeps no state of its own between those two calls and reads no keyword parameter.
 */
using ELLEDEX.Entities;

namespace ELLEDEX.Keywords
{
    public class EmpoweredKeywordImplementation : KeywordImplementation<EmpoweredKeyword>
    {
        public EmpoweredKeywordImplementation(EmpoweredKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        { }

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            _entityTarget.SetIsEmpowered(true);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            _entityTarget.SetIsEmpowered(false);
        }
    }
}
