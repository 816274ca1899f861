using System;
using System.Collections.Generic;
using System.Linq;
using Cydarex.Enums;
using Cydarex.Infrastructure.EntryDefinitions.Extensions;
using Cydarex.Models;
using Cydarex.Models.Entities;
using Cydarex.Models.ItemModels;
using Cydarex.Utitlities;
using Cydarex.Webservice.Contracts;

namespace Cydarex.Extensions
{
    /// <summary>
    /// Rules on the app's models: sales entries, day entries, messages and token / user contracts.
    /// </summary>
    public static class ModelExtensions
    {
        private const int DaysInWeek = 7;

        #region Entries

        /// <summary>
        /// A period is closed when its Closed (bit) entry holds "true".
        /// </summary>
        public static bool IsClosed(this IEnumerable<EntryEntity> entries)
        {
            return entries != null && entries.Any(e => e.IsEntryOfType(EntryTypes.Closed)
                                                       && bool.TryParse(e.Value?.Trim(), out var isClosed)
                                                       && isClosed);
        }

        /// <summary>
        /// While a period is closed only the Closed flag itself and the comment (the reason for closing) can be edited.
        /// </summary>
        public static bool IsEditableWhenClose(this EntryEntity entry)
        {
            return entry.IsEntryOfType(EntryTypes.Closed) || entry.IsEntryOfType(EntryTypes.Comment);
        }

        /// <summary>
        /// True when the entry holds an amount outside LowerToleranceValue..UpperToleranceValue (no amount: not out of tolerance).
        /// </summary>
        public static bool IsOutOfTolerance(this EntryEntity entry)
        {
            if (!entry.TryGetAmount(out var amount))
            {
                return false;
            }

            return amount < entry.LowerToleranceValue || amount > entry.UpperToleranceValue;
        }

        public static List<EntryInputItemData> ToItemDataList(this List<EntryEntity> entries)
        {
            if (entries == null)
            {
                return new List<EntryInputItemData>();
            }

            return entries.Select(entry => new EntryInputItemData
            {
                Value = entry.Value,
                Title = entry.Title,
                Description = entry.Description,
                Type = entry.Type,
                DataType = entry.DataType,
                StartSalesPeriodDate = entry.StartSalesPeriodDate,
                EndSalesPeriodDate = entry.EndSalesPeriodDate,
                LowerToleranceValue = entry.LowerToleranceValue,
                UpperToleranceValue = entry.UpperToleranceValue
            }).ToList();
        }

        /// <summary>
        /// A week's sales are entered when its sale amount holds an amount or the week is closed.
        /// </summary>
        public static bool HasEntryEntered(this WeekEntryEntity weekEntry)
        {
            return weekEntry != null && HasSaleAmountOrIsClosed(weekEntry.EntryInputItemDataList);
        }

        private static bool HasSaleAmountOrIsClosed(IEnumerable<EntryEntity> entries)
        {
            var saleAmountEntry = entries?.FirstOrDefault(c => c.IsSaleAmountEntry());
            if (saleAmountEntry is null)
            {
                return false;
            }

            return saleAmountEntry.TryGetAmount(out _) || entries.IsClosed();
        }

        #endregion

        #region Day entries

        public static bool IsClosed(this DayEntryEntity dayEntry)
        {
            return dayEntry != null && dayEntry.EntryInputItemDataList.IsClosed();
        }

        /// <summary>
        /// The entry type id of the sale amount (gross or net sales) the retailer enters, 0 when there is none.
        /// </summary>
        public static int SaleAmountEntryId(this IEnumerable<DayEntryEntity> dayEntries)
        {
            var saleAmountEntry = dayEntries?
                .Where(d => d?.EntryInputItemDataList != null)
                .SelectMany(d => d.EntryInputItemDataList)
                .FirstOrDefault(e => e.IsSaleAmountEntry());

            return saleAmountEntry?.Type ?? 0;
        }

