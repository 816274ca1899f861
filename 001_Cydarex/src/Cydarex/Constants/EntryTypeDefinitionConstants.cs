using System;
using System.Collections.Generic;
using Cydarex.Infrastructure.EntryDefinitions;
using Cydarex.Views.Controls.DataTypeInputControls;

namespace Cydarex.Constants
{
    public static class EntryTypeDefinitionConstants
    {
        // Data types of the Sales API values grid (ValueGridResponse.DataType)
        private const string DecimalDataType = "decimal";
        private const string IntDataType = "int";
        private const string VarcharDataType = "varchar";
        public const string BitDataType = "bit";

        /// <summary>
        /// The definition of each entry type (audit type) the app supports.
        /// </summary>
        public static readonly IEnumerable<IEntryDefinition> EntryDefinitions = new List<IEntryDefinition>
        {
            new GrossSaleEntryDefinition(),
            new NetSaleEntryDefinition(),
            new ClickAndCollectEntryDefinition(),
            new TransactionsEntryDefinition(),
            new CommentEntryDefinition(),
            new ClosedEntryDefinition()
        };

        /// <summary>
        /// The input control created by the entry form for each data type of the values grid.
        /// </summary>
        public static readonly IDictionary<string, Type> EntryTypeControlMap = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { DecimalDataType, typeof(DecimalInputControl) },
            { IntDataType, typeof(IntInputControl) },
            { VarcharDataType, typeof(VarcharInputControl) },
            { BitDataType, typeof(BitInputControl) }
        };
    }
}
