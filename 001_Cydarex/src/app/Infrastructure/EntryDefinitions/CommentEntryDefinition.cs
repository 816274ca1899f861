/*
 * Validates the free-text comment on an entry. A blank comment is an error when the entry is
 * closed, or when it has a previous sale amount and that amount has changed. Any non-null text
 * must also use a small set of characters. The two-argument overload adds out-of-tolerance rules
 * and otherwise falls back to the single-argument check.
 */
using System.Text.RegularExpressions;
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Extensions;
using Cydarex.Infrastructure.EntryDefinitions.Extensions;
using Cydarex.Models.ItemModels;
using Cydarex.Utitlities;

namespace Cydarex.Infrastructure.EntryDefinitions
{
    public class CommentEntryDefinition : IEntryDefinition, IEntryDefinitionValidatingOnTolerance
    {
        public int Id => (int)EntryType;
        public EntryTypes EntryType => EntryTypes.Comment;
        public string EntryTypeName => "Comment";
        public bool IsSaleAmountType => false;
        public string GetUnformattedValue(string inputValue) => inputValue;
        public string ValidateEntry(EntryInputItemData entry)
        {
            var errorMessage = string.Empty;
            var value = entry?.Value;
            if (string.IsNullOrWhiteSpace(value))
            {
                if (entry.IsClosed)
                {
                    // The closed check runs before the changed-amount rule; which closed message
                    // is returned depends only on whether a previous sale amount exists.
                    return entry.HasPreviousSaleAmount ? ErrorMessageConstants.ValidationCommentHistoricalEntryIsClosed : ErrorMessageConstants.ValidationCommentEntryIsClosed;                    
                }

                if (entry.HasPreviousSaleAmount && entry.HasChangedSaleAmount)
                {                    
                    return ErrorMessageConstants.ValidationCommentHistoricalEntryChanged;
                }
            }
            // Only letters, digits, space, newline, slash, apostrophe, dot and comma are allowed.
            // "Shut - refit" fails on the hyphen, and a tab-only value, which passed the blank
            // checks above, fails here too.
            var regexItem = new Regex("^[a-zA-Z0-9 \n/'.,]*$");

            if (value != null && !regexItem.IsMatch(value))
            {
                errorMessage = ErrorMessageConstants.MessageSpecialCharacterNotAllowed;
            }     

            return errorMessage;
        }

        public string ValidateEntry(bool isOutOfTolerance, EntryInputItemData entry)
        {
            var errorMessage = string.Empty;
            // Out-of-tolerance errors are checked before the closed check, so a closed entry with
            // a blank comment and a changed amount gets a tolerance message here.
            if (isOutOfTolerance && string.IsNullOrWhiteSpace(entry?.Value) && entry.HasChangedSaleAmount)
            {
                var isOutsideLastCollectionPeriod =
                    DateTimeUtil.IsOutsideLastCollectionPeriod(entry.StartSalesPeriodDate, App.RetailerInfo);
                if (isOutsideLastCollectionPeriod)
                {
                    errorMessage = ErrorMessageConstants.ValidationCommentHistoricalEntryOutTolerance;
                }                
                else
                {
                    errorMessage = ErrorMessageConstants.ValidationCommentLastPeriodEntryOutTolerance;
                }                
            }
            else
            {
                errorMessage = ValidateEntry(entry);
            }

            return errorMessage;
        }
    }
}
