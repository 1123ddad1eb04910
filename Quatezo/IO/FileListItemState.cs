/*
 * Defines the states a file list item can have.
 */
namespace Quatezo.IO {
    public enum FileListItemState {
        /// <summary>
        /// A default-initialized value of this type is None.
        /// </summary>
        None = 0,
        Completed = 1,
        Skipped = 2,
    }
}
