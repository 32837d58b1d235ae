/*
 * Defines what the line-of-sight system needs from a tracked object: its kind, self-registration,
 * a reference transform, collider and parent objects, and callbacks for on-screen and player
 * line-of-sight changes that drive its visuals.
 */
using WelroRix.Singletons;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities;
using System;
using UnityEngine;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using IsComparer = ELLEDEX.DataConditions.GenericDataConditionComparers.IsComparer;
using ELLEDEX.AbilityEffects;
using static ELLEDEX.LineOfSight.ILineOfSightObject;

namespace ELLEDEX.LineOfSight
{
    public interface ILineOfSightObject
    {
        public enum LineOfSightObjectType
        {
            None,
            Entity,
            ShopObject,
            DropObject,
        }

        LineOfSightObjectType ILineOfSightObjectType { get; }
        void IRegisterLineOfSightObject();
        void IUnregisterLineOfSightObject();
        Transform IGetLineOfSightReferencePoint();
        Action<ILineOfSightObject, bool> OnLineOfSightVisibilityChanged { get; set; }
        void IOnScreenStateChanged(bool _bIsOnScreen);
        void IEnableVisuals(bool _bEnable);
        GameObject IGetColliderGameObject();
        GameObject IGetParentGameObject();
        void IOnPlayerLineOfSightStateChanged(bool _bInLineOfSight);
        /// <summary>
        /// With Vector2.zero and Vector2.one as defaults, the on-screen range is 0 to 1 on each
        /// axis unless an implementer supplies its own bounds.
        /// </summary>
        Vector2 v2ViewPosOnScreenMinThreshhold => Vector2.zero;
        Vector2 v2ViewPosOnScreenMaxThreshhold => Vector2.one;
    }
}
