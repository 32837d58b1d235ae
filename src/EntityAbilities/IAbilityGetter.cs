/*
 * Supplies abilities by index together with display text and icon, consumable and usable flags,
 * the ability type, and a GUID through IAssetGuidProvider.
 */
using WelroRix.Unity;
using UnityEngine;
using UnityEngine.Localization;

namespace ELLEDEX.EntityAbilities {
    public interface IAbilityGetter: IAssetGuidProvider {
        bool bIsConsumable { get; }
        bool bIsAbilityUsable { get; }

        AbilityBase.AbilityType eAbilityType { get; }

        /// <summary>
        /// The index defaults to 0, the first ability; bIsLastAbility and iGetLastIndex give the
        /// upper end.
        /// </summary>
        AbilityBase GetAbilityBase(int _iIndex = 0);
        bool bIsLastAbility(int _iIndex);
        int iGetLastIndex();

        string strGetName();

        LocalizedString LocalizedName { get; }
        LocalizedString LocalizedDescription { get; }

        string strGetDescription();
        string strGetSubDescription();

        Sprite GetIcon();
    }
}
