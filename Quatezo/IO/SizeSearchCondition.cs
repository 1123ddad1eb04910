/*
 * Accepts entries whose Length lies in an inclusive range: with a minimum of 10 and a maximum of
 * 100, lengths 10 and 100 match and 101 does not. The base condition is given the File type.
 */
namespace Quatezo.IO
{
    using System;
    using System.Runtime.CompilerServices;

    public class SizeSearchCondition : SearchCondition
    {
        private readonly long _maxSize;
        private readonly long _minSize;

        public SizeSearchCondition(long minSize, long maxSize) : base(SearchConditionFileTypes.File)
        {
            this._minSize = minSize;
            this._maxSize = maxSize;
        }

        public override bool Matches(IFileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }
            return ((file.Length >= this.MinSize) && (file.Length <= this.MaxSize));
        }

        public long MaxSize =>
            this._maxSize;

        public long MinSize =>
            this._minSize;
    }
}
