/*
 * Collects a warning for each auto-created object in the active model whose property values differ
 * from their defaults, writes the warnings to a CSV file and opens it.
 * GetAutoCreatedObjectPropertyWarnings walks the facility's object collections and hands each
 * auto-created one to a single AutoCreatedChecker, which compares current against default values
 * property by property. Each warning string becomes a ModelWarning, whose WarningName is the
 * file's only column. The command is offered only while portal mode is active, and each early stop
 * shows an information message instead of writing a file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using AddInRegistry;
using App.Containers;
using App.Elements;
using App.Facility;
using App.Model;
using App.Support2;
using Commands;
using Csv;
using Dorvetec.Subdermal;
using ValueProviders;

namespace App.Commands2
{
    /// <summary>
    /// This class implements a command that exports model errors to a file 
    /// </summary>
    class ExportPortalModelingErrorsCommand : CommandBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ExportPortalModelingErrorsCommand() : base(DorvetecCommand.ExportPortalModelingErrors)
        {
        }

        /// <summary>
        /// Checks Elements2, then Connectors, then Elements3, skipping objects not flagged
        /// AutoCreated, so warnings appear in that order. One checker serves all objects, so its
        /// value buffers are reused. Returns an empty list when nothing differs.
        /// </summary>
        static List<string> GetAutoCreatedObjectPropertyWarnings(ExperimentRunner model)
        {
            List<string> warningList = new List<string>();

            AutoCreatedChecker helper = new AutoCreatedChecker();

            // Check every object in the model that is auto-created.
            foreach (AttachedObjectType obj in model.GetFacility().Elements2)
            {
                if (obj.AutoCreated)
                {
                    helper.AddAutoCreatedWarnings(obj, warningList);
                }
            }

            foreach (FacilityNode node in model.GetFacility().Connectors)
            {
                if (node.AutoCreated)
                {
                    helper.AddAutoCreatedWarnings(node, warningList);
                }
            }

            foreach (Element element in model.GetFacility().Elements3)
            {
                if (element.AutoCreated)
                {
                    helper.AddAutoCreatedWarnings(element, warningList);
                }
            }

            return warningList;
        }

        /// <summary>
        /// Handler for the execute event.
        /// </summary>
        public override CommandItem.ExecuteHandler ExecuteHandler
        {
            get
            {
                return context =>
                {
                    ProjectController controller = context.GetCommandManager().GetController();
                    ExperimentRunner project = controller.GetActiveModel();
                    if (project != null)
                    {
                        List<ModelWarning> errorList = new List<ModelWarning>();

                        // An empty result ends with the no-errors message, not with an empty file.
                        List<string> warnings = GetAutoCreatedObjectPropertyWarnings(project);
                        if (warnings.Count > 0)
                        {
                            foreach (String errMsg in warnings)
                            {
                                var modelError = new ModelWarning();
                                modelError.WarningName = errMsg;
                                errorList.Add(modelError);
                            }

                            // The file name needs both the project name and the active run name;
                            // without either, the message below is shown instead.
                            if (controller.GetProjectContext().GetProject() != null && controller.ActiveRun != null)
                            {
                                // For project Depot and run Base this gives
                                // Depot_Base_ModelErrors.csv.
                                string fileName = controller.GetProjectContext().GetProject().Name + "_" + controller.ActiveRun.Name + "_ModelErrors.csv";
                                string filePath = controller.GetHostWindow().GetSaveFileName(FileDialogMode.Option5, fileName, FileFilterKind.Option0);

                                // Null means the dialog was cancelled.
                                if (filePath != null)
                                {
                                    using (Stream stream = controller.GetHostWindow().CreateWriteStream(filePath))
                                    {
                                        if (stream != null)
                                        {
                                            // The delimiter comes from the project's setting
                                            // rather than being a fixed comma.
                                            char delimiter = controller.GetProjectContext().GetProject().GetCsvDelimiter();
                                            CsvExporter.WriteToCsv(errorList, stream, delimiter, CsvExporter.CsvOptions.Default, null);
                                            // Built from the same parts as the suggested name, so
                                            // the message shows that name even when the user
                                            // picked another path.
                                            string friendlyFileName = controller.GetProjectContext().GetProject().Name + "_" + controller.ActiveRun.Name + "_ModelErrors.csv";
                                            controller.GetHostWindow().NotifyInformation("Results written to file " + friendlyFileName, false);
                                        }
                                    }
                                    // Opened after the stream's using block has closed it.
                                    controller.GetHostWindow().OpenLink(filePath);
                                }
                            }
                            else
                            {
                                controller.GetHostWindow().NotifyInformation("Unable to export Portal model errors. Make sure you have a model selected before using the Export Portal Modeling Errors.", false);
                            }
                        }
                        else
                        {
                            controller.GetHostWindow().NotifyInformation("There are no Portal model errors.", false);
                        }
                    }
                    else
                    {
                        // Reached when there is no active model.
                        controller.GetHostWindow().NotifyInformation("There is no project currently open.", false);
                    }
                };
            }
        }

        /// <summary>
        /// Handler for the update event.
        /// </summary>
        public override CommandItem.UpdateHandler UpdateHandler
        {
            get
            {
                return context =>
                {
                    // Portal mode alone drives availability, visibility and the enabled state.
                    bool isActive = context.GetCommandManager().GetController().GetEngine().IsPortalModeActive();
                    context.SetAvailable(isActive);
                    context.SetVisible(isActive);
                    context.SetEnabled(isActive);
                };
            }
        }
    }
}

namespace App.Support2
{
    /// <summary>
    /// Row type for the CSV export; its one property holds a whole warning text.
    /// </summary>
    internal class ModelWarning
    {
        private string warningName;
        [DisplayName("WarningName")]
        public string WarningName
        {
            get
            {
                return warningName;
            }
            set
            {
                warningName = value;
            }
        }

    }

    /// <summary>
    /// Compares an object's current property values with its defaults and adds at most one warning
    /// per object. The two buffers below are shared across calls and cleared for each property.
    /// </summary>
    internal class AutoCreatedChecker
    {
        private readonly PendingOperation currentValues = new PendingOperation(null, false, null, null);
        private readonly PendingOperation defaultValues = new PendingOperation(null, false, null, null);

        public void AddAutoCreatedWarnings(ObjectInstance instance, List<string> warnings)
        {
            foreach (PropertyInstance property in instance.propertyGroup.GetProperties())
            {
                // Cleared first so values from the previous property or object cannot enter this
                // comparison.
                currentValues.Clear();
                defaultValues.Clear();
                property.LoadInitialPropertyValue(currentValues, string.Empty, PropertyInstance.InitialValueSource.DefaultProperty);
                property.GetDefaultInitialPropertyValue(defaultValues, null);

                // For an element whose owner has a reference property, the reference's initial
                // values are merged into the defaults, so values inherited from that reference do
                // not count as differences.
                if (instance is Element element &&
                    element.Owner?.GetReferenceProperty() is ElementReferenceProperty referenceProperty)
                {
                    defaultValues.AddValues(referenceProperty.GetInitialPropertyValues());
                    defaultValues.SetValue(referenceProperty.GetInitialPropertyValues().GetValue());
                }

                // Compare gives null when the two sets match; otherwise it gives the differing
                // entry, whose name, actual value and default value fill the warning.
                if (currentValues.Compare(defaultValues) is var differentProp and not null)
                {
                    warnings.Add($"{instance.InstanceName} is auto-created, but its property '{differentProp.Value.GetName()}' has value '{differentProp.Value.GetActualValue()}', which is different than its default '{differentProp.Value.GetDefaultValue()}'. Table edits on the table where it was auto-created may not work correctly.");
                    // Stops after the first differing property, so each object yields one warning.
                    break;
                }
            }
        }
    }
}
