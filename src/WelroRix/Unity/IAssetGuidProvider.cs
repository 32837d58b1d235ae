namespace WelroRix.Unity
{
    /// <summary>
    /// An asset that knows its own asset GUID, so it can be saved and looked up by that key.
    /// </summary>
    public interface IAssetGuidProvider
    {
        string strGuid { get; set; }
    }
}
