namespace RenleLio.PRIME.DataSync.Config
{
    /// <summary>
    /// Options for Environment Name
    /// </summary>
    public enum Environment
    {
        /// <summary>
        /// Development instance
        /// </summary>
        Development,

        /// <summary>
        /// Testing instance
        /// </summary>
        Testing,

        /// <summary>
        /// Staging instance
        /// </summary>
        Staging,

        /// <summary>
        /// Production instance
        /// </summary>
        Production
    }
}
