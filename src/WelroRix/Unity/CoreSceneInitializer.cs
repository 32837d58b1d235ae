namespace WelroRix.Unity
{
    /// <summary>
    /// Initialiser of the core scene, which holds the game's managers. Scripts elsewhere wait for
    /// it with CoreSceneInitializer.AddInitializedListener.
    /// </summary>
    public class CoreSceneInitializer : OrderedInitializer<CoreSceneInitializer>
    {
    }
}
