/*
 * Keyword asset that holds a reference to an AirborneKeyword asset, exposes it read-only, and
 * creates a new WingedKeywordImplementation for each application.
 */
using UnityEngine;

namespace ELLEDEX.Keywords
{
    [CreateAssetMenu(fileName = "WingedKeyword", menuName = "Entities/Keywords/Winged")]
    public class WingedKeyword : KeywordBase
    {
        //Properties
        #region
        public AirborneKeyword AirborneKeyword => m_airborneKeyword;
        #endregion

        //Member Fields
        #region
        [SerializeField] private AirborneKeyword m_airborneKeyword = default;
        #endregion
        
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData) 
        {
            return new WingedKeywordImplementation(this, _implementationData);
        }
    }
}
