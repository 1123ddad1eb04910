namespace Quatezo.IO
{
    internal static class FileSystemHelper
    {
        /// <summary>
        /// Matches a name against one '*'/'?' mask, with the rules of FileSystemPath.MaskToRegex.
        /// </summary>
        internal static bool IsMatch(string mask, string name, bool ignoreCase) =>
            FileSystemPath.MaskToRegex(mask, !ignoreCase).IsMatch(name);
    }
}
