/*
 * Matches an entry when at least one of its conditions does; the check goes through
 * SearchCondition.MatchesOneCondition with the combined file types, and any result other than No
 * counts as a match.
 */
namespace Quatezo.IO
{
    using System;
    using System.Collections;

    public class OrSearchCondition : SearchCondition
    {
        private readonly SearchCondition[] _conditions;

        /// <summary>
        /// The arguments are converted to conditions first, and fewer than two after conversion
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public OrSearchCondition(params object[] conditions) : base(SearchConditionFileTypes.Any)
        {
            this._conditions = SearchCondition.ConversionParametersToConditions(conditions);
            if (this._conditions.Length < 2)
            {
                throw new ArgumentOutOfRangeException("conditions", this._conditions.Length, "An OrSearchCondition requires at least two conditions.");
            }
        }

        public override bool Matches(IFileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }
            return (SearchCondition.MatchesOneCondition(file, this._conditions, this.FileTypes) != SearchConditionResult.No);
        }

        public IEnumerable Conditions =>
            this._conditions;

        /// <summary>
        /// Reading combines the inner file types with OR, so a File condition and a Directory
        /// condition together report both flags. Setting overwrites the value on every inner
        /// condition.
        /// </summary>
        public override SearchConditionFileTypes FileTypes
        {
            get
            {
                SearchConditionFileTypes none = SearchConditionFileTypes.None;
                foreach (SearchCondition condition in this._conditions)
                {
                    none |= condition.FileTypes;
                }
                return none;
            }
            set
            {
                foreach (SearchCondition condition in this._conditions)
                {
                    condition.FileTypes = value;
                }
            }
        }
    }
}
