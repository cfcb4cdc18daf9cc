namespace MelsaVex.Provider.DataType
{
    /// <summary>
    /// The query provider type
    /// </summary>
    public enum ISBNHUQueryProviderType
    {
        /// <summary>
        /// VPro provider
        /// </summary>
        VPro,

        /// <summary>
        /// WMI provider
        /// </summary>
        WMI,

        /// <summary>
        /// AutoUpdate Provider
        /// </summary>
        AutoUpdate,

        /// <summary>
        /// AMT Provider
        /// </summary>
        AMT
    }
}
