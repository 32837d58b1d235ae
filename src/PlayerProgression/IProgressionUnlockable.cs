namespace ELLEDEX.PlayerProgression
{
	/// <summary>
	/// Something the player unlocks through progression, e.g. a spell, an artifact or a stat mod.
	/// </summary>
	public interface IProgressionUnlockable
	{
		string strUnlockableDisplayName { get; }

		string strUnlockableDescription { get; }

		/// <summary>
		/// Unlocks it; false when it was unlocked already.
		/// </summary>
		bool bAddUnlockable();

		/// <summary>
		/// Locks it again; false when it was not unlocked or can't be locked.
		/// </summary>
		bool bRemoveUnlockable();

		bool bIsUnlocked();
	}
}
