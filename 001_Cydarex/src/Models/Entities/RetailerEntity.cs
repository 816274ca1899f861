/*
 * Base for retailer records, holding ids, names, centre, culture and participation flags;
 * CollectionType is abstract, so each subclass in this document fixes its own value, such as
 * DailyInput, WeeklyInput or MonthlyInput.
 */
using System;
using System.Globalization;
using Cydarex.Enums;

namespace Cydarex.Models.Entities
{
    public abstract class RetailerEntity
    {
        public int RetailerId { get; set; }

        public string RetailerName { get; set; }

        public string CentreName { get; set; }

        public Guid CentreGuid { get; set; }

        public Guid? RetailerGuid { get; set; }

        public CultureInfo CultureInfo { get; set; }

        public bool IsCurrentlyParticipating { get; set; }

        public abstract SaleCollectionType CollectionType { get; }

        public bool IsCentreCMK { get; set; }
    }
}
