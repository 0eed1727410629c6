/*
 * Table export source: for a given export reason it lists column info and row objects, then
 * renders each cell, addressed by column index, row object and row2Index, as a string or as a
 * native object.
 */
using System.Collections.Generic;
using GalteZa.Extensions;

namespace Notifications
{
    internal interface IExportable
    {
        List<global::App.Properties.GridDataExporter.ColumnInfo> GetExportColumns(TableExportReason pExportReason);
        IEnumerable<object> GetRows(TableExportReason pExportReason);
        string GetString(int columnIndex, object row, int row2Index, TableExportReason pExportReason);
        object GetNativeObject(int columnIndex, object row, int row2Index, TableExportReason pExportReason);
    }
}
