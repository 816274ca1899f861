/*
 * Static helpers shared across the app. They look up entry type definitions by id to unformat,
 * culture-format or name a value, and they list the ids that count as sale amounts. They also
 * classify the device screen by pixel height, parse staff card approval content, build local file
 * paths and format numbers for display. Lookups for unknown entry ids fall back to returning the
 * input or a default name instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Infrastructure.EntryDefinitions;
using Cydarex.Models.ItemModels;



using Xamarin.Essentials;

namespace Cydarex.Utitlities
{
    public static class HelperMethodsUtil
    {
        /// <summary>
        /// Ordered by ascending height. GetDeviceScreenSize returns the first entry whose height is
        /// not below the device's.
        /// </summary>
        private static List<ScreenInfo> _screenSizes = new List<ScreenInfo>
        {
            new ScreenInfo(720, 1520, ScreenSize.Small),
            new ScreenInfo(828, 1792, ScreenSize.Medium),
            new ScreenInfo(1284, 2778, ScreenSize.Large),
            new ScreenInfo(1440, 3200, ScreenSize.ExtraLarge),
            new ScreenInfo(2732, 2048, ScreenSize.ExtraLarge)
        };

        public static bool IsStaffCardApprovalImage(string content)
        {
            // True only for exactly three "|"-separated parts beginning with "StaffCard", such as
            // "StaffCard|x|y".
            var contentParts = content.Split("|");
            return (contentParts != null
                    && contentParts.Count() == 3
                    && contentParts.First() == "StaffCard");
        }

        public static string GetUnformattedValue(string inputValue, int entryType)
        {
            var entryDefinition = Constants.EntryTypeDefinitionConstants.EntryDefinitions.FirstOrDefault(f => f.Id == entryType);
            // When the entry type has no definition, the input is returned unchanged.
            return entryDefinition?.GetUnformattedValue(inputValue) ?? inputValue;
        }
        /// <summary>
        /// Gets the name of the entry type id.
        /// </summary>
        /// <returns>The entry type name.</returns>
        /// <param name="entryType">Entry type identifier.</param>

        public static string GetEntryTypeName(int entryType)
        {
            var entryTypeName = Constants.EntryTypeDefinitionConstants.EntryDefinitions.FirstOrDefault(f => f.Id == entryType);
            return entryTypeName?.EntryTypeName ?? "Unknown entry type";
        }

        public static IEnumerable<int> GetEntryIdsForSaleAmount()
        {
            // The query is deferred, so the definitions are filtered again each time the result is
            // enumerated.
            var entryIdsForSales = Constants.EntryTypeDefinitionConstants.EntryDefinitions
                                .Where(c => c.IsSaleAmountType)
                                .Select(c => Convert.ToInt32(c.Id));
            return entryIdsForSales;
        }

        public static ScreenSize GetDeviceScreenSize()
        {
            var displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;

            var width = displayInfo.Width;
            var height = displayInfo.Height;

            // In landscape the shorter side becomes width and the longer becomes height, so the
            // height comparison below works on the long edge.
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                width = Math.Min(displayInfo.Width, displayInfo.Height);
                height = Math.Max(displayInfo.Width, displayInfo.Height);
            }

            // For example, a 2400-pixel height passes Small and Medium and matches Large. Heights
            // above 3200 fall through to ExtraLarge.
            foreach (var sizeInfo in _screenSizes)
            {
                if (height <= sizeInfo.Height)
                {
                    return sizeInfo.ScreenSize;
                }
            }

            return ScreenSize.ExtraLarge;
        }

        public static string GetCultureformattedValue(string inputValue, int entryType)
        {
            var entryDefinition = Constants.EntryTypeDefinitionConstants.EntryDefinitions.FirstOrDefault(f => f.Id == entryType);

            // Only definitions that implement ICultureValueFormatting change the value. Unknown
            // types and other definitions return the input as given.
            if (entryDefinition is ICultureValueFormatting formatting)
            {
                return formatting.GetCultureFormattedValue(inputValue);
            }
            return inputValue;
        }

        public static string GetFilenameWithPath(string filename)
        {
            return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    filename);
        }


        public static string CommaFormatNumber(int num)
        {
            // Groups digits with the current culture's separator, for example 1234567 gives
            // "1,234,567".
            return string.Format("{0:0,0}", num);
        }

        public static string ShortFormatNumber(int num)
        {
            // Examples of each branch: 123456789 uses integer division and gives "123M"; 12345678
            // gives "12.3M"; 123456 gives "123K"; 12345 gives "12.3K"; 9999 gives "9,999".
            if (num >= 100000000)
                return (num / 1000000).ToString("#,0M");

            if (num >= 10000000)
                return (num / 1000000D).ToString("0.#") + "M";

            if (num >= 100000)
                return (num / 1000).ToString("#,0K");

            if (num >= 10000)
                return (num / 1000D).ToString("0.#") + "K";

            return num.ToString("#,0");
        }
    }
}
