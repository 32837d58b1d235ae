using System;

namespace ELLEDEX.DataConditions
{
    /// <summary>
    /// A condition that is checked against objects of type TCheckTarget; condition lists and
    /// condition based event invokers are typed by it. It names no member that takes the target,
    /// because one condition interface can stand for several target types
    /// (<c>IEncounterDataCondition</c> is shared by encounter and interactable conditions). The
    /// calls that take the target are in <see cref="IDataCondition{TCheckTarget}"/>.
    /// </summary>
    public interface IDataConditionBase<TCheckTarget> : IDisposable
    {
        /// <summary>
        /// Clears what the condition gathered over time, such as timers and entry times.
        /// </summary>
        void ResetData();
    }

    /// <summary>
    /// The calls a <see cref="GenericDataConditionList{TCondition, TCheckTarget}"/> makes on its
    /// conditions. Every <see cref="GenericDataCondition{TCheckTarget, TComparer, TCompareValue}"/>
    /// implements it for its own target type.
    /// </summary>
    public interface IDataCondition<TCheckTarget> : IDataConditionBase<TCheckTarget> where TCheckTarget : class
    {
        /// <summary>
        /// Prepares the condition to be polled with the given source.
        /// </summary>
        void InitializeCondition(TCheckTarget _checkSource);

        /// <summary>
        /// Starts listening to the target's events and returns the current met state. Every later
        /// change of the met state is reported through _onConditionMetStateChanged.
        /// </summary>
        bool bInitializeConditionEventBased(TCheckTarget _checkTarget, TCheckTarget _checkSource, Action _onConditionMetStateChanged);

        /// <summary>
        /// Stops listening; the condition is polled again until it is initialized event based anew.
        /// </summary>
        void StopEventBasedConditionStateChange();

        /// <summary>
        /// The cached state while the condition listens to this target, otherwise a fresh check.
        /// </summary>
        bool bGetConditionMetState(TCheckTarget _checkTarget, TCheckTarget _checkSource = null);

        void OnUpdate(float _fDeltaTime, TCheckTarget _checkTarget, TCheckTarget _checkSource = null);

        /// <summary>
        /// A copy with the same settings and no runtime state.
        /// </summary>
        IDataCondition<TCheckTarget> CopyCondition();
    }
}
