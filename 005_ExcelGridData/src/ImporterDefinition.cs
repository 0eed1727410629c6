/*
 * Describes the Excel importer to the host: its name, description, icon and fixed identifier, plus
 * a factory for Importer instances and the settings schema. The schema holds one workbook-wide
 * file property and three per-grid properties. The two list properties fill their choices on
 * request by loading the selected workbook through ExcelGridDataRecords.GetOrCreateWorkbook and
 * the host cache. As a result, the names offered are the same ones the records constructor later
 * looks up.
 */
using System.Collections.Generic;
using System.Drawing;
using ExcelGridData.Properties;
using OfficeOpenXml;
using GalteZa.Extensions;
using GalteZa;

namespace ExcelGridData
{
    public class ImporterDefinition : IGridDataImporterDefinition
    {
        /// <summary>
        /// Returned by UniqueID, so the importer keeps the same identity on every run.
        /// </summary>
        static readonly System.Guid MY_ID = new System.Guid("B4EA7B65-7C4C-4B4A-A43B-5E2EC4B143CF");

        public string Name
        {
            get { return "Excel Data Importer"; }
        }

        public string Description
        {
            get { return "An importer for Excel data"; }
        }

        public Image Icon
        {
            get { return Resources.ImportFromExcel; }
        }

        public System.Guid UniqueID
        {
            get { return MY_ID; }
        }

        public IGridDataImporter CreateInstance(IGridDataImporterContext context)
        {
            return new Importer(context);
        }

        public void DefineSchema(IGridDataSchema schema)
        {
            // Importer.GetValues reads the settings under these exact property names, so renaming
            // one needs the same change there.
            var filePathProp = schema.OverallProperties.AddFileProperty("FileName");
            filePathProp.DisplayName = "File Name";
            filePathProp.Description =
                "The file to read from. If this is specified as a relative name (MyData.xlsx or SubFolder\\MyData.xlsx) the final path will be relative to the location of the project.";
            filePathProp.DefaultValue = string.Empty;
            filePathProp.FileFilter = "Excel Files (*.xlsx)|*.xlsx|All Files (*.*)|*.*";

            var rangeProp = schema.PerTableProperties.AddListProperty("WorksheetOrNamedRange", null);
            rangeProp.DisplayName = "Worksheet Or Named Range";
            rangeProp.Description = "The worksheet or named range to read the data from.";
            rangeProp.DefaultValue = string.Empty;
            // The choices are filled in when requested, from the workbook named by the FileName
            // setting.
            rangeProp.GetValues += TypeSelectionProp_GetValues;

            var specificRangeProp = schema.PerTableProperties.AddStringProperty("SpecificRange");
            specificRangeProp.DisplayName = "Specific Range";
            specificRangeProp.Description =
                "If a worksheet is specified, this specified the optional range within that worksheet from which to read the data.";
            specificRangeProp.DefaultValue = string.Empty;

            // Filled with the selected sheet's tables; leaving it empty makes the constructor use
            // the whole sheet or the specific range instead.
            var tableProp = schema.PerTableProperties.AddListProperty("WorksheetTable", null);
            tableProp.DisplayName = "Worksheet Table";
            tableProp.Description =
                "If a worksheet is specified, this specifies the optional table within that worksheet from which to read the data.";
            tableProp.DefaultValue = string.Empty;
            tableProp.GetValues += WorksheetTableProp_GetValues;
        }

        /// <summary>
        /// Lists regular table names and then pivot table names for the worksheet chosen in
        /// WorksheetOrNamedRange, the same order the constructor searches them. When that setting
        /// holds a named range or nothing, no sheet matches and the list is empty. The file name
        /// comes from the first hierarchical property set.
        /// </summary>
        void WorksheetTableProp_GetValues(object? sender, ListAddInPropertyGetValuesEventArgs e)
        {
            if (e.HierarchicalProperties is { Length: > 0 })
            {
                string filePath = e.HierarchicalProperties[0]["FileName"]?.Value as string;
                // Going through the cache lets repeated list requests reuse the workbook until the
                // file is written again.
                ExcelWorkbook workbook = ExcelGridDataRecords.GetOrCreateWorkbook(e.FileServices.GetReference(filePath), e.Cache);

                var sheetTables = new List<string>();
                foreach (ExcelWorksheet sheet in workbook.Worksheets)
                {
                    if (sheet.Name == (e.OtherProperties["WorksheetOrNamedRange"]?.Value as string))
                    {
                        foreach (var table in sheet.Tables)
                        {
                            sheetTables.Add(table.Name);
                        }

                        foreach (var table in sheet.PivotTables)
                        {
                            sheetTables.Add(table.Name);
                        }
                    }
                }

                e.Values = sheetTables.ToArray();
            }
        }

        /// <summary>
        /// Offers each worksheet name followed by each workbook-level name, the two things the
        /// constructor accepts for WorksheetOrNamedRange. If a sheet and a name share a name, the
        /// constructor resolves it as the sheet.
        /// </summary>
        private void TypeSelectionProp_GetValues(object? sender, ListAddInPropertyGetValuesEventArgs e)
        {
            if (e.HierarchicalProperties is { Length: > 0 })
            {
                string filePath = e.HierarchicalProperties[0]["FileName"]?.Value as string;

                ExcelWorkbook workbook = ExcelGridDataRecords.GetOrCreateWorkbook(e.FileServices.GetReference(filePath), e.Cache);

                var worksheetNamesAndNamedRanges = new List<string>();
                foreach (ExcelWorksheet sheet in workbook.Worksheets)
                {
                    worksheetNamesAndNamedRanges.Add(sheet.Name);
                }

                foreach (ExcelNamedRange range in workbook.Names)
                {
                    worksheetNamesAndNamedRanges.Add(range.Name);
                }

                e.Values = worksheetNamesAndNamedRanges.ToArray();
            }
        }
    }
}
