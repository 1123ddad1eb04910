/*
 * Inverts another condition: Matches returns the negation of the inner result. FileTypes reads and
 * writes the inner condition's value, so the Any passed to the base constructor is not what the
 * property reports.
 */
namespace Quatezo.IO
{
    using System;

    public class NotSearchCondition : SearchCondition
    {
        private readonly SearchCondition _condition;

        public NotSearchCondition(SearchCondition condition) : base(SearchConditionFileTypes.Any)
        {
            this._condition = condition;
        }

        public override bool Matches(IFileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }
            return !this._condition.Matches(file);
        }

        public SearchCondition Condition =>
            this._condition;

        public override SearchConditionFileTypes FileTypes
        {
            get => 
                this._condition.FileTypes;
            set => 
                this._condition.FileTypes = value;
        }
    }
}
