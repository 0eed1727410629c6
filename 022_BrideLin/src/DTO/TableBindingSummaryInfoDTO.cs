using System;

namespace BrideLin.DTO
{
    /// <summary>
    /// Contains an extensive details of a table binding
    /// </summary>
    public class TableBindingSummaryInfoDTO
    {
        /// <summary>
        /// ModelId
        /// </summary>
        public int ModelId
        {
            get;
            set;
        }

        /// <summary>
        /// Table Id
        /// </summary>
        public int TableId
        {
            get;
            set;
        }

        /// <summary>
        /// Table name
        /// </summary>
        public string TableName
        {
            get;
            set;
        }

        /// <summary>
        /// Binding name
        /// </summary>
        public string BindingName
        {
            get;
            set;
        }

        /// <summary>
        /// Provider Id
        /// </summary>
        public Guid ProviderId
        {
            // Identifies the provider that reads ProviderSettings.
            get;
            set;
        }

        /// <summary>
        /// ProviderSettings
        /// </summary>
        public byte[] ProviderSettings
        {
            // Opaque bytes that only the provider interprets.
            get;
            set;
        }

        /// <summary>
        /// Source, Destination, Both
        /// </summary>
        public int BindingType
        {
            // A raw int meaning source, destination or both; the mapping is not given here.
            get;
            set;
        }

        /// <summary>
        /// Automatic
        /// </summary>
        public bool TableImportIsAutomatic
        {
            get;
            set;
        }

        /// <summary>
        /// Active import
        /// </summary>
        public string ActiveImportBindingName
        {
            // Name of the binding currently used for imports, which may differ from BindingName.
            get;
            set;
        }
    }
}
