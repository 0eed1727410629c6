/*
 * Exports the property definitions owned directly by the active model's facility to a user-named
 * CSV file, one row per property, and then opens the file. The execute handler relies on the
 * update handler's active-model check and dereferences the model with the null-forgiving operator.
 * The row query is lazy, so its lookups and casts run only while rows are written, inside the
 * long-operation notice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using AddInRegistry;
using App.Model;
using App.ResourceLocations;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;
using GalteZa;

namespace App.Commands2
{
    /// <summary>Command to export the current model's properties to a CSV file.</summary>
    class ExportModelPropertiesCommand : CommandBase
    {
        /// <summary>Construct this command.</summary>
        public ExportModelPropertiesCommand() : base(DorvetecCommand.ExportModelProperties)
        {
        }

        /// <summary>Handler for updating the menu.</summary>
        public override CommandItem.UpdateHandler UpdateHandler
        {
            get
            {
                return context =>
                {
                    context.SetAvailable(true);
                    context.SetVisible(true);
                    // Always available and visible, but enabled only when there is an active model
                    // to export.
                    context.SetEnabled(context.GetCommandManager().GetController().GetActiveModel() != null);
                };
            }
        }

        /// <summary>Handle the command when executed.</summary>
        public override CommandItem.ExecuteHandler ExecuteHandler
        {
            get
            {
                return context =>
                {
                    ExperimentRunner? activeModel = context.GetCommandManager().GetController().GetActiveModel();

                    // Keeps only definitions whose Owner is the same object as the collection from
                    // GetPropertyDefinitions, compared by reference through the object casts. Each
                    // one is paired with the first same-named PropertyDefinitions entry, where
                    // First throws if none matches, and with the parent element's property
                    // instance of that name.
                    IEnumerable<(PropertyDefinition obj, IPropertyDefinition property, PropertyInstance propInfo)> propInfoSpecifier =
                        from PropertyDefinition obj in activeModel!.GetFacility().GetPropertyDefinitions()
                        where (object)obj.Owner == (object)activeModel.GetFacility().GetPropertyDefinitions()
                        select (obj,
                            activeModel.GetFacility().PropertyDefinitions.First(property => property.Name == obj.Name),
                            (PropertyInstance)activeModel.GetFacility().ParentElement.propertyGroup.GetProperty(obj.Name));

                    using (IDisposable noOp = context.GetCommandManager().GetController().GetHostWindow().NotifyInLongOperation())
                    {
                        // The suggested name is the project file name without extension, an
                        // underscore, the model name and _Properties.csv. For project Plant.xyz
                        // and model Line1 this gives Plant_Line1_Properties.csv, and with no
                        // project path the name starts with the underscore.
                        string? filePath = context.GetCommandManager().GetController().GetHostWindow().GetSaveFileName(FileDialogMode.Option5, Path.GetFileNameWithoutExtension(context.GetCommandManager().GetController().GetProjectContext().GetFilePath() ?? "") + "_" + activeModel!.Name + "_Properties.csv", FileFilterKind.Option0);

                        // A cancelled dialog gives null or empty, and then nothing is written or
                        // opened.
                        if (filePath is not null && filePath != string.Empty)
                        {
                            using (Stream stream = context.GetCommandManager().GetController().GetHostWindow().CreateWriteStream(filePath))
                            using (StreamWriter writer = new StreamWriter(stream))
                            {
                                // Seven header columns, in the same order as the values written
                                // for each row below, so change both together.
                                writer.WriteLine(string.Join(",", ["Name", "Object Type", "Display Name", "Category", "Description", "Default Value", "Current Value"]));

                                foreach ((PropertyDefinition obj, IPropertyDefinition property, PropertyInstance propInfo) in propInfoSpecifier)
                                {
                                    // Each value is escaped for a comma delimiter, and a null
                                    // current value becomes an empty field.
                                    writer.WriteLine(string.Join(",", new string[] { property.Name, obj.ObjectType, property.DisplayName, property.CategoryName, obj.Description, property.DefaultString, propInfo.StringValue ?? "" }
                                        .Select(value => CsvEscaping.Escape(value, ','))));
                                }
                            }

                            // The file is opened only after both using blocks close, so the writer
                            // has flushed and released it.
                            context.GetCommandManager().GetController().GetHostWindow().OpenLink(filePath);
                        }
                    }
                };
            }
        }

        /// <summary>The command short description.</summary>
        public override string ShortDescription => LongDescription;

        /// <summary>The command long description.</summary>
        public override string LongDescription => LocalizedStrings.ExportModelProperties_LongDescription();
    }
}
