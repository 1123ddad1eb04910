namespace Quatezo.IO
{
    /// <summary>
    /// Defines possible operation after symlink was detected.
    /// </summary>
    public enum SymlinksResolveAction
    {
        /// <summary>
        /// Follow the symlink.
        /// </summary>
        Follow = 0,

        /// <summary>
        /// Follow the symlink ignoring recursive symlinks.
        /// </summary>
        FollowAndIgnoreRecursiveSymlinks = 1,

        /// <summary>
        /// Skip detected symlinks.
        /// </summary>
        Skip = 2,

        /// <summary>
        /// Confirm action after each detected symlink.
        /// </summary>
        Confirm = 3
    }
}
