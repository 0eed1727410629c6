namespace ValueProviders
{
    using System.Collections.Generic;
    using App.Definitions;
    using App.Facility;

    /// <summary>
    /// The import and export bindings of a table (or of a table-like definition): the named data
    /// bindings, the one that is active for export, and saving and restoring them for undo.
    /// </summary>
    internal interface ITableBindings
    {
        string Name { get; }

        FacilityModel Parent { get; }

        IEnumerable<NamedDataBinding> ExportBindings { get; }

        NamedDataBinding ActiveExportBinding { get; }

        void SetActiveExportBinding(NamedDataBinding value);

        IEnumerable<NamedDataBinding> GetImportBindings();

        IEnumerable<NamedDataBinding> GetExportBindings();

        NamedDataBinding GetBindingByName(string name);

        NamedDataBinding GetBindingInfoFor(ImporterBase importer);

        NamedDataBinding AddBinding(ImporterBase importer);

        object[] GetColumns();

        /// <summary>Saves the bindings that use the importer, for undo.</summary>
        object SaveDataBindingsFor(ImporterBase importer);

        void RestoreExportDataBindings(object savedData);

        void RestoreImportDataBindings(object savedData);
    }
}
