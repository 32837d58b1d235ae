using ELLEDEX.AbilityArea;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.EntityAbilities.Spells;
using CustomPrimitiveColliders;
using UnityEngine;
using static ELLEDEX.Entities.EntityDataEnums;
using Constants = ELLEDEX.GameConstants.GameConstants;

namespace ELLEDEX.Startup
{
	/// <summary>
	/// The abilities' part of the level: the pooled ability area every ability spawns, spells and
	/// entity abilities whose area deals damage, and the player's spell slots.
	/// </summary>
	public static partial class HeadlessWorld
	{
		public const int c_iProjectileLayer = 12;
		public const int c_iAbilityAreaLayer = 13;

		/// <summary>
		/// Gives the ability constants the ability area prefab and the time that must pass
		/// between the starts of two cast sequences. Projectiles get a layer of their own that
		/// passes the entities' sight and range triggers on the default layer; areas have a layer
		/// that meets them.
		/// </summary>
		public static AbilityAreaObject AddAbilities(float _fAbilityCooldown)
		{
			LayerMask.SetLayerName(c_iProjectileLayer, "Projectile");
			LayerMask.SetLayerName(c_iAbilityAreaLayer, "AbilityArea");
			Physics.IgnoreLayerCollision(c_iProjectileLayer, 0);

			AbilityAreaObject abilityAreaPrefab = CreateAbilityAreaPrefab();
			Set(Constants.Instance.AbilityConstants, "p_abilityAreaPrefab", abilityAreaPrefab);
			Set(Constants.Instance.AbilityConstants, "m_fAbilityCooldown", _fAbilityCooldown);
			return abilityAreaPrefab;
		}

		/// <summary>
		/// The ability area: its collision with a trigger of each shape (the fan collider also
		/// serves as the mesh collider) and its movement, all on the root, with a kinematic body so
		/// it meets projectiles and interactables too.
		/// </summary>
		public static AbilityAreaObject CreateAbilityAreaPrefab()
		{
			GameObject go = CreatePrefab("AbilityArea");
			go.layer = c_iAbilityAreaLayer;
			Rigidbody body = go.AddComponent<Rigidbody>();
			body.isKinematic = true;
			body.useGravity = false;
			go.AddComponent<SphereCollider>().isTrigger = true;
			go.AddComponent<BoxCollider>().isTrigger = true;
			go.AddComponent<FanCylinderCollider>().isTrigger = true;
			Add<AbilityAreaCollision>(go);
			Add<AbilityAreaMovement>(go);
			AbilityAreaObject abilityArea = Add<AbilityAreaObject>(go);
			Wire(go);
			return abilityArea;
		}

		/// <summary>
		/// An ability asset with its guid and an inline sphere area of _fRadius that lasts a
		/// moment.
		/// </summary>
		public static T CreateAbilityAsset<T>(string _strName, float _fRadius) where T : AbilityBase
		{
			T ability = CreateAsset<T>(_strName);
			ability.strGuid = strAssetGuid(_strName);
			AbilityAreaData areaData = new AbilityAreaData();
			FillSerializedDefaults(areaData);
			areaData.eAreaType = AbilityAreaData.AreaType.Sphere;
			areaData.AreaShape = new SphereAbilityArea { m_fRadius = _fRadius };
			Set(Get<AbilityAreaReference>(ability, "m_areaData"), "m_areaData", areaData);
			return ability;
		}

		/// <summary>
		/// An ability used at once around its user: an instant sphere area of _fRadius that hits
		/// the hostile entities it holds when it starts for _fDamage (again at each use), then
		/// _fRecoveryTime of recovery.
		/// </summary>
		public static T CreateAreaAbility<T>(string _strName, AbilityBase.AbilityType _eType, float _fDamage, float _fRadius, float _fRecoveryTime) where T : AbilityBase
		{
			T ability = CreateAbilityAsset<T>(_strName, _fRadius);
			Set(ability, "m_eAbilityType", _eType);

			ability.ActivationData.m_eActivationType = AbilityBase.ActivationType.InstantActivation;
			ability.ActivationData.m_fRecoveryTime = _fRecoveryTime;
			ability.TargetingData.m_eTargetingType = AbilityBase.TargetingType.Self;
			ability.TargetingData.m_eTravelType = AbilityBase.TravelType.Instant;
			ability.TargetingData.m_eAffectedDispositions = DispositionPreset.Hostile;

			AbilityEffectGroupData effectGroupData = new AbilityEffectGroupData();
			effectGroupData.SetEffectGroup(CreateHitEffectGroup(_strName + "Damage", _fDamage));
			effectGroupData.SetActivationTiming(AbilityEffectGroupData.ActivationTiming.OnEnter);
			ability.liAbilityEffectGroups.Add(effectGroupData);
			return ability;
		}

