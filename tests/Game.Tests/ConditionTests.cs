/*
 * Builds entity and encounter condition lists in code and fills their private comparer,
 * compare-value, list and check-type fields by reflection. It then checks how the lists
 * initialise, update and combine results. Event-based tests initialise with
 * bInitializeConditionsEventBased and drive the story state through StoryStateHandler. The story
 * test also counts story-event handlers before and after Dispose. Polled tests call
 * InitializeConditions and then bUpdateConditionStates. Every test ends by asserting that no
 * exception was logged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Encounter.DataConditions;
using ELLEDEX.Entities;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.World.Story;
using UnityEngine;
using Xunit;
using EncounterGameObjectActiveCondition = ELLEDEX.Encounter.DataConditions.GameObjectActiveCondition;
using EntityGameObjectActiveCondition = ELLEDEX.Entities.GameObjectActiveCondition;

namespace Game.Tests
{
    /// <summary>
    /// The data-condition framework as the game's own conditions and condition lists use it.
    /// </summary>
    public class ConditionTests : GameTestBase
    {
        [Fact]
        public void StoryConditionsInEventBasedListCallOwnerOnlyWhenListStateChanges()
        {
            StorySequence_SO sequence = SequenceOfOne(out StoryObjective_SO objective);
            Entity entity = NewEntity("Player");
            // The handler count is taken before the list subscribes, so Dispose can be checked
            // against it.
            int iHandlersBefore = iStoryHandlerCount();

            EntityDataConditionList list = ConditionList<EntityDataConditionList, IEntityDataCondition>(CheckType.AND,
                Condition(new HasActiveStorySequenceCondition(), HasComparer.Has),
                Condition(new StoryObjectiveCondition(), IsComparer.Is, objective));
            List<bool> liCalls = new List<bool>();

            // With no active sequence, the list starts unmet. The callback records only the met
            // flag each time the owner is told.
            Assert.False(list.bInitializeConditionsEventBased(entity, (_list, _bMet) => liCalls.Add(_bMet)));

            // The sequence condition is met first while the list stays unmet; the owner hears of
            // the list only once the sequence starts its objective.
            StoryStateHandler.SetActiveStorySequence(sequence);
            Assert.Equal(new[] { true }, liCalls);

            // Clearing the sequence makes the list unmet again, and the owner hears a single
            // false.
            StoryStateHandler.SetActiveStorySequence(null);
            Assert.Equal(new[] { true, false }, liCalls);

            // Dispose must remove every handler the list added across all three story events.
            list.Dispose();
            Assert.Equal(iHandlersBefore, iStoryHandlerCount());
            Assert.Empty(m_liLoggedExceptions);
        }

        [Fact]
        public void PolledConditionInEventBasedListIsEvaluatedWhenAsked()
        {
            Entity entity = NewEntity("Agent");
            GameObject goDoor = new GameObject("Door");
            EntityDataConditionList list = ConditionList<EntityDataConditionList, IEntityDataCondition>(CheckType.AND,
                Condition(new EntityGameObjectActiveCondition(), IsComparer.IsNot, goDoor));

            // The door is active at first, so the IsNot condition starts unmet.
            Assert.False(list.bInitializeConditionsEventBased(entity));

            goDoor.SetActive(false);

            // Deactivating the door raises no event. The list becomes met only because the update
            // re-evaluates the condition when asked.
            Assert.True(list.bUpdateConditionStates(entity, entity));
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// No sequence fails Has and meets HasNot; an active sequence fails HasNot.
        /// </summary>
        [Theory]
        [InlineData(HasComparer.Has, false, false)]
        [InlineData(HasComparer.HasNot, false, true)]
        [InlineData(HasComparer.HasNot, true, false)]
        public void HasComparerDecidesActiveStorySequenceCondition(HasComparer _eComparer, bool _bSequenceActive, bool _bExpected)
        {
            StorySequence_SO sequence = SequenceOfOne(out _);
            Entity entity = NewEntity("Player");
            EntityDataConditionList list = ConditionList<EntityDataConditionList, IEntityDataCondition>(CheckType.AND,
                Condition(new HasActiveStorySequenceCondition(), _eComparer));
            list.InitializeConditions(entity);

            StoryStateHandler.SetActiveStorySequence(_bSequenceActive ? sequence : null);
            bool bMet = list.bUpdateConditionStates(entity);
            // StoryStateHandler is static, so the sequence is cleared before the asserts. A
            // failing assert therefore cannot leave it set for later tests.
            StoryStateHandler.SetActiveStorySequence(null);

            Assert.Equal(_bExpected, bMet);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// The target stands 3 units from the owner; the comparisons are strict.
        /// </summary>
        [Theory]
        [InlineData(NumericComparer.Smaller, 4f, true)]
        [InlineData(NumericComparer.Equal, 3f, true)]
        [InlineData(NumericComparer.Greater, 3f, false)]
        [InlineData(NumericComparer.Greater, 2f, true)]
        public void NumericComparerDecidesRangeToCondition(NumericComparer _eComparer, float _fRange, bool _bExpected)
        {
            Entity owner = NewEntity("Caster");
            Entity target = NewEntity("Target");
            // The owner stays at the origin, so the distance is 3 along x. Smaller against 4
            // meets, and Greater against 2 meets.
            target.transform.position = new Vector3(3f, 0f, 0f);
            EntityDataConditionList list = ConditionList<EntityDataConditionList, IEntityDataCondition>(CheckType.AND,
                Condition(new RangeToCondition(), _eComparer, _fRange));
            list.InitializeConditions(owner);

            // The target is passed first and the owner second.
            Assert.Equal(_bExpected, list.bUpdateConditionStates(target, owner));
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Polled as an encounter polls its start and completion lists; these conditions do not
        /// read the encounter.
        /// </summary>
        [Theory]
        [InlineData(CheckType.AND, new[] { true, false }, false)]
        [InlineData(CheckType.AND, new[] { true, true }, true)]
        [InlineData(CheckType.OR, new[] { false, true }, true)]
        [InlineData(CheckType.OR, new[] { false, false }, false)]
        [InlineData(CheckType.AND, new bool[0], true)]
        public void EncounterListCombinesConditionsByCheckType(CheckType _eCheckType, bool[] _arActive, bool _bExpected)
        {
            // The empty row gives an AND list with no conditions, and that list counts as met.
            IEncounterDataCondition[] arConditions = new IEncounterDataCondition[_arActive.Length];
            for (int i = 0; i < _arActive.Length; i++)
            {
                GameObject go = new GameObject("Switch" + i);
                go.SetActive(_arActive[i]);
                arConditions[i] = Condition(new EncounterGameObjectActiveCondition(), IsComparer.Is, go);
            }
            EncounterDataConditionList list = ConditionList<EncounterDataConditionList, IEncounterDataCondition>(_eCheckType, arConditions);
            list.InitializeConditions(null);

            Assert.Equal(_bExpected, list.bUpdateConditionStates(null));
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// An entity as a prefab holds it: Entity.Awake reads its keyword handler.
        /// </summary>
        private static Entity NewEntity(string _strName)
        {
            GameObject go = new GameObject(_strName);
            // The keyword handler is added before AddConfigured adds the Entity, so the
            // sub-component array can hold it.
            EntityKeywordHandler keywordHandler = go.AddComponent<EntityKeywordHandler>();
            return AddConfigured<Entity>(go, _entity => SetField(_entity, "m_arSubComponents", new EntitySubComponent[] { keywordHandler }));
        }

        private static StorySequence_SO SequenceOfOne(out StoryObjective_SO _objective)
        {
            _objective = ScriptableObject.CreateInstance<StoryObjective_SO>();
            // A new Guid gives each created objective its own id.
            _objective.strGuid = Guid.NewGuid().ToString();
            StorySequence_SO sequence = ScriptableObject.CreateInstance<StorySequence_SO>();
            sequence.liObjectives.Add(_objective);
            return sequence;
        }

        /// <summary>
        /// The comparer is stored as object and written into m_eTComparer. A null compare value is
        /// skipped, so conditions that take none keep their default.
        /// </summary>
        private static TCondition Condition<TCondition>(TCondition _condition, object _eComparer, object _compareValue = null)
        {
            SetField(_condition, "m_eTComparer", _eComparer);
            if (_compareValue != null)
            {
                SetField(_condition, "m_eTCompareValue", _compareValue);
            }
            return _condition;
        }

        private static TList ConditionList<TList, TCondition>(CheckType _eCheckType, params TCondition[] _arConditions) where TList : new()
        {
            TList list = new TList();
            // The conditions are copied into a new List of the element type the list stores, and
            // the check type is set from the argument.
            SetField(list, "m_liDataConditions", new List<TCondition>(_arConditions));
            SetField(list, "m_eCheckType", _eCheckType);
            return list;
        }

        /// <summary>
        /// Handlers on the story events that the conditions above listen to.
        /// </summary>
        private static int iStoryHandlerCount()
        {
            int iCount = 0;
            foreach (string strEvent in new[] { "OnActiveStorySequenceChanged", "OnStoryObjectiveStarted", "OnStoryObjectiveFinished" })
            {
                // Each event's backing delegate is read by name from the private static fields. A
                // null field means no subscribers and counts as 0.
                Delegate handlers = (Delegate)typeof(StoryStateHandler).GetField(strEvent, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                iCount += handlers == null ? 0 : handlers.GetInvocationList().Length;
            }
            return iCount;
        }
    }
}
