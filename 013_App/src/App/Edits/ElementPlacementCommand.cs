/*
 * Undoable model edits, each implementing IUndoableAction as a Do, Undo and ToString trio, where
 * ToString builds the description from localized format strings. Most commands that create
 * something keep the created object after the first Do, and a later Do puts that same object back,
 * often at the index or through the removal handle that the preceding Undo stored. The
 * setter-style commands read the value that Undo restores in their constructor, so such a command
 * has to be built before the change it records. RemoveObjectsCommand.RemoveAll clears several
 * tables at once and records one command or a composite for them. AddToSpaceCommand extends
 * RelationCommand by handing the target object to the facility model around the base link calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace App.Edits
{
    /// <summary>
    /// Wraps two sub-actions, a property add and a grid value edit. On Do it also writes the value
    /// captured at construction into the row's instance of the property; Undo runs the sub-actions
    /// in reverse and does not touch that instance directly.
    /// </summary>
    internal class ElementPlacementCommand : global::Commands.IUndoableAction
    {
        private readonly global::App.ResourceLogs.PropertySource.AddPropertyAction propertyEdit;

        private readonly global::App.Caching.PropertyValueEdit valueEdit;

        /// <summary>
        /// Text of the grid item's property at construction time; every Do, a redo included, writes
        /// this same string rather than whatever the grid holds later.
        /// </summary>
        private readonly string valueText;

        private readonly global::App.Model.TableRow row;

        private readonly global::App.Model.PropertyDefinition property;

        /// <summary>
        /// Filled only when the definition is a NumericPropertyDefinition with a unit type other
        /// than 0. In every other case it stays 0, and Do still passes that 0 to SetIntegerValue if
        /// the row's instance is a NumericProperty.
        /// </summary>
        private int integerValue;

        internal ElementPlacementCommand(global::Commands.ProjectController controller, global::App.Model.PropertyDefinitionSet definitions, global::App.Model.TableRow row, global::App.Model.PropertyDefinition property, global::App.Caching.PropertyGridController gridController, global::PropertyGrid.IGridObject gridObject, global::PropertyGrid.PropertyGridItem item, string text)
        {
            // Both sub-actions are only constructed here; neither runs until Do.
            propertyEdit = new global::App.ResourceLogs.PropertySource.AddPropertyAction(controller, definitions, property);
            valueEdit = new global::App.Caching.PropertyValueEdit(gridController, controller.GetCurrentRun(), gridObject, definitions.dvG, item, property.Name, false, false);
            valueText = item.F().GetProperty().ToString();
            this.row = row;
            this.property = property;
            // The unit type is compared through its int value, so any unit whose value is not 0
            // takes this branch.
            if (this.property is global::App.Properties.NumericPropertyDefinition && (int)((global::App.Properties.NumericPropertyDefinition)this.property).GetUnitType() != 0)
            {
                // This branch needs GetProperty2 to return a NumericProperty, because the as-cast
                // gives null otherwise and the next line would throw a NullReferenceException.
                global::App.Properties.NumericProperty value = ((global::PropertyGrid.IPropertyProvider)item.F()).GetProperty2() as global::App.Properties.NumericProperty;
                integerValue = value.GetIntegerValue();
            }
        }

        public void Do()
        {
            // The property is added before the value edit runs, and the row instance is read only
            // after both, so the direct writes below come after anything the two sub-actions do.
            propertyEdit.Do();
            valueEdit.Do();
            // The instance is read from the row by property.dup each time Do runs rather than
            // cached, so a redo writes into whatever instance the row holds at that moment.
            global::App.Model.PropertyInstance value = row[property.dup];
            value.HXJ = valueText;
            if (value is global::App.Properties.NumericProperty)
            {
                ((global::App.Properties.NumericProperty)value).SetIntegerValue(integerValue);
            }
        }

        public void Undo()
        {
            // Reverse of the Do order, so the value edit is undone while the property added in Do
            // is still present.
            valueEdit.Undo();
            propertyEdit.Undo();
        }

        public override string ToString()
        {
            // The description spans two lines, one per sub-action.
            return propertyEdit.ToString() + Environment.NewLine + valueEdit.ToString();
        }
    }

    /// <summary>
    /// Adds a constraint to an experiment. The first Do creates it; Undo removes it and remembers
    /// its position, and each redo reinserts the same constraint object at that position.
    /// </summary>
    internal class AddObjectCommand : global::Commands.IUndoableAction
    {
        private global::Commands.ProjectController controller;

        private global::App.Experimentation.Experiment2 experiment;

        private global::AddInRegistry.ExperimentConstraint constraint;

        /// <summary>
        /// Set only by Undo from the return of RemoveConstraint; read by the reinsert path of Do
        /// and by the selection call in Undo.
        /// </summary>
        private int constraintIndex;

        public AddObjectCommand(global::Commands.ProjectController controller, global::App.Experimentation.Experiment2 experiment)
        {
            this.controller = controller;
            this.experiment = experiment;
        }

        public void Do()
        {
            // Null only before the first Do, because Undo keeps the reference; so the create call
            // runs once and every redo goes through InsertConstraint.
            if (constraint == null)
            {
                constraint = experiment.AddConstraint();
            }
            else
            {
                experiment.InsertConstraint(constraint, constraintIndex);
            }
            // After either path the constraint and the facility model of the experiment's document
            // are handed to controller.A, with null for the final optional flag.
            controller.A((global::PropertyGrid.IGridObject)constraint, (global::App.Model.PropertyGridContext)experiment.ModelDocument().GetFacilityModel(), (bool?)null);
        }

        public void Undo()
        {
            constraintIndex = experiment.RemoveConstraint(constraint);
            // Selection uses the index that the removal just returned.
            controller.SelectScenarioByIndex(experiment, constraintIndex);
        }

        public override string ToString()
        {
            // Reads constraint.Name, so it needs Do to have run at least once; before that
            // constraint is null.
            return string.Format(global::App.Support2.LocalizedStrings.AddExperimentConstraint(), constraint.Name, experiment.Name);
        }
    }

    /// <summary>
    /// Adds a named configuration to an importer and makes it active. Undo removes it after noting
    /// where it sat, and redo inserts the same configuration object there and activates it again.
    /// </summary>
    internal class ListItemCommand : global::Commands.IUndoableAction
    {
        private readonly global::ValueProviders.ImporterBase importer;

        private readonly global::App.Facility.FacilityModel facility;

        private readonly string configurationName;

        /// <summary>
        /// Null until the first Do; from then on the command keeps this reference, so redo restores
        /// the identical object instead of asking the importer again.
        /// </summary>
        private global::App.Support.Configuration2 configuration;

        /// <summary>
        /// Read-only wrappers over the constructor arguments; the methods below use these rather
        /// than the fields.
        /// </summary>
        private global::ValueProviders.ImporterBase Importer
        {
            get { return importer; }
        }

        private global::App.Facility.FacilityModel Facility
        {
            get { return facility; }
        }

        private string ConfigurationName
        {
            get { return configurationName; }
        }

        /// <summary>
        /// Starts at -1 and is set only by Undo. While Do and Undo alternate, the insert path of Do
        /// runs only after an Undo, so -1 never reaches InsertConfiguration.
        /// </summary>
        private int configurationIndex = -1;

        public ListItemCommand(global::ValueProviders.ImporterBase importer, global::App.Facility.FacilityModel facility, string configurationName)
        {
            this.importer = importer;
            this.facility = facility;
            this.configurationName = configurationName;
        }

        public void Do()
        {
            // A non-null configuration means an earlier Do and Undo already happened, so this call
            // is a redo.
            if (configuration != null)
            {
                Importer.InsertConfiguration(configurationIndex, configuration);
            }
            else
            {
                configuration = Importer.GetOrAddConfiguration(ConfigurationName);
            }
            // Runs on both paths, so after the first Do or a redo the added configuration is the
            // active one.
            Importer.SetActiveConfiguration(configuration);
        }

        public void Undo()
        {
            // Computed before RemoveConfiguration, while the configuration is still in the list,
            // from GetConfigurations and the identity test below; the result is what redo passes
            // to InsertConfiguration.
            configurationIndex = global::Csv.SequenceHelper.A<global::App.Support.Configuration2>(Importer.GetConfigurations(), IsCurrentConfiguration);
            Importer.RemoveConfiguration(configuration);
        }

        public override string ToString()
        {
            return string.Format(global::App.Support2.LocalizedStrings.AddGridDataAddInConfigurationAction(), ConfigurationName, Importer.Name);
        }

        private bool IsCurrentConfiguration(global::App.Support.Configuration2 candidate)
        {
            // Matches by reference: the casts to object make == compare identity even if the type
            // defines its own equality operator, so another configuration with the same name does
            // not match.
            return (object)candidate == (object)configuration;
        }
    }

    /// <summary>
    /// Attaches a network link to a target network element: Do calls OnLinkAdded and Undo calls
    /// OnLinkRemoved with the same link. Both methods are virtual and targetObject is protected, so
    /// subclasses such as AddToSpaceCommand can add steps around them.
    /// </summary>
    internal class RelationCommand : global::Commands.IUndoableAction
    {
        protected global::App.Inventory.NetworkElementInstance targetObject;

        private global::App.Containers.NetworkLink link;

        public RelationCommand(global::App.Inventory.NetworkElementInstance targetObject, global::App.Containers.NetworkLink link)
        {
            this.targetObject = targetObject;
            this.link = link;
        }

        public virtual void Do()
        {
            targetObject.OnLinkAdded(link);
        }

        public virtual void Undo()
        {
            targetObject.OnLinkRemoved(link);
        }

        public override string ToString()
        {
            // Format slots are the link name first and the target name second.
            return string.Format(global::App.Support2.LocalizedStrings.AddLinkToNetwork(), link.Name, targetObject.Name);
        }
    }

    /// <summary>
    /// Adds an experiment to a runner, or, when built with an existing experiment, restores it on
    /// Do through a removal handle. Undo stores the handle that RemoveExperiment returns so the
    /// following Do can hand it back.
    /// </summary>
    internal class SetReferenceCommand : global::Commands.IUndoableAction
    {
        private global::App.Experimentation.Experiment2 experiment;

        private global::AddInRegistry.ExperimentRunner runner;

        private global::AddInRegistry.ExperimentRunner.ExperimentRemoval removal;

        public SetReferenceCommand(global::AddInRegistry.AddInDataSource source, global::AddInRegistry.ExperimentRunner runner, global::App.Experimentation.Experiment2 experiment = null)
        {
            this.runner = runner;
            this.experiment = experiment;
        }

        public void Do()
        {
            // With no experiment given, the first Do creates one and keeps it; every later Do
            // takes the restore path with the handle from the last Undo.
            if (experiment == null)
            {
                experiment = runner.AddExperiment();
            }
            else
            {
                runner.RestoreExperiment(removal);
            }
        }

        public void Undo()
        {
            // The new handle replaces any earlier one, so only the most recent removal can be
            // restored.
            removal = runner.RemoveExperiment(experiment);
        }

        public override string ToString()
        {
            // Needs experiment to be set, either given to the constructor or created by a Do.
            return string.Format(global::App.Support2.LocalizedStrings.AddExperiment(), experiment.Name, runner.Name);
        }
    }

    /// <summary>
    /// Adds one material to the model's material set and removes that same object on Undo; the
    /// first Do and a redo make the same call.
    /// </summary>
    internal class CollectionAddCommand : global::Commands.IUndoableAction
    {
        private global::App.Drawing.FreeSpaceSteeringModel model;

        private global::Displays.MaterialBase material;

        internal CollectionAddCommand(global::App.Drawing.FreeSpaceSteeringModel model, global::Displays.MaterialBase material)
        {
            this.model = model;
            this.material = material;
        }

        public void Do()
        {
            model.MaterialSet.A(material);
        }

        public void Undo()
        {
            model.MaterialSet.Remove(material);
        }

        public override string ToString()
        {
            return global::App.Support2.LocalizedStrings.AddTexture();
        }
    }

    /// <summary>
    /// Creates a model runner in a data source, optionally together with a paired runner. Undo
    /// removes the runners undoably and keeps their RemovedModel states; redo restores from those
    /// states instead of creating new models. The optional callback is reached only through the
    /// handler passed to the source.
    /// </summary>
    internal class ObjectCreateCommand : global::Commands.IUndoableAction
    {
        private global::AddInRegistry.AddInDataSource source;

        private global::Dorvetec.ObjectClass objectClass;

        private string name;

        private global::AddInRegistry.ExperimentRunner createdRunner;

        /// <summary>
        /// Null until the first Undo; this is what separates the first Do, which creates, from a
        /// redo, which restores.
        /// </summary>
        private global::AddInRegistry.AddInDataSource.RemovedModel createdState;

        /// <summary>
        /// Starts as the constructor flag, but the pair path overwrites it through the out argument
        /// of CreateModelWithEntity, so Undo and redo follow the value the source reported rather
        /// than the value requested.
        /// </summary>
        private bool createPair;

        private global::AddInRegistry.ExperimentRunner pairedRunner;

        private global::AddInRegistry.AddInDataSource.RemovedModel pairedState;

        /// <summary>
        /// May be null; InvokeCallback checks it before calling.
        /// </summary>
        private Action<global::AddInRegistry.ExperimentRunner> callback;

        /// <summary>
        /// Delegate to InvokeCallback built once in the constructor, so the source always receives
        /// a non-null handler even when no callback was supplied.
        /// </summary>
        private readonly Action<global::AddInRegistry.ExperimentRunner> createdHandler;

        /// <summary>
        /// Convenience overloads: each forwards to the full constructor, passing null for whichever
        /// of the name and the callback it lacks.
        /// </summary>
        public ObjectCreateCommand(global::AddInRegistry.AddInDataSource source, global::Dorvetec.ObjectClass objectClass, bool createPair)
            : this(source, objectClass, createPair, (string)null, (Action<global::AddInRegistry.ExperimentRunner>)null)
        {
        }

        public ObjectCreateCommand(global::AddInRegistry.AddInDataSource source, global::Dorvetec.ObjectClass objectClass, bool createPair, string name)
            : this(source, objectClass, createPair, name, (Action<global::AddInRegistry.ExperimentRunner>)null)
        {
        }

        public ObjectCreateCommand(global::AddInRegistry.AddInDataSource source, global::Dorvetec.ObjectClass objectClass, bool createPair, Action<global::AddInRegistry.ExperimentRunner> callback)
            : this(source, objectClass, createPair, (string)null, callback)
        {
        }

        /// <summary>
        /// Full constructor; it only stores the arguments, and nothing is created until Do.
        /// </summary>
        public ObjectCreateCommand(global::AddInRegistry.AddInDataSource source, global::Dorvetec.ObjectClass objectClass, bool createPair, string name, Action<global::AddInRegistry.ExperimentRunner> callback)
        {
            this.source = source;
            this.objectClass = objectClass;
            this.createPair = createPair;
            this.callback = callback;
            this.name = name;
            createdHandler = InvokeCallback;
        }

        public void Do()
        {
            if (createdState == null)
            {
                if (createPair)
                {
                    // objectClass is not passed on this path; the runners come back as an array
                    // with the paired runner at index 0 and the created runner at index 1.
                    global::AddInRegistry.ExperimentRunner[] runners = source.CreateModelWithEntity(createdHandler, out createPair, name);
                    pairedRunner = runners[0];
                    createdRunner = runners[1];
                }
                else
                {
                    // Single path: a new runner of objectClass with the given name, which may be
                    // null.
                    createdRunner = source.CreateModel(objectClass, name, createdHandler);
                }
            }
            else if (createPair)
            {
                // Redo restores the paired runner first and then the created one; Undo removes
                // them in the opposite order.
                pairedRunner = source.UndoModelRemoval(pairedState);
                createdRunner = source.UndoModelRemoval(createdState);
            }
            else
            {
                createdRunner = source.UndoModelRemoval(createdState);
            }
        }

        public void Undo()
        {
            // The created runner is removed first. If the out argument left createPair false, no
            // paired state is taken and redo takes the single path.
            createdState = source.RemoveModelUndoably(createdRunner);
            if (createPair)
            {
                pairedState = source.RemoveModelUndoably(pairedRunner);
            }
        }

        public override string ToString()
        {
            // Needs a Do to have run, since createdRunner is set only there.
            return string.Format(global::App.Support2.LocalizedStrings.AddModel(), createdRunner.Name);
        }

        private void InvokeCallback(global::AddInRegistry.ExperimentRunner runner)
        {
            if (callback != null)
            {
                callback(runner);
            }
        }
    }

    /// <summary>
    /// Wraps a runner that already exists when the command is built. Do restores it from
    /// removedState, which only Undo fills, so the first call this command expects is Undo, after
    /// which Do and Undo alternate.
    /// </summary>
    internal class PlaceObjectCommand : global::Commands.IUndoableAction
    {
        private readonly global::Commands.ProjectController controller;

        private readonly global::App.Facility.AttachedObjectType objectType;

        private readonly global::AddInRegistry.AddInDataSource source;

        private global::AddInRegistry.AddInDataSource.RemovedModel removedState;

        private global::AddInRegistry.ExperimentRunner runner;

        public PlaceObjectCommand(global::Commands.ProjectController controller, global::App.Facility.AttachedObjectType objectType, global::AddInRegistry.AddInDataSource source, global::AddInRegistry.ExperimentRunner runner)
        {
            this.controller = controller;
            this.objectType = objectType;
            this.source = source;
            this.runner = runner;
        }

        public void Do()
        {
            // The restore runs inside the controller's batch update scope, which is disposed when
            // the using block ends.
            using (controller.BeginBatchUpdate())
            {
                runner = source.UndoModelRemoval(removedState);
            }
        }

        public void Undo()
        {
            // Keeps the removal state for the next Do; runner is then replaced by whatever
            // UndoModelRemoval returns.
            removedState = source.RemoveModelUndoably(runner);
        }

        public override string ToString()
        {
            return string.Format(global::App.Support2.LocalizedStrings.AddModel(), runner.Name);
        }
    }

    /// <summary>
    /// Adds a symbol to the model's extension store. The first Do creates it with AddSymbol, redo
    /// adds the same symbol back with the default insert origin, and Undo removes it.
    /// </summary>
    internal class ListCreateCommand : global::Commands.IUndoableAction
    {
        private global::App.Drawing.FreeSpaceSteeringModel model;

        private global::App.Adapters.SymbolDefinition symbol;

        internal ListCreateCommand(global::App.Drawing.FreeSpaceSteeringModel model)
        {
            this.model = model;
        }

        public void Do()
        {
            // Null only before the first Do, since Undo keeps the reference.
            if (symbol == null)
            {
                symbol = model.ExtensionStore.AddSymbol();
            }
            else
            {
                model.ExtensionStore.Add(symbol, global::Presentation.SymbolList.InsertOrigin.Default);
            }
        }

        public void Undo()
        {
            model.ExtensionStore.Remove(symbol);
        }

        public override string ToString()
        {
            return global::App.Support2.LocalizedStrings.AddSymbol();
        }
    }

    /// <summary>
    /// Adds a path decorator to a decorator list and registers it with a view tracker. The first Do
    /// creates the decorator, redo re-adds the same object, and both paths end by tracking it.
    /// </summary>
    internal class ElementMoveCommand : global::Commands.IUndoableAction
    {
        private global::Presentation.PathDecoratorList decorators;

        private global::App.ResourceLogs.ViewTracker<global::Displays.PathDecorator, global::App.ResourceLogs.PathDecoratorEditor> tracker;

        private global::Displays.PathDecorator decorator;

        public ElementMoveCommand(global::Presentation.PathDecoratorList decorators, global::App.ResourceLogs.ViewTracker<global::Displays.PathDecorator, global::App.ResourceLogs.PathDecoratorEditor> tracker)
        {
            this.decorators = decorators;
            this.tracker = tracker;
        }

        public void Do()
        {
            if (decorator == null)
            {
                decorator = decorators.AddDecorator();
            }
            else
            {
                decorators.Add(decorator);
            }
            tracker.TrackObject(decorator);
        }

        public void Undo()
        {
            // Untracks before removing, the mirror of Do, which adds before tracking.
            tracker.UntrackObject(decorator);
            decorators.Remove(decorator);
        }

        public override string ToString()
        {
            return global::App.Support2.LocalizedStrings.AddPathDecorator();
        }
    }

    /// <summary>
    /// Swaps sets of child models on a facility: Do removes one array and adds the other, and Undo
    /// does the reverse. Both arrays are held by reference, so changing them after construction
    /// changes what Do and Undo touch.
    /// </summary>
    internal class BulkMoveCommand : global::Commands.IUndoableAction
    {
        private readonly global::App.Facility.FacilityModel facility;

        private readonly global::App.Facility.FacilityModel[] removedModels;

        private readonly global::App.Facility.FacilityModel[] addedModels;

        public BulkMoveCommand(global::App.Facility.FacilityModel facility, global::App.Facility.FacilityModel[] removedModels, global::App.Facility.FacilityModel[] addedModels)
        {
            this.facility = facility;
            this.removedModels = removedModels;
            this.addedModels = addedModels;
        }

        public void Do()
        {
            // Removals come before additions. A model listed in both arrays is removed and then
            // added, so it is present after Do; Undo removes it as an added model and re-adds it
            // as a removed one, so it is present afterwards as well.
            foreach (global::App.Facility.FacilityModel model in removedModels)
            {
                facility.RemoveChildModel(model);
            }
            foreach (global::App.Facility.FacilityModel model in addedModels)
            {
                facility.AddChildModel(model);
            }
        }

        public void Undo()
        {
            // Undo first takes out what Do added, then puts back what Do removed.
            foreach (global::App.Facility.FacilityModel model in addedModels)
            {
                facility.RemoveChildModel(model);
            }
            foreach (global::App.Facility.FacilityModel model in removedModels)
            {
                facility.AddChildModel(model);
            }
        }

        public override string ToString()
        {
            return global::App.Support2.LocalizedStrings.AddRemoveExplicitReferences();
        }
    }

    /// <summary>
    /// Adds a scripted step to the collection returned by facility.Eu and removes it again on Undo.
    /// </summary>
    internal class ScriptStepAddCommand : global::Commands.IUndoableAction
    {
        private readonly global::App.Facility.FacilityModel facility;

        private readonly global::App.Inventory.ScriptedStep step;

        public ScriptStepAddCommand(global::App.Facility.FacilityModel facility, global::App.Inventory.ScriptedStep step)
        {
            this.facility = facility;
            this.step = step;
        }

        public void Do()
        {
            facility.Eu().Add(step);
            // ResetContent is called after the step is in the collection, on every Do including a
            // redo.
            step.ResetContent();
        }

        public void Undo()
        {
            // EntryPointItem is called on the step while it is still in the collection, before
            // removal.
            step.EntryPointItem();
            facility.Eu().Remove(step);
        }

        public override string ToString()
        {
            // Not localized: a fixed format whose first slot wraps the step name in bold tags and
            // whose second holds the facility name.
            return string.Format("Add scripted step <b>{0}</b> to {1}.", step.Name, facility.Name);
        }
    }

    /// <summary>
    /// Adds a property to an element collection and makes it editable, then makes the runner active
    /// and selects the property in the table view. Undo passes the property to collection.A with a
    /// null dictionary and clears the table selection.
    /// </summary>
    internal class ParentAssignCommand : global::Commands.IUndoableAction
    {
        private global::Commands.ProjectController controller;

        private global::AddInRegistry.ExperimentRunner runner;

        private global::Targets.ElementCollection collection;

        private global::App.Model.PropertyDefinition property;

        public ParentAssignCommand(global::Commands.ProjectController controller, global::AddInRegistry.ExperimentRunner runner, global::Targets.ElementCollection collection, global::App.Model.PropertyDefinition property)
        {
            this.controller = controller;
            this.runner = runner;
            this.collection = collection;
            this.property = property;
        }

        public void Do()
        {
            collection.G(property);
            collection.SetPropertyEditable(property, true);
            // Do and Undo both set ActiveRun to runner before the selection call, so that call is
            // made with this runner active whichever direction runs.
            controller.ActiveRun = runner;
            ((global::App.Commands.Tables.TableSelectionControllerBase)controller.GetModelViewContainer().cJm).SelectProperty(property);
        }

        public void Undo()
        {
            // The null dictionary is passed as it is; nothing is kept from Do to hand back here.
            collection.A(property, (Dictionary<global::App.Model.TableRow, global::App.Expressions2.IPropertyStringSource>)null);
            controller.ActiveRun = runner;
            ((global::App.Commands.Tables.TableSelectionControllerBase)controller.GetModelViewContainer().cJm).SelectProperty((global::App.Model.PropertyDefinition)null);
        }

        public override string ToString()
        {
            // Indexes BX()[0], so the table definition must yield at least one element; the format
            // slots are the property name and then that element's InstanceName.
            return string.Format(global::App.Support2.LocalizedStrings.AddTableProperty(), property.Name, collection.GetTableDefinition().BX()[0].InstanceName);
        }
    }

    /// <summary>
    /// Appends a named row to a list's repeat group. The first Do creates the row and writes
    /// entryName into its first cell; Undo passes the row to B, and redo passes the same row to a.
    /// </summary>
    internal class NamedEntryCommand : global::Commands.IUndoableAction
    {
        private global::App.Properties.ListDefinition list;

        private string entryName;

        private global::App.Model.TableRow row;

        public NamedEntryCommand(global::App.Properties.ListDefinition list, string entryName)
        {
            this.list = list;
            this.entryName = entryName;
        }

        public void Do()
        {
            // Null only before the first Do; afterwards the row object is kept, so redo reuses it
            // together with the name already written into it.
            if (row == null)
            {
                global::App.Model.TableRow newRow = list.bW().A(global::App.Properties.RepeatGroup.RowPosition.GUY);
                // The name goes into cell 0 before the row is cached, so the cached row already
                // carries it on redo.
                newRow[0].HXJ = entryName;
                row = newRow;
            }
            else
            {
                list.bW().a(row);
            }
        }

        public void Undo()
        {
            list.bW().B(row);
        }

        public override string ToString()
        {
            return string.Format(global::App.Support2.LocalizedStrings.AddToList(), entryName, list.InstanceName);
        }
    }

    /// <summary>
    /// Binds a log to an importer for export. The first Do adds the log as an item of the importer;
    /// Undo removes the matching export binding and keeps the object that removal returns, and the
    /// next Do restores from it.
    /// </summary>
    internal class ExportBindingCommand : global::Commands.IUndoableAction
    {
        private readonly global::ValueProviders.ImporterBase importer;

        private readonly global::App.Elements.ExportableLogBase log;

        /// <summary>
        /// Non-null only between an Undo that removed a binding and the following Do.
        /// </summary>
        private object removedBinding;

        public ExportBindingCommand(global::ValueProviders.ImporterBase importer, global::App.Elements.ExportableLogBase log)
        {
            this.importer = importer;
            this.log = log;
        }

        public void Do()
        {
            // After a restore the handle is cleared, so the next Undo must find and remove the
            // binding afresh. Undo sets the handle only for a GridDataExporter, so for any other
            // importer this field stays null and redo goes through AddItem again.
            if (removedBinding != null)
            {
                if (importer is global::App.Properties.GridDataExporter)
                {
                    log.RestoreBinding(removedBinding);
                }
                removedBinding = null;
            }
            else
            {
                importer.AddItem((global::ValueProviders.ITableBindings)log);
            }
        }

        public void Undo()
        {
            // First export binding whose AddIn is this importer by reference; null when the log
            // has none.
            global::App.Definitions.NamedDataBinding binding = log.ExportBindings.FirstOrDefault(IsOwnBinding);
            // Removal happens only when a binding was found and the importer is a
            // GridDataExporter; otherwise Undo changes nothing and leaves removedBinding null.
            if (binding != null && importer is global::App.Properties.GridDataExporter)
            {
                removedBinding = log.RemoveBinding(binding);
            }
        }

        public override string ToString()
        {
            return string.Format(global::App.Support2.LocalizedStrings.ApplyLogBinding(), importer?.Name ?? string.Empty, log?.Name ?? string.Empty);
        }

        private bool IsOwnBinding(global::App.Definitions.NamedDataBinding binding)
        {
            // Reference comparison through object casts, so two distinct importers never match,
            // even if they are equal by value.
            return (object)binding.AddIn == (object)importer;
        }
    }

    /// <summary>
    /// Binds a table to an importer. The first Do adds the table as an item of the importer; Undo
    /// removes the binding that names this importer, as an import binding for a DataImporter and as
    /// an export binding otherwise, and redo restores through the matching restore call.
    /// </summary>
    internal class BindingCommand : global::Commands.IUndoableAction
    {
        private readonly global::Commands.ProjectController controller;

        private readonly global::ValueProviders.ImporterBase importer;

        private readonly global::App.Tables.Table2 table;

        private object removedBinding;

        public BindingCommand(global::Commands.ProjectController controller, global::ValueProviders.ImporterBase importer, global::App.Tables.Table2 table)
        {
            this.controller = controller;
            this.importer = importer;
            this.table = table;
        }

        public void Do()
        {
            // Non-null only after an Undo that found a binding; the restore kind chosen here by
            // importer type mirrors the removal kind chosen in Undo.
            if (removedBinding != null)
            {
                if (importer is global::App.Properties.DataImporter)
                {
                    table.RestoreImportBinding(removedBinding);
                }
                else
                {
                    table.RestoreExportBinding(removedBinding);
                }
                removedBinding = null;
            }
            else
            {
                importer.AddItem((global::ValueProviders.ITableBindings)table);
            }
            // Raised on both paths, after the table has changed.
            controller.RaiseStateChanged();
        }

        public void Undo()
        {
            // Import bindings are searched before export bindings, and the first match by importer
            // identity wins. If none matches, removedBinding stays null and the next Do calls
            // AddItem again.
            global::App.Definitions.NamedDataBinding binding = table.GetImportBindings().Concat(table.GetExportBindings()).FirstOrDefault(IsOwnBinding);
            if (binding != null)
            {
                if (importer is global::App.Properties.DataImporter)
                {
                    removedBinding = table.RemoveImportBindingItem(binding);
                }
                else
                {
                    removedBinding = table.RemoveExportBinding(binding);
                }
            }
            controller.RaiseStateChanged();
        }

        public override string ToString()
        {
            return string.Format(global::App.Support2.LocalizedStrings.ApplyTableBinding(), importer?.Name ?? string.Empty, table?.Name ?? string.Empty);
        }

        private bool IsOwnBinding(global::App.Definitions.NamedDataBinding binding)
        {
            return (object)binding.AddIn == (object)importer;
        }
    }

    /// <summary>
    /// Swaps a table's rows between two snapshots, previousRows from the caller and currentRows
    /// taken here, and toggles the import binding through a saved state object. Do puts currentRows
    /// in the table and Undo puts previousRows back. Unless keepProperties is set, Do also passes
    /// each captured column property to the scope context's G, and Undo clears the scope context.
    /// </summary>
    internal class ReparentCommand : global::Commands.IUndoableAction
    {
        private readonly global::Commands.ProjectController controller;

        private readonly global::App.Tables.Table2 table;

        private readonly bool keepProperties;

        /// <summary>
        /// Held by reference from the caller, whereas currentRows and properties below are copied
        /// into new lists, so later changes to the table do not alter those two.
        /// </summary>
        private readonly List<global::App.Model.TableRow> previousRows;

        private readonly List<global::App.Model.TableRow> currentRows;

        private readonly List<global::App.Model.PropertyDefinition> properties;

        private readonly global::App.Definitions.NamedDataBinding oldBinding;

        private readonly global::App.Definitions.NamedDataBinding currentBinding;

        private object bindingState;

        public ReparentCommand(global::Commands.ProjectController controller, global::App.Tables.Table2 table, List<global::App.Model.TableRow> previousRows, bool keepProperties, global::App.Definitions.NamedDataBinding oldInfo, object removeHandle)
        {
            this.controller = controller;
            this.table = table;
            this.keepProperties = keepProperties;
            this.previousRows = previousRows;
            oldBinding = oldInfo;
            // Snapshot of the name store's d() taken at construction, so the command must be built
            // once the table holds the rows that Do is meant to put back.
            currentRows = new List<global::App.Model.TableRow>(table.GetNameStore().d());
            properties = new List<global::App.Model.PropertyDefinition>(table.GetScopeContext().GetPropertyColumns());
            // Used only by ToString to choose between the bind and unbind descriptions.
            currentBinding = table.ImportBinding;
            // Seeds the toggle that runs at the end of Do and Undo.
            bindingState = removeHandle;
        }

        public void Do()
        {
            // A using statement accepts null, so when there is no controller or host window the
            // block runs without the long-operation notice.
            using (controller?.GetHostWindow()?.NotifyInLongOperation())
            {
                // The three scopes open in this order and close in reverse, with all row and
                // binding changes inside the innermost one.
                using (table.Parent.SuspendScope())
                {
                    using (table.GetNameStore().C())
                    {
                        if (!keepProperties)
                        {
                            foreach (global::App.Model.PropertyDefinition property in properties)
                            {
                                table.GetScopeContext().G(property);
                            }
                        }
                        // ClearRows runs first. The rows being dropped then get dvn set to null,
                        // and each incoming row gets a fresh value from D() before it is added to
                        // d().
                        table.ClearRows();
                        foreach (global::App.Model.TableRow row in previousRows)
                        {
                            row.dvn = null;
                        }
                        foreach (global::App.Model.TableRow row in currentRows)
                        {
                            row.dvn = table.GetNameStore().D();
                            table.GetNameStore().d().Add(row);
                        }
                        // Toggle: a null state is saved, and a non-null one is restored and
                        // cleared. For example, with a non-null removeHandle H, Do restores H and
                        // leaves null, Undo saves a new state S, and the next Do restores S; with
                        // a null removeHandle, Do saves and Undo restores.
                        if (bindingState == null)
                        {
                            bindingState = table.SaveBindingState();
                        }
                        else
                        {
                            table.RestoreImportBinding(bindingState);
                            bindingState = null;
                        }
                    }
                }
            }
        }

        public void Undo()
        {
            using (controller?.GetHostWindow()?.NotifyInLongOperation())
            {
                using (table.Parent.SuspendScope())
                {
                    using (table.GetNameStore().C())
                    {
                        // Mirrors Do with the snapshots swapped; the scope context is cleared
                        // after the rows are restored, and the binding toggle runs last, as in Do.
                        table.ClearRows();
                        foreach (global::App.Model.TableRow row in currentRows)
                        {
                            row.dvn = null;
                        }
                        foreach (global::App.Model.TableRow row in previousRows)
                        {
                            row.dvn = table.GetNameStore().D();
                            table.GetNameStore().d().Add(row);
                        }
                        if (!keepProperties)
                        {
                            table.GetScopeContext().Clear();
                        }
                        if (bindingState == null)
                        {
                            bindingState = table.SaveBindingState();
                        }
                        else
                        {
                            table.RestoreImportBinding(bindingState);
                            bindingState = null;
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            // A null import binding at construction yields the unbind description with the table
            // type label; otherwise the bind description is used.
            if (currentBinding == null)
            {
                return string.Format(global::App.Support2.LocalizedStrings.ActionUnbindExternalDataFromItem(), global::App.Support2.LocalizedStrings.TableTypeLabel(), table.Name);
            }
            return string.Format(global::App.Support2.LocalizedStrings.BindExternalDataToTable(), table.Name);
        }
    }

    /// <summary>
    /// Sets a run's frame slider value. Only the run's name is kept; Do and Undo pass it through
    /// GetProjectContext().A().n on each call rather than holding the runner.
    /// </summary>
    internal class IndexChangeCommand : global::Commands.IUndoableAction
    {
        private global::Commands.ProjectController controller;

        private string runName;

        private int oldIndex;

        private int newIndex;

        public IndexChangeCommand(global::Commands.ProjectController controller, global::AddInRegistry.ExperimentRunner runner, int newIndex)
        {
            this.controller = controller;
            runName = runner.GetFacilityModel().Name;
            // oldIndex comes from controller.ActiveRun, not from the runner argument, so Undo
            // writes the active run's value at construction into the named run.
            oldIndex = this.controller.ActiveRun.GetFrameSliderValue();
            this.newIndex = newIndex;
        }

        /// <summary>
        /// Replaces the target value and applies it at once. oldIndex is untouched, so one Undo
        /// after several calls still returns to the value taken at construction.
        /// </summary>
        public void SetNewIndex(int index)
        {
            newIndex = index;
            Do();
        }

        public void Do()
        {
            controller.GetProjectContext().A().n(runName).SetFrameSliderValue(newIndex);
        }

        public void Undo()
        {
            controller.GetProjectContext().A().n(runName).SetFrameSliderValue(oldIndex);
        }

        public override string ToString()
        {
            return global::App.Support2.LocalizedStrings.ActionSetAnimationSpeed();
        }
    }

    /// <summary>
    /// Sets a run's end time, keeping only the run's name and the old and new times; the old time
    /// is read from the runner argument at construction.
    /// </summary>
    internal class EndTimeCommand : global::Commands.IUndoableAction
    {
        private global::Commands.ProjectController controller;

        private string runName;

        private DateTime oldEndTime;

        private DateTime newEndTime;

        public EndTimeCommand(global::Commands.ProjectController controller, global::AddInRegistry.ExperimentRunner runner, DateTime newEndTime)
        {
            this.controller = controller;
            runName = runner.GetFacilityModel().Name;
            // Read before any change is made, so the command has to be built before the new end
            // time is applied.
            oldEndTime = runner.GetSettings().EndTime;
            this.newEndTime = newEndTime;
        }

        public void Do()
        {
            controller.GetProjectContext().A().n(runName).GetSettings().EndTime = newEndTime;
        }

        public void Undo()
        {
            controller.GetProjectContext().A().n(runName).GetSettings().EndTime = oldEndTime;
        }

        public override string ToString()
        {
            return global::App.Support2.LocalizedStrings.ActionSetEndingDateTime();
        }
    }

    /// <summary>
    /// Swaps the add-in source of an experiment and refreshes the property grid when it shows an
    /// experiment-related object. The old identifier comes from the swap itself, so Undo can hand
    /// it back.
    /// </summary>
    internal class ExperimentCommand : global::Commands.IUndoableAction
    {
        private global::App.Experimentation.Experiment2 experiment;

        private global::Commands.IWorkbenchServices services;

        private global::App.Caching.PropertyGridController gridController;

        private global::App.Diagnostics.NamedIdentifier newAddIn;

        private global::App.Diagnostics.NamedIdentifier oldAddIn;

        internal ExperimentCommand(global::App.Experimentation.Experiment2 experiment, GalteZa.Extensions.IExperimentationAddInDefinition addIn, global::Commands.IWorkbenchServices services, global::App.Caching.PropertyGridController gridController)
        {
            this.experiment = experiment;
            this.services = services;
            this.gridController = gridController;
            // A null addIn leaves newAddIn null, so Do swaps in null and ToString reports
            // clearing.
            if (addIn != null)
            {
                newAddIn = new global::App.Diagnostics.NamedIdentifier(addIn.UniqueID, addIn.Name);
            }
        }

        private void RefreshPropertyGrid()
        {
            global::PropertyGrid.IGridObject current;
            global::App.Model.PropertyGridContext context;
            gridController.GetCurrentObjectAndContext(out current, out context);
            // The grid is refreshed only when it shows an Experiment2, an ExperimentControl or an
            // ExperimentResponse; any other object is left as it is.
            if (current is global::App.Experimentation.Experiment2 || current is global::AddInRegistry.ExperimentControl || current is global::AddInRegistry.ExperimentResponse)
            {
                // The object is cleared and then set again with its original context, so the grid
                // is given the same object afresh after the swap.
                gridController.SetCurrentObject(null, null, false, false);
                gridController.SetCurrentObject(current, context, false, false);
            }
        }

        public void Do()
        {
            // The return value is the previous source, which becomes the value that Undo swaps
            // back.
            oldAddIn = experiment.SwapAddInSource(newAddIn);
            RefreshPropertyGrid();
        }

        public void Undo()
        {
            experiment.SwapAddInSource(oldAddIn);
            RefreshPropertyGrid();
        }

        public override string ToString()
        {
            // Picks one of three texts by which identifiers have non-empty text from A(): no new
            // one means clear, no old one means set, and both means change. oldAddIn is filled
            // only by Do, so before the first Do a non-empty new add-in reports a set.
            if (newAddIn == null || string.IsNullOrEmpty(newAddIn.A()))
            {
                return global::App.Support2.LocalizedStrings.ClearExperimentAddIn();
            }
            if (oldAddIn == null || string.IsNullOrEmpty(oldAddIn.A()))
            {
                return string.Format(global::App.Support2.LocalizedStrings.ActionSetExperimentAddIn(), newAddIn.A());
            }
            return string.Format(global::App.Support2.LocalizedStrings.ChangeExperimentAddIn(), oldAddIn.A(), newAddIn.A());
        }
    }

    /// <summary>
    /// Sets the run end type on a DateParser settings object; the old value is read at
    /// construction.
    /// </summary>
    internal class RunEndTypeCommand : global::Commands.IUndoableAction
    {
        private global::App.Diagnostics.DateParser settings;

        private global::Dorvetec.RunEndType oldEndType;

        private global::Dorvetec.RunEndType newEndType;

        public RunEndTypeCommand(global::App.Diagnostics.DateParser settings, global::Dorvetec.RunEndType newEndType)
        {
            this.settings = settings;
            oldEndType = settings.RunEndType;
            this.newEndType = newEndType;
        }

        public void Do()
        {
            settings.RunEndType = newEndType;
        }

        public void Undo()
        {
            settings.RunEndType = oldEndType;
        }

        public override string ToString()
        {
            // Format slots are the old end type and then the new one, each formatted by the enum's
            // string conversion.
            return string.Format(global::App.Support2.LocalizedStrings.ChangeRunEndType(), oldEndType, newEndType);
        }
    }

    /// <summary>
    /// Same pattern for the run length in hours: the old value is read at construction, and Do and
    /// Undo assign the new or the old value.
    /// </summary>
    internal class EndTimeHoursCommand : global::Commands.IUndoableAction
    {
        private global::App.Diagnostics.DateParser settings;

        private double oldHours;

        private double newHours;

        public EndTimeHoursCommand(global::App.Diagnostics.DateParser settings, double newHours)
        {
            this.settings = settings;
            oldHours = this.settings.EndTimeHours;
            this.newHours = newHours;
        }

        public void Do()
        {
            settings.EndTimeHours = newHours;
        }

        public void Undo()
        {
            settings.EndTimeHours = oldHours;
        }

        public override string ToString()
        {
            // Both doubles are formatted by the localized string's own format, the old value
            // first.
            return string.Format(global::App.Support2.LocalizedStrings.ChangeRunLength(), oldHours, newHours);
        }
    }

    /// <summary>
    /// Sets a run's start time in the same way as EndTimeCommand, and also reports through
    /// CanExecute whether the command may run.
    /// </summary>
    internal class StartTimeCommand : global::Commands.IUndoableAction, global::Commands.ICommandState
    {
        private global::Commands.ProjectController controller;

        private string runName;

        private DateTime oldStartTime;

        private DateTime newStartTime;

        public StartTimeCommand(global::Commands.ProjectController controller, global::AddInRegistry.ExperimentRunner runner, DateTime newStartTime)
        {
            this.controller = controller;
            runName = runner.GetFacilityModel().Name;
            // The old start time comes from the runner argument at construction.
            oldStartTime = runner.GetSettings().StartTime;
            this.newStartTime = newStartTime;
        }

        public void Do()
        {
            controller.GetProjectContext().A().n(runName).GetSettings().StartTime = newStartTime;
        }

        public void Undo()
        {
            controller.GetProjectContext().A().n(runName).GetSettings().StartTime = oldStartTime;
        }

        public override string ToString()
        {
            return global::App.Support2.LocalizedStrings.ActionSetStartingDateTime();
        }

        public bool CanExecute
        {
            get
            {
                global::AddInRegistry.ExperimentRunner runner = controller.GetProjectContext().A().n(runName);
                // True when the named run is not found or when its Be() is false, so a missing run
                // does not block execution.
                return runner == null || !runner.Be();
            }
        }
    }

    /// <summary>
    /// Replaces a table column property with another and moves the grid and table selection to
    /// whichever one is in place. Do keeps the list of strings returned by the replacement, and
    /// Undo hands that list back when swapping the properties the other way.
    /// </summary>
    internal class ReplaceLinkCommand : global::Commands.IUndoableAction
    {
        private global::Commands.ProjectController controller;

        private global::App.Tables.Table2 table;

        private global::App.Model.PropertyDefinition oldProperty;

        private global::App.Model.PropertyDefinition newProperty;

        private List<string> replacedValues;

        public ReplaceLinkCommand(global::Commands.ProjectController controller, global::App.Tables.Table2 table, global::App.Model.PropertyDefinition oldProperty, global::App.Model.PropertyDefinition newProperty)
        {
            this.controller = controller;
            this.table = table;
            this.oldProperty = oldProperty;
            this.newProperty = newProperty;
        }

        public void Do()
        {
            // Do passes a null list, so the first swap and every redo rely on the scope context
            // alone; the returned list is what Undo needs.
            replacedValues = table.GetScopeContext().A(oldProperty, newProperty, (List<string>)null);
            controller.A((global::PropertyGrid.IGridObject)newProperty, (global::App.Model.PropertyGridContext)null, (bool?)null);
            // The table view may be absent, and the selection step is skipped then.
            if (controller.GetGridDataViewForType9() != null)
            {
                ((global::App.Commands.Tables.TableSelectionControllerBase)controller.GetGridDataViewForType9()).SelectProperty(newProperty);
            }
        }

        public void Undo()
        {
            table.GetScopeContext().A(newProperty, oldProperty, replacedValues);
            controller.A((global::PropertyGrid.IGridObject)oldProperty, (global::App.Model.PropertyGridContext)null, (bool?)null);
            if (controller.GetGridDataViewForType9() != null)
            {
                ((global::App.Commands.Tables.TableSelectionControllerBase)controller.GetGridDataViewForType9()).SelectProperty(oldProperty);
            }
            // Cleared after Undo, so the next Do stores a fresh list.
            replacedValues = null;
        }

        public override string ToString()
        {
            return string.Format(global::App.Support2.LocalizedStrings.ChangeTableProperty(), oldProperty.Name, table.Name, oldProperty.XmlTypeName, newProperty.XmlTypeName);
        }
    }

    /// <summary>
    /// Replaces a table state variable with a new one. On the first Do the old variable's XML is
    /// read into the new one; later Do calls only swap and select.
    /// </summary>
    internal class ReplaceObjectCommand : global::Commands.IUndoableAction
    {
        private global::Commands.ProjectController controller;

        private global::App.Tables.Table2 table;

        private global::App.Model.StateVariable2 oldState;

        private global::App.Model.StateVariable2 newState;

        private bool copyPending = true;

        public ReplaceObjectCommand(global::Commands.ProjectController controller, global::App.Tables.Table2 table, global::App.Model.StateVariable2 oldState, global::App.Model.StateVariable2 newState)
        {
            this.controller = controller;
            this.table = table;
            this.oldState = oldState;
            this.newState = newState;
            // The new variable takes the old name at construction, before any Do.
            this.newState.Name = this.oldState.Name;
        }

        public void Do()
        {
            // The swap happens before the copy, so the copy fills a variable that is already in
            // the table.
            table.GetScopeContext().A(oldState, newState);
            // Cleared before copying, so the copy is not attempted again even if reading fails.
            if (copyPending)
            {
                copyPending = false;
                using (StringWriter writer = new StringWriter())
                {
                    string xml;
                    using (XmlWriter xmlWriter = XmlWriter.Create(writer, global::Parsing.XmlSettings.FragmentWriterSettings))
                    {
                        // The old variable is written as an XML fragment into the string writer;
                        // the XmlWriter is disposed before the text is taken, so all of its output
                        // is flushed.
                        oldState.WriteXml(xmlWriter, new global::Parsing.XmlWriteContext());
                    }
                    xml = writer.ToString();
                    if (newState is global::App.Elements.ElementReferenceProperty2)
                    {
                        // For an ElementReferenceProperty2 target, every occurrence of the text
                        // ElementType= in the XML is renamed, so ReadXml sees no attribute by that
                        // name.
                        xml = xml.Replace("ElementType=", "NoNo_BadBad=");
                    }
                    using (StringReader reader = new StringReader(xml))
                    {
                        using (XmlReader xmlReader = XmlReader.Create(reader, global::Parsing.XmlSettings.ReaderSettings))
                        {
                            // Moves the reader to the first content node so ReadXml starts at the
                            // element.
                            xmlReader.MoveToContent();
                            // Any exception from ReadXml is discarded; the swap stays in place and
                            // the new variable keeps whatever was read before the exception.
                            try
                            {
                                newState.ReadXml(xmlReader, new global::AddInContexts.LoadContext(controller.GetServices(), global::AddInContexts.LoadContext.ExperimentFormat.DQv));
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            controller.A((global::PropertyGrid.IGridObject)newState, (global::App.Model.PropertyGridContext)null, (bool?)null);
            ((global::App.Commands.Tables.TableSelectionControllerBase)controller.GetGridDataViewForType9())?.SelectDataItem(newState);
        }

        public void Undo()
        {
            table.GetScopeContext().A(newState, oldState);
            controller.A((global::PropertyGrid.IGridObject)oldState, (global::App.Model.PropertyGridContext)null, (bool?)null);
            ((global::App.Commands.Tables.TableSelectionControllerBase)controller.GetGridDataViewForType9())?.SelectDataItem(oldState);
        }

        public override string ToString()
        {
            return string.Format(global::App.Support2.LocalizedStrings.ChangeTableState(), oldState.Name, table.Name, oldState.GetGridObjectClassName(), newState.GetGridObjectClassName());
        }
    }

    /// <summary>
    /// Clears a target's breakpoint and keeps the pair that ClearBreakpoint returns so Undo can
    /// restore it.
    /// </summary>
    internal class ClearBreakpointCommand : global::Commands.IUndoableAction
    {
        private global::AgentStatistics.IBreakpointable target;

        private global::AgentStatistics.BindingPair breakpoint;

        public ClearBreakpointCommand(global::AgentStatistics.IBreakpointable target)
        {
            this.target = target;
        }

        public void Do()
        {
            breakpoint = target.ClearBreakpoint();
        }

        public void Undo()
        {
            target.RestoreBreakpoint(breakpoint);
            // Dropped after restoring; the next Do fetches a fresh pair.
            breakpoint = null;
        }

        public override string ToString()
        {
            return "Clear Breakpoint";
        }
    }

    /// <summary>
    /// Clears a table's rows on Do and puts the given rows back on Undo. RemoveAll clears tables
    /// directly and records these commands afterwards, so the rows list is the snapshot taken
    /// before clearing.
    /// </summary>
    internal class RemoveObjectsCommand : global::Commands.IUndoableAction
    {
        private readonly global::Commands.ProjectController controller;

        private readonly global::App.Tables.Table2 table;

        private readonly List<global::App.Model.TableRow> rows;

        public RemoveObjectsCommand(global::Commands.ProjectController controller, global::App.Tables.Table2 table, List<global::App.Model.TableRow> rows)
        {
            this.controller = controller;
            this.table = table;
            this.rows = rows;
        }

        /// <summary>
        /// Lets RemoveAll list the table names in a composite description.
        /// </summary>
        internal string GetName()
        {
            return table.Name;
        }

        public void Do()
        {
            using (controller?.GetHostWindow()?.NotifyInLongOperation())
            {
                using (table.Parent.SuspendScope())
                {
                    using (table.GetNameStore().C())
                    {
                        // Rows are detached by setting dvn to null after ClearRows; Undo gives
                        // each row a fresh D() value before adding it back.
                        table.ClearRows();
                        foreach (global::App.Model.TableRow row in rows)
                        {
                            row.dvn = null;
                        }
                    }
                }
            }
        }

        public void Undo()
        {
            using (controller?.GetHostWindow()?.NotifyInLongOperation())
            {
                using (table.Parent.SuspendScope())
                {
                    using (table.GetNameStore().C())
                    {
                        table.ClearRows();
                        foreach (global::App.Model.TableRow row in rows)
                        {
                            row.dvn = table.GetNameStore().D();
                            table.GetNameStore().d().Add(row);
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            return string.Format(global::App.Support2.LocalizedStrings.ClearGridData(), table.Name);
        }

        /// <summary>
        /// Clears every given table inside the bulk-update, validation and batch scopes of the
        /// first table's parent, and records one command per cleared table when undo is wanted.
        /// </summary>
        public static void RemoveAll(List<global::App.Tables.Table2> tables, global::Commands.ProjectController controller)
        {
            // An empty list returns before tables[0] is read.
            if (tables.Count == 0)
            {
                return;
            }
            List<RemoveObjectsCommand> commands = new List<RemoveObjectsCommand>();
            bool recordUndo = true;
            // recordUndo becomes false only when there is an active run whose facility model's
            // IsLocked() returns false. With no active run the null-conditional yields null, null
            // == false is false, and undo is recorded.
            if (controller.ActiveRun?.GetFacilityModel().IsLocked() == false)
            {
                recordUndo = false;
            }
            // All three scopes are opened on the first table's parent only.
            global::App.Facility.FacilityModel parent = tables[0].Parent;
            using (parent.BeginBulkUpdate())
            {
                using (parent.Runtime?.GetValidationErrors()?.b())
                {
                    using (parent.BeginBatch())
                    {
                        foreach (global::App.Tables.Table2 table in tables)
                        {
                            // The view container, its cJm and the returned scope may each be null;
                            // a null scope makes this using do nothing.
                            using (controller.GetModelViewContainer()?.cJm?.BeginBulkDataLoad(table))
                            {
                                // The snapshot must be taken before ClearRows, or the list would
                                // hold no rows to restore; when undo is off, no copy is made.
                                List<global::App.Model.TableRow> rows = recordUndo ? new List<global::App.Model.TableRow>(table.GetNameStore().d()) : null;
                                table.ClearRows();
                                if (recordUndo)
                                {
                                    commands.Add(new RemoveObjectsCommand(controller, table, rows ?? new List<global::App.Model.TableRow>()));
                                }
                            }
                        }
                        // One table yields a plain command; the return inside the using blocks
                        // still disposes every scope.
                        if (commands.Count == 1)
                        {
                            controller.GetProjectContext().HUX.Record((global::Commands.IUndoableAction)commands[0], (object)null, (object)null);
                            return;
                        }
                        // Two or more commands are wrapped in a CompositeCommand whose description
                        // joins the table names, so tables T1 and T2 give "T1, T2". With
                        // recordUndo false the list is empty and nothing is recorded.
                        if (commands.Count > 1)
                        {
                            string[] names = commands.Select(command => command.GetName()).ToArray();
                            string text = string.Join(", ", names);
                            IList<global::Commands.IUndoableAction> actions = commands.Cast<global::Commands.IUndoableAction>().ToList();
                            string description = string.Format(global::App.Support2.LocalizedStrings.ClearGridDataMultiple(), text);
                            controller.GetProjectContext().HUX.Record((global::Commands.IUndoableAction)new global::App.Adapters.CompositeCommand(actions, description, (Func<IDisposable>)null), (object)null, (object)null);
                        }
                    }
                }
            }
        }
    }
}

namespace App.Elements2
{
    /// <summary>
    /// Extends RelationCommand. Do first passes the target network element to the runner's facility
    /// model with Public scope and then adds the link; Undo removes the link first and then removes
    /// the element for restore.
    /// </summary>
    internal class AddToSpaceCommand : global::App.Edits.RelationCommand
    {
        private global::AddInRegistry.ExperimentRunner runner;

        public AddToSpaceCommand(global::AddInRegistry.ExperimentRunner runner, global::App.Containers.NetworkLink link, global::App.Inventory.NetworkElementInstance network)
            : base(network, link)
        {
            this.runner = runner;
        }

        public override void Do()
        {
            runner.GetFacilityModel().A<global::App.Inventory.NetworkElementInstance>(targetObject, global::Dorvetec.DorvetecEnums.ElementScope.Public);
            base.Do();
        }

        public override void Undo()
        {
            // Reverse of Do, so the link is removed while the element is still in the facility
            // model.
            base.Undo();
            runner.GetFacilityModel().RemoveElementForRestore((global::App.Elements.Element)targetObject);
        }

        public override string ToString()
        {
            // A create-network line followed by the base link description.
            return string.Format(global::App.Support2.LocalizedStrings.CreateNetwork(), targetObject.Name) + System.Environment.NewLine + base.ToString();
        }
    }
}
