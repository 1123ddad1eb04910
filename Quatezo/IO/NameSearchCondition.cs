/*
 * Matches entries by name against one or more wildcard masks, with an optional filter on whether
 * the entry is a file or a directory. The constructor parses the mask string into the mask array
 * and sets the case rule. Matches first applies the file-type filter, then accepts the entry if
 * any mask matches its name, passing each mask, the name and the case rule to
 * FileSystemHelper.IsMatch.
 */
namespace Quatezo.IO
{
    using System;
    using System.IO;
    using System.Text;

    public class NameSearchCondition : SearchCondition
    {
        private bool _ignoreCase;
        private string[] _masks;

        public NameSearchCondition(string fileMasks) : this(fileMasks, SearchConditionFileTypes.Any)
        {
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (string str in this._masks)
            {
                builder.Append(str + "|");
            }
            if (builder.Length > 0)
            {
                builder.Length--;
            }
            return string.Format("FileMasks: {0}, FileType: {1}", builder, this.FileTypes);
        }

        /// <summary>
        /// The chained constructor sets the case rule from the ':' prefix first. The ignoreCase
        /// argument then overrides it, though the prefix is still removed from the masks.
        /// </summary>
        public NameSearchCondition(string fileMasks, bool ignoreCase) : this(fileMasks, SearchConditionFileTypes.Any)
        {
            this._ignoreCase = ignoreCase;
        }

        /// <summary>
        /// A null mask string leaves the masks null, and Matches then accepts every entry.
        /// Otherwise trailing whitespace is trimmed, and a blank string or one holding the
        /// platform's directory separator throws. A leading ':' makes matching case-sensitive, and
        /// the rest is split on ';', '|' or ','. Example: ":*.TXT;*.log" gives the case-sensitive
        /// masks "*.TXT" and "*.log".
        /// </summary>
        public NameSearchCondition(string fileMasks, SearchConditionFileTypes fileTypes) : base(fileTypes)
        {
            if (fileMasks != null)
            {
                fileMasks = fileMasks.TrimEnd(new char[0]);
                if (fileMasks.Length == 0)
                {
                    throw new ArgumentException("The fileMasks is an empty string, or contains only whitespace.", "fileMasks");
                }
                if (fileMasks.IndexOf(Path.DirectorySeparatorChar) != -1)
                {
                    throw new ArgumentException("The fileMasks contains a path.", "fileMasks");
                }
                if (fileMasks.StartsWith(":"))
                {
                    this._ignoreCase = false;
                    fileMasks = fileMasks.Remove(0, 1);
                }
                else
                {
                    this._ignoreCase = true;
                }
                this._masks = fileMasks.Split(new char[] { ';', '|', ',' });
            }
        }

        public override bool Matches(IFileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }
            if (this._masks == null)
            {
                return true;
            }
            // With FileTypes set to Directory only, a file entry fails here before any mask is
            // tried; likewise a directory fails when only File is set.
            if (this.FileTypes != SearchConditionFileTypes.Any)
            {
                if (((this.FileTypes & SearchConditionFileTypes.File) == SearchConditionFileTypes.None) && file.IsFile)
                {
                    return false;
                }
                if (((this.FileTypes & SearchConditionFileTypes.Directory) == SearchConditionFileTypes.None) && file.IsDirectory)
                {
                    return false;
                }
            }
            foreach (string str in this._masks)
            {
                if (FileSystemHelper.IsMatch(str, file.Name, this._ignoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IgnoreCase
        {
            get => 
                this._ignoreCase;
            set => 
                this._ignoreCase = value;
        }

        public string[] FileMasks
        {
            get => 
                this._masks;
            set => 
                this._masks = value;
        }

        /// <summary>
        /// True only for a single mask of "*" or "*.*".
        /// </summary>
        internal bool IsMatchedToAllFileNames() => 
            ((this._masks.Length == 1) && ((this._masks[0] == "*") || (this._masks[0] == "*.*")));

        internal bool IsMatchAll() => IsMatchedToAllFileNames();
    }
}
