namespace ELLEDEX.World
{
	/// <summary>
	/// Unity stores enum fields as integers, so inserting or moving a member changes what saved
	/// assets point at; add new members at the end.
	/// </summary>
	public enum MapMarkerType
	{
		/// <summary>
		/// None is 0, the value of a field never set.
		/// </summary>
		None,
		YouAreHere,
		Undiscovered,

		// Pick-ups
		PickUpHealth,
		PickUpShieldHealth,
		PickUpExperience,
		PickUpCurrency,
		PickUpArtifact,
		PickUpConsumable,

		// Interactables
		BasicHealth,
		BasicMaxHealth,
		BasicExperience,
		BasicCurrency,
		BasicArtifact,
		BasicConsumable,
		BasicShop,
		GenericContainer,
		CurrencyTrove,
		ExperienceTome,
		VendingMachine,
		EmilsShop,
		DarkDealShop,
		ArtifactRerollCostReset,
		FullRestoreHealth,
		FreePotions,
		PotionPedestal,
		Spellbook,
		RuneTable,
		MagicMirror,
		Sundial,
		GriffinsEffigy,

		// Encounters and places
		Challenge,
		FloorBoss,
		Duel,
		RuralCeremonyEncounter,
		Exit,
		HiddenEntrance,
		PortalToFirstRestorationPoint,
		PlayerTransportTerminus,
		HubTransportTerminus,
		EugeneTheDetectiveTerminus,
		EugeneClueBoard,
		ArtifactShowcase,
		CreatureEnclosure,

		// Characters
		Schoolmate,
		FinalSchoolMate,
		LostSchoolmate,
		Headmaster,
		Teacher1,
		Teacher2,
		Teacher3,
		Teacher4,
		Teacher5,
		FactionOneLeader,
		FactionTwoLeader,
		FactionThreeLeader,
		FactionFourLeader,
		ElderGriffin,
	}
}
