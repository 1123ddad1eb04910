/*
 * Path helpers for the file-system layer: they turn file masks into regular expressions, validate
 * local and remote paths, and join or split remote paths. Remote paths accept both '/' and '\' as
 * separators, and joins write '/' unless another separator is passed. The directory and file-name
 * helpers call a Validate method first, so they throw ArgumentNullException on null input. Local
 * paths are checked against the platform's invalid path characters, and remote paths against a
 * fixed set of control characters.
 */
namespace Quatezo.IO
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    public static class FileSystemPath
    {
        internal static readonly char[] MaskChars = new char[] { '*', '?' };
        internal static readonly char[] DirectorySeparatorChars = new char[] { '/', '\\' };
        internal static char[] s_invalidPathChars = Path.GetInvalidPathChars();
        internal static readonly char[] s_wildcardRemotePathInvalidChars = new char[] { '\0', '\b', '\x0010', '\x0011', '\x0012', '\x0014', '\x0015', '\x0016', '\x0017', '\x0018', '\x0019' };
        /// <summary>
        /// Characters a file mask may not hold: the directory separators and the characters
        /// invalid in file names, except the wildcards.
        /// </summary>
        internal static readonly char[] invalidSearchPatternChars = Array.FindAll(Path.GetInvalidFileNameChars(), c => Array.IndexOf(MaskChars, c) < 0 && Array.IndexOf(DirectorySeparatorChars, c) < 0).Concat(DirectorySeparatorChars).ToArray();

        // The names the FTP client uses for the arrays above.
        internal static char[] WildcardChars => MaskChars;
        internal static char[] InvalidMaskChars => invalidSearchPatternChars;

        /// <summary>
        /// Builds an anchored regex from a mask. Each '*' becomes '.*', each '?' becomes '.', and
        /// every other character is escaped so it matches literally. "*.*" is first reduced to "*"
        /// so it also matches names without a dot. Example: "a?.txt" escapes to "a\?\.txt" and
        /// becomes ^a.\.txt$, which matches "ab.txt" but not "abc.txt".
        /// </summary>
        public static Regex MaskToRegex(string pattern, bool caseSensitive)
        {
            RegexOptions options = !caseSensitive ? RegexOptions.IgnoreCase : RegexOptions.None;
            if (pattern == "*.*")
            {
                pattern = "*";
            }
            pattern = Regex.Escape(pattern);
            pattern = pattern.Replace(@"\*", ".*").Replace(@"\?", ".");
            return new Regex("^" + pattern + "$", options);
        }

        /// <summary>
        /// A path counts as rooted only when its first character is a separator, so "/a" is rooted
        /// but "C:\a" is not; null or empty returns false.
        /// </summary>
        public static bool IsPathRooted(string remotePath)
        {
            if (string.IsNullOrEmpty(remotePath))
            {
                return false;
            }
            char ch = remotePath[0];
            return ((ch == '/') || (ch == '\\'));
        }

        public static string NormalizePath(string remotePath) => 
            NormalizePath(remotePath, '/');

        public static string NormalizePath(string remotePath, char separator)
        {
            if (remotePath == null)
            {
                throw new ArgumentNullException("remotePath");
            }
            if (remotePath.Length == 0)
            {
                return remotePath;
            }
            // The other separator is replaced first, then one pass collapses doubled separators.
            // With '/', "a\b//c" becomes "a/b//c" and then "a/b/c".
            char oldChar = (separator == '/') ? '\\' : '/';
            string str = remotePath.Replace(oldChar, separator);
            return str.Replace(separator.ToString() + separator, separator.ToString());
        }

        /// <summary>
        /// If either argument is blank, the other is returned unchanged, and a path2 that starts
        /// with a separator replaces path1. Otherwise a trailing separator on path1 is kept, a
        /// trailing "/." loses its dot, a path1 of just "." yields path2, and any other path1 gets
        /// the separator added. Example: ("/dir/.", "f") gives "/dir/f", and ("dir", "f") gives
        /// "dir/f".
        /// </summary>
        public static string Combine(string path1, string path2, char separator)
        {
            if (path1 == null)
            {
                throw new ArgumentNullException("path1");
            }
            if (path2 == null)
            {
                throw new ArgumentNullException("path2");
            }
            if (path1.Trim().Length == 0)
            {
                return path2;
            }
            if (path2.Trim().Length == 0)
            {
                return path1;
            }
            char ch = path2[0];
            if ((ch == '/') || (ch == '\\'))
            {
                return path2;
            }
            int length = path1.Length;
            char ch2 = path1[length - 1];
            if ((ch2 == '/') || (ch2 == '\\'))
            {
                return (path1 + path2);
            }
            if (ch2 == '.')
            {
                if (length <= 1)
                {
                    return path2;
                }
                char ch3 = path1[length - 2];
                if ((ch3 == '/') || (ch3 == '\\'))
                {
                    return (path1.Substring(0, length - 1) + path2);
                }
            }
            return (path1 + separator + path2);
        }

        public static string Combine(string path1, string path2) => 
            Combine(path1, path2, '/');

        /// <summary>
        /// Appends the separator unless the path already ends in '/' or '\'. The path must be
        /// non-empty, because its last character is read.
        /// </summary>
        public static string CombineSeparator(string path, char separator)
        {
            char ch = path[path.Length - 1];
            if ((ch == '/') || (ch == '\\'))
            {
                return path;
            }
            return (path + separator);
        }

        /// <summary>
        /// Quotes a path that holds a space, unless it already begins with a double quote.
        /// </summary>
        public static string EncloseWithQuotes(string remotePath)
        {
            if (remotePath.Contains(" ") && (remotePath[0] != '"'))
            {
                remotePath = '"' + remotePath + '"';
            }
            return remotePath;
        }

        /// <summary>
        /// The checks run in the order null, invalid characters, then blank, so "  " fails only the
        /// last one. The CanBeEmpty variants stop after the character check.
        /// </summary>
        public static void ValidateLocalPath(string path, string paramName)
        {
            if (path == null)
            {
                throw new ArgumentNullException(paramName, "Path cannot be null.");
            }
            if (path.IndexOfAny(s_invalidPathChars) >= 0)
            {
                throw new ArgumentException("Illegal characters in path.", paramName);
            }
            if (path.Trim().Length == 0)
            {
                throw new ArgumentException("Path cannot be empty.", paramName);
            }
        }

        public static void ValidateLocalPathCanBeEmpty(string path, string paramName)
        {
            if (path == null)
            {
                throw new ArgumentNullException(paramName, "Path cannot be null.");
            }
            if (path.IndexOfAny(s_invalidPathChars) >= 0)
            {
                throw new ArgumentException("Illegal characters in path.", paramName);
            }
        }

        public static void ValidateRemotePath(string path, string paramName)
        {
            if (path == null)
            {
                throw new ArgumentNullException(paramName, "Path cannot be null.");
            }
            if (path.IndexOfAny(s_wildcardRemotePathInvalidChars) >= 0)
            {
                throw new ArgumentException("Illegal characters in path.", paramName);
            }
            if (path.Trim().Length == 0)
            {
                throw new ArgumentException("Path cannot be empty.", paramName);
            }
        }

        public static void ValidateRemotePathCanBeEmpty(string path, string paramName)
        {
            if (path == null)
            {
                throw new ArgumentNullException(paramName, "Path cannot be null.");
            }
            if (path.IndexOfAny(s_wildcardRemotePathInvalidChars) >= 0)
            {
                throw new ArgumentException("Illegal characters in path.", paramName);
            }
        }

        /// <summary>
        /// Returns everything before the last separator of either kind. "a/b/c" gives "a/b",
        /// "/file" keeps the root "/", and a name with no separator gives an empty string.
        /// </summary>
        public static string GetRemoteDirectoryName(string path)
        {
            ValidateRemotePathCanBeEmpty(path, "path");
            int index = path.LastIndexOfAny(DirectorySeparatorChars);
            if (index == 0)
            {
                return path.Substring(0, 1);
            }
            if (index == -1)
            {
                return string.Empty;
            }
            return path.Substring(0, index);
        }

        /// <summary>
        /// Returns the text after the last separator, or the whole path when there is none; "a/"
        /// gives an empty name.
        /// </summary>
        public static string GetRemoteFileName(string path)
        {
            ValidateRemotePathCanBeEmpty(path, "path");
            int index = path.LastIndexOfAny(DirectorySeparatorChars);
            if (index == -1)
            {
                return path;
            }
            return path.Substring(index + 1);
        }

        /// <summary>
        /// Returns false only when the path has no separator; the directory is then empty and the
        /// name is the whole path. A separator at index 0 makes the root the directory. A
        /// two-character drive prefix keeps its separator: "C:\f" gives "C:\" and "f".
        /// </summary>
        public static bool SplitPath(string path, out string directoryName, out string fileName)
        {
            ValidateRemotePathCanBeEmpty(path, "path");
            int index = path.LastIndexOfAny(DirectorySeparatorChars);
            if (index == 0)
            {
                directoryName = path.Substring(0, 1);
                fileName = path.Substring(index + 1);
                return true;
            }
            if (index != -1)
            {
                directoryName = path.Substring(0, index);
                if ((directoryName.Length == 2) && (directoryName[1] == ':'))
                {
                    directoryName = directoryName + path[index];
                }
                fileName = path.Substring(index + 1);
                return true;
            }
            directoryName = string.Empty;
            fileName = path;
            return false;
        }
    }
}
