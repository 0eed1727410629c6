/*
 * Runs a table row removal step. Execute resolves the table named by TableName and leaves at once
 * when the source is not owned. It reports and leaves when Table is null or Table.bZ().IsInput()
 * is true. Otherwise it either clears the whole table or removes the single row the chosen owner
 * currently refers to. The owner is the token itself or an element resolved from ObjectType and
 * ObjectOrElement, and the owner's row reference may be updated after the removal.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using App.Tables;
using App.Tokens;

namespace ProcessSteps
{
    #region RemoveRows logic

    class RemoveRowsLogic : DefinitionBase<RemoveRowsElement>
    {
        /// <summary>
        /// The four fields are set only in BindToPropertyInstances and read through the getter-only
        /// properties below, so they are null until binding has run.
        /// </summary>
        private CellReferenceEvaluator tableName;
        private EnumPropertyItem removalType;
        private EnumPropertyItem objectType;
        private ObjectReferenceProperty objectOrElement;

        public RemoveRowsLogic(string name, ModelContext context) : base(name, context)
        {
        }

        public CellReferenceEvaluator TableNameProperty
        {
            get { return tableName; }
        }

        public EnumPropertyItem RemovalTypeProperty
        {
            get { return removalType; }
        }

        public EnumPropertyItem ObjectTypeProperty
        {
            get { return objectType; }
        }

        public ObjectReferenceProperty ObjectElementProperty
        {
            get { return objectOrElement; }
        }

        protected override void BindToPropertyInstances()
        {
            tableName = propertyGroup.A((PropertyInstance property) => property.Name == "TableName", RuleOrigin.Cod) as CellReferenceEvaluator;
            removalType = propertyGroup.A((PropertyInstance property) => property.Name == "RemovalType", RuleOrigin.Cod) as EnumPropertyItem;
            objectType = propertyGroup.A((PropertyInstance property) => property.Name == "ObjectType", RuleOrigin.Cod) as EnumPropertyItem;
            objectOrElement = propertyGroup.A((PropertyInstance property) => property.Name == "ObjectOrElement", RuleOrigin.Cod) as ObjectReferenceProperty;
            base.BindToPropertyInstances();
        }

        /// <summary>
        /// Every path ends in PrimaryExit.A(token, false), including the early returns, so the
        /// token is never left parked in this step.
        /// </summary>
        public override void Execute(TokenRunSpace token)
        {
            TableSource tableSource = ElementResolver.ResolveConnection(token, TableNameProperty, null);
            // This early return makes no report, unlike the check further down.
            if (!tableSource.IsOwned())
            {
                PrimaryExit.A(token, false);
                return;
            }
            // The name comes from Table, else from DataTable, else it stays null. It is used only
            // in messages, so a report can still name a source that has only a DataTable.
            string text = null;
            if (tableSource.Table != null)
            {
                text = tableSource.Table.Name;
            }
            else if (tableSource.DataTable != null)
            {
                text = tableSource.DataTable.Name;
            }

            // A report is made here and the token moves on, so the switch below never
            // dereferences tableSource.Table when this condition held.
            if (tableSource.Table == null || tableSource.Table.bZ().IsInput())
            {
                ErrorReporter.Report(token, TableNameProperty, string.Format(ResourceStrings.TheElementStepAttemptedToRemoveObjectFromIProcessModelObjectOrElementTypeRemoval, text));
                PrimaryExit.A(token, false);
                return;
            }

            RemoveRowsType removeRowsType = (RemoveRowsType)RemovalTypeProperty.GetEnumValue(token, token.ParentObjectRunSpace2);
            switch (removeRowsType)
            {
                case RemoveRowsType.RemoveAllRows:
                    {
                        // The count is read before C is called on the table, so the trace reports
                        // the number of rows present before that call.
                        int rowCount = tableSource.Table.c(tableSource.RunSpace);
                        tableSource.Table.C(tableSource.RunSpace);
                        if (token.TraceFlag)
                        {
                            string message = string.Format(ResourceStrings.TiesTheElementRemovedTheEntireContentOfTableObjectTypeTableName, rowCount.ToString(), text);
                            token.traceMethod(token, ExperimentPhase.Member0, message);
                        }

                        break;
                    }
                case RemoveRowsType.RemoveActiveRow:
                    {
                        // Only RemoveActiveRow reads the object type. ParentObject makes the
                        // executing token the owner without resolving anything.
                        RemoveRowsObjectType rowsObjectType = (RemoveRowsObjectType)ObjectTypeProperty.GetEnumValue(token, token.ParentObjectRunSpace2);
                        ElementRunSpace owner = null;
                        if (rowsObjectType == RemoveRowsObjectType.ParentObject)
                        {
                            owner = token;
                        }
                        else
                        {
                            owner = ElementResolver.ResolveElementFromObject<ElementRunSpace>(token, ObjectTypeProperty, ObjectElementProperty, true, false);
                            // An owner that cannot be resolved ends the step with no report and
                            // nothing removed.
                            if (owner == null)
                            {
                                PrimaryExit.A(token, false);
                                return;
                            }
                        }

                        RowLookup row = owner.TableRows.A(tableSource.Table, token, tableSource.RunSpace, null);
                        if (row.IsMissing)
                        {
                            ErrorReporter.Report(token, TableNameProperty, string.Format(ResourceStrings.TheElementStepAttemptedToRemoveRowFromTableObjectTypeTableNameTheRowHadRelationshipsToRowsInOtherTables, text));
                        }

                        tableSource.Table.A(tableSource.RunSpace, row.index);
                        // The owner's row reference is updated only when the run-space context
                        // says so through IsRowRemovalClearsReference.
                        if (((ElementRunSpace)token).GetRunSpaceContext().IsRowRemovalClearsReference())
                        {
                            owner.TableRows.A(tableSource, token, tableSource.RunSpace, false);
                        }

                        if (token.TraceFlag)
                        {
                            // row.index is zero-based and the message adds one, so index 0 is
                            // reported as row 1.
                            string message = string.Format(ResourceStrings.TiesTheElementRemovedRowFromTableObjectTypeTableName, (row.index + 1), text);
                            token.traceMethod(token, ExperimentPhase.Member0, message);
                        }

                        break;
                    }
            }

            // Also reached when RemovalType holds a value that neither case handles; nothing is
            // removed then.
            PrimaryExit.A(token, false);
        }
    }

    #endregion
}
