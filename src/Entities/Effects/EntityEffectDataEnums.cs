/*
 * Enumerations shared by effect data and implementations. EffectSubType and EffectTiming are bit
 * flags that may be combined; the other two hold a single value.
 */
using System;
using Sirenix.OdinInspector;

namespace ELLEDEX.Entities.Effects
{
	public class EntityEffectDataEnums
	{
		public enum EffectType
		{
			Keyword,
			Damage,
			Hitpoint,
			Physics,
			Movement,
			Special,
			/// <summary>
			/// Set to -1 so it stays apart from the counted values, which start at Keyword = 0.
			/// </summary>
			None = -1
		}

		[Flags]
		public enum EffectSubType
		{
			Curse = 1 << 0,
			Ground = 1 << 1,
		}

		[Flags] // Determines when this effect should be "applied"
		public enum EffectTiming
		{
			OnStart = 1 << 0,
			OnFinish = 1 << 1,
			OnCancel = 1 << 2,
			Continuous = 1 << 3
		}
		public enum DurationType
		{
			Temporary,
			Persistent,
			Continuous,
			Instant
		}
	}
}
