namespace ELLEDEX.WallFading
{
    /// <summary>
    /// An object that makes walls between it and the camera fade while it may.
    /// </summary>
    public interface IWallFadeTriggerObject
    {
        /// <summary>
        /// Raised when the answer of bCanTriggerWallFade may have changed.
        /// </summary>
        event System.Action<IWallFadeTriggerObject> OnCanTriggerWallFadeChanged;

        bool bCanTriggerWallFade();
    }
}
