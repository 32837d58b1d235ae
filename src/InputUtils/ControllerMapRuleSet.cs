namespace ELLEDEX.InputUtils
{
    /// <summary>
    /// Which controller maps a player has enabled, and so which inputs reach the game.
    /// </summary>
    public enum ControllerMapRuleSet
    {
        /// <summary>
        /// No map enabled: nothing reaches the game.
        /// </summary>
        None,
        Gameplay,
        MainMenu,
        Cutscene,
        NoInput,
        AllInputsDisabled,
        /// <summary>
        /// Only the world interaction and cancel inputs, used while a defeated player waits to be
        /// restored.
        /// </summary>
        RestoreWorldInteractCancelRuleSet,
    }
}
