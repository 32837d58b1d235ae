using System.Collections.Generic;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.Effects.SpecialEffects;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Keywords;
using UnityEngine;
using static ELLEDEX.Entities.EntityDataEnums;
using static ELLEDEX.Entities.Effects.EntityEffectDataEnums;
using Constants = ELLEDEX.GameConstants.GameConstants;

namespace ELLEDEX.Startup
{
	/// <summary>
	/// Effect groups and keywords as the effect assets hold them: timed groups whose entries tick,
	/// push or grant keywords.
	/// </summary>
	public static partial class HeadlessWorld
	{
		/// <summary>
		/// A temporary group dealing _fDamage of the type spread over its duration, a share on
		/// every tick.
		/// </summary>
		public static EntityEffectGroup CreateDamageOverTimeEffectGroup(string _strName, float _fDamage, Damage.DamageType _eDamageType, float _fDuration)
		{
			DamageEffectGroupEntry entry = CreateEffectEntry<DamageEffectGroupEntry, EntityDamageEffectData>(EffectType.Damage, EffectTiming.Continuous);
			Set(entry.Effect, "m_damageOverDuration", new Damage.DamageData(EntityHealth.HealthType.All) { m_fDamage = _fDamage, m_eDamageType = _eDamageType });
			return CreateEffectGroup(_strName, DurationType.Temporary, _fDuration, entry);
		}

		/// <summary>
		/// A temporary group healing _fHealPerTick on every tick while it lasts.
		/// </summary>
		public static EntityEffectGroup CreateHealEffectGroup(string _strName, float _fHealPerTick, float _fDuration)
		{
			HitpointEffectGroupEntry entry = CreateEffectEntry<HitpointEffectGroupEntry, EntityHitpointEffectData>(EffectType.Hitpoint, EffectTiming.Continuous);
			Set(entry.Effect, "m_fHitpointModifier", _fHealPerTick);
			Set(entry.Effect, "m_eHealthType", EntityHealth.HealthType.Health);
			return CreateEffectGroup(_strName, DurationType.Temporary, _fDuration, entry);
		}

		/// <summary>
		/// A temporary group granting the keywords while it lasts.
		/// </summary>
		public static EntityEffectGroup CreateKeywordEffectGroup(string _strName, float _fDuration, params KeywordBase[] _arKeywords)
		{
			return CreateEffectGroup(_strName, DurationType.Temporary, _fDuration, CreateKeywordEntry(_arKeywords));
		}

		/// <summary>
		/// An entry granting the keywords: it is continuous, so its keywords stay until its group
		/// is removed (an entry of another timing is dropped a frame after it acted).
		/// </summary>
		public static KeywordEffectGroupEntry CreateKeywordEntry(params KeywordBase[] _arKeywords)
		{
			KeywordEffectGroupEntry entry = CreateEffectEntry<KeywordEffectGroupEntry, EntityKeywordEffectData>(EffectType.Keyword, EffectTiming.Continuous);
			foreach (KeywordBase keyword in _arKeywords)
			{
				entry.Effect.liApplyKeywords.Add(new KeywordParameterPair { m_keyword = keyword, m_liParameters = new List<KeywordParameter>() });
			}
			return entry;
		}

		/// <summary>
		/// A group pushing the target away from the group's owner with an impulse of _fForce when
		/// applied; a negative force pulls it towards the owner. It lasts no time, so it leaves
		/// the target on the next frame and can push again (a group of the Instant duration type
		/// stays on the target and is only refreshed when applied again).
		/// </summary>
		public static EntityEffectGroup CreatePushEffectGroup(string _strName, float _fForce)
		{
			PhysicsEffectGroupEntry entry = CreateEffectEntry<PhysicsEffectGroupEntry, EntityPhysicsEffectData>(EffectType.Physics, EffectTiming.OnStart);
			Set(entry.Effect, "m_fExplosionForce", System.Math.Abs(_fForce));
			Set(entry.Effect, "m_bInvertDirection", _fForce < 0f);
			return CreateEffectGroup(_strName, DurationType.Temporary, 0f, entry);
		}

		/// <summary>
		/// A group bringing a defeated entity back with _fPercentage of its health (it lasts no
		/// time, so it can revive again).
		/// </summary>
		public static EntityEffectGroup CreateReviveEffectGroup(string _strName, float _fPercentage)
		{
			SpecialEffectGroupEntry entry = CreateEffectEntry<SpecialEffectGroupEntry, EntitySpecialEffectData>(EffectType.Special, EffectTiming.OnStart);
			RestoreEntityEffectData restoreData = new RestoreEntityEffectData();
			Set(restoreData, "m_eEffectType", EffectType.Special);
			Set(restoreData, "m_bRelativeHealth", true);
			Set(entry, "m_effect", Set(restoreData, "m_fRestoreHitpointPercentage", _fPercentage));
			return CreateEffectGroup(_strName, DurationType.Temporary, 0f, entry);
		}

		/// <summary>
		/// A Magnetic keyword: its carrier gets a trigger of _fRadius pulling the magnetic
		/// entities in it with _fForce.
		/// </summary>
		public static MagneticKeyword CreateMagneticKeyword(float _fRadius, float _fForce)
		{
			GameObject go = CreatePrefab("MagneticTrigger");
			SphereCollider trigger = go.AddComponent<SphereCollider>();
			trigger.isTrigger = true;
			trigger.radius = _fRadius;
			MagneticKeyword keyword = CreateAsset<MagneticKeyword>("MagneticKeyword");
			keyword.p_goMagneticTrigger = Set(Add<MagneticTrigger>(go), "m_fAttractionForce", _fForce);
			return keyword;
		}

		/// <summary>
		/// Keeps the group off entities of the affiliation: its prevent-application condition is
		/// met by a target of that affiliation.
		/// </summary>
		public static EntityEffectGroup PreventOnAffiliation(EntityEffectGroup _effectGroup, Affiliation _eAffiliation)
		{
			AffiliationCondition condition = new AffiliationCondition();
			Set(condition, "m_eTComparer", IsComparer.Is);
			Set(condition, "m_eTCompareValue", _eAffiliation);
			Set(_effectGroup.PreventApplicationCondition, "m_liDataConditions", new List<IEntityDataCondition> { condition });
			return _effectGroup;
		}
	}
}
