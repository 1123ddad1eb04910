namespace Quatezo.IO
{
    /// <summary>
    /// Defines server operating systems.
    /// </summary>
    public enum RemoteServerOs
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Windows.
        /// </summary>
        Windows = 1,

        /// <summary>
        /// Unix.
        /// </summary>
        Unix = 2
    }
}