        /// <summary>
        /// Completed: no validation message and the day has a sale amount or is closed.
        /// EmptyAmount: the sale amount is missing (and is the only problem). HasIssue: any other validation problem.
        /// </summary>
        public static DayIndicatorStatus GetDayEntryStatus(this DayEntryEntity dayEntry, int saleAmountEntryId)
        {
            var entries = dayEntry?.EntryInputItemDataList ?? new List<EntryInputItemData>();

            var entriesWithWarning = entries.Where(c => !string.IsNullOrEmpty(c.ValidationText)).ToList();
            if (entriesWithWarning.Any())
            {
                var isOnlySaleAmountMissing = entriesWithWarning.Count == 1
                                              && entriesWithWarning[0].Type == saleAmountEntryId
                                              && string.IsNullOrEmpty(entriesWithWarning[0].Value);

                return isOnlySaleAmountMissing ? DayIndicatorStatus.EmptyAmount : DayIndicatorStatus.HasIssue;
            }

            if (entries.IsClosed())
            {
                return DayIndicatorStatus.Completed;
            }

            var saleAmountEntry = entries.FirstOrDefault(c => c.Type == saleAmountEntryId);
            if (string.IsNullOrWhiteSpace(saleAmountEntry?.Value))
            {
                return DayIndicatorStatus.EmptyAmount;
            }

            return saleAmountEntry.TryGetAmount(out _) ? DayIndicatorStatus.Completed : DayIndicatorStatus.HasIssue;
        }

        public static int CompletedDaySaleEntriesCount(this IEnumerable<DayEntryEntity> dayEntries)
        {
            if (dayEntries == null)
            {
                return 0;
            }

            var saleAmountEntryId = dayEntries.SaleAmountEntryId();
            return dayEntries.Count(d => d.GetDayEntryStatus(saleAmountEntryId) == DayIndicatorStatus.Completed);
        }

        /// <summary>
        /// True when all seven days of the week are completed.
        /// </summary>
        public static bool IsCompleteDailySalesEntryForTheWeek(this IEnumerable<DayEntryEntity> dayEntries)
        {
            return dayEntries != null
                   && dayEntries.Count() == DaysInWeek
                   && dayEntries.CompletedDaySaleEntriesCount() == DaysInWeek;
        }

        #endregion

        #region Missing sales calendar

        public static bool ContainsDayInfo(this MissingDataCalendarWeekModel weekData)
        {
            return weekData != null
                   && (weekData.FirstDayInfo != null
                       || weekData.SecondDayInfo != null
                       || weekData.ThirdDayInfo != null
                       || weekData.FourthDayInfo != null
                       || weekData.FifthDayInfo != null
                       || weekData.SixthDayInfo != null
                       || weekData.SeventhDayInfo != null);
        }

        #endregion

        #region Messages

        /// <summary>
        /// A staff-card approval message: its content is "StaffCard|{userGuid}|{imageGuid}".
        /// </summary>
        public static bool IsMessageForStaffcard(this MessageData message)
        {
            return !string.IsNullOrEmpty(message?.Content) && HelperMethodsUtil.IsStaffCardApprovalImage(message.Content);
        }

        /// <summary>
        /// A chat holding a staff-card approval request (answered with its options, not with free messages).
        /// </summary>
        public static bool IsMessageListHasStaffCardApproval(this IEnumerable<MessageItemModel> messages)
        {
            return messages != null && messages.Any(m => m.IsMessageForStaffcard());
        }

        #endregion

        #region Contracts

        /// <summary>
        /// True when the token expires (exp, Unix seconds) within the given number of seconds from now.
        /// </summary>
        public static bool IsExpired(this JWTPayloadContract payload, int secondsInAdvance = 0)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return payload == null || payload.Expiration <= now + secondsInAdvance;
        }

        public static UserEntity ToEntity(this UserInfoContract contract)
        {
            return new UserEntity
            {
                UserName = contract.UserName,
                Email = contract.Email,
                FirstName = contract.GivenName,
                Surname = contract.FamilyName,
                RetailerGuid = contract.RetailerGuid
            };
        }

        #endregion
    }
}