		/// <summary>
		/// A spell whose projectile flies along the caster's facing at 10 m/s for up to two
		/// seconds, passes through entities it may not affect, and on hitting one opens the area
		/// of CreateAreaAbility there.
		/// </summary>
		public static SpellAbility CreateProjectileSpell(string _strName, float _fDamage, float _fRadius, float _fRecoveryTime)
		{
			SpellAbility spell = CreateAreaAbility<SpellAbility>(_strName, AbilityBase.AbilityType.OffensiveSpell, _fDamage, _fRadius, _fRecoveryTime);
			spell.TargetingData.m_eTravelType = AbilityBase.TravelType.Missile;
			spell.TargetingData.m_projectileData = CreateProjectileData(_strName + "Projectile", 10f, 2f);
			return spell;
		}

		/// <summary>
		/// Projectile data: a small trigger sphere with an empty visual, flying straight at
		/// _fSpeed for _fLifeTime seconds.
		/// </summary>
		public static ProjectileData CreateProjectileData(string _strName, float _fSpeed, float _fLifeTime)
		{
			GameObject goProjectile = CreatePrefab(_strName);
			goProjectile.layer = c_iProjectileLayer;
			SphereCollider collider = goProjectile.AddComponent<SphereCollider>();
			collider.isTrigger = true;
			collider.radius = 0.25f;
			Projectile projectile = Add<Projectile>(goProjectile);

			ProjectileMovementData movementData = CreateAsset<ProjectileMovementData>(_strName + "Movement");
			Set(movementData, "m_fMoveSpeed", _fSpeed);

			ProjectileData projectileData = CreateAsset<ProjectileData>(_strName);
			Set(projectileData, "p_projectile", projectile);
			Set(projectileData, "m_projectileVisual", Add<ProjectileVisual>(CreatePrefab(_strName + "Visual")));
			Set(projectileData, "m_movementData", movementData);
			return Set(projectileData, "m_fLifeTime", _fLifeTime);
		}

		/// <summary>
		/// Puts the spell in a slot of player _iPlayer's spell preset, as choosing it in the spell
		/// selection does.
		/// </summary>
		public static void EquipPlayerSpell(int _iPlayer, IAbilityGetter _spell, SpellSelectionPreset.SpellSlot _eSlot)
		{
			PlayerEntityController controller = EntityPossessionManager.Instance.GetPlayerController(_iPlayer);
			controller.PlayerSpellData.m_playerSpellPreset.SetSpellAtSlot(_spell, _eSlot);
		}

		/// <summary>
		/// Has the entity use the ability once through its ability handler, as an AI ability task
		/// does: the cast sequence ends after the ability instead of repeating it. False when the
		/// handler refuses to start (in use, on cooldown or recovering).
		/// </summary>
		public static bool UseAbility(Entity _entity, IAbilityGetter _ability)
		{
			EntityAbilityHandler abilityHandler = _entity.SubComponent<EntityAbilityHandler>();
			abilityHandler.SetAbilityGetter(_ability);
			bool bStarted = abilityHandler.bStartCastSequence();
			abilityHandler.bInCastSequence = false;
			return bStarted;
		}

		/// <summary>
		/// The first active entity of the affiliation, or null.
		/// </summary>
		public static Entity GetFirstEntity(Affiliation _eAffiliation)
		{
			foreach (Entity entity in EntityManager.Instance.liActiveEntities)
			{
				if (entity.DataSheetInstance != null && entity.DataSheetInstance.eAffiliation == _eAffiliation)
				{
					return entity;
				}
			}
			return null;
		}
	}
}
