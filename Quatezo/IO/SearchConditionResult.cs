namespace Quatezo.IO
{
    /// <summary>
    /// Defines possible search condition results.
    /// </summary>
    public enum SearchConditionResult
    {
        /// <summary>
        /// File information satisfies search contition.
        /// </summary>
        Yes = 0,

        /// <summary>
        /// File information does not satisfy search contition.
        /// </summary>
        No = 1,

        /// <summary>
        /// File information is out of scope of search condition so current operation must be stopped.
        /// </summary>
        OutOfScope = 2
    }
}
