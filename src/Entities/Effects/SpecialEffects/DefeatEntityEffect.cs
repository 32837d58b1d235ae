/*
 * Defeats the target entity through DefeatEntity, passing an EntityDestroyData built from this
 * effect.
 */
namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	using ELLEDEX.Keywords;
	/// <summary>
	/// Defeats the entity.
	/// </summary>
    public class DefeatEntityEffect : EntitySpecialEffectData
    {
		/// <summary>
		/// Each application gets its own implementation instance.
		/// </summary>
		public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
		{
			return new DefeatEntityEffectImplementation(this, _effectImplementationData);
		}
    }

    public class DefeatEntityEffectImplementation : EntitySpecialEffectImplementation
	{
		
		public DefeatEntityEffectImplementation(EntitySpecialEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData){ }

		/// <summary>
		/// Defeats the targeted entity, unless it is invincible.
		/// </summary>
		protected override void Activate(float _fTickRate = 0)
		{
			if (EntityTarget == null)
				return;

			// Targets with InvincibleKeyword are left untouched; a null target has already
			// returned above, so nothing is defeated.
			if(!EntityTarget.bHasKeyword<InvincibleKeyword>())
				EntityTarget.DefeatEntity(new EntityDestroyData(this));
		}
	}
}
