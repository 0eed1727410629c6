/*
 * Holds one scenario of an experiment: its control values, table-binding and data-connector
 * configuration choices, replication counts, per-replication results and run status, all exposed
 * through several interfaces for callers and through a property grid for editing. Control and
 * response lookups all go through the owning Experiment2 (the `definition`), which owns the shared
 * statistics, the constraint runspace and the refresh queue that each setter notifies. Replication
 * results may arrive from worker threads, so the replication map is guarded by `lockReplications`,
 * and the completed count is incremented atomically. Values set from other threads are marshalled
 * onto the list control's synchronization context. `WriteXml2` and `ReadScenario` persist only
 * non-default state and rebuild it through the same setters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using GalteZa;
using AddInRegistry;
using App.Model;
using App.Tables;
using App.Properties;
using App.Definitions;
using App.Diagnostics;
using App.Support;
using AgentStatistics;
using AddInContexts;
using AddInLoader;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using ValueProviders;
using AutoCompleteProviders;
using Resources;
using IInputValidator = LibraryServices.IPromptValidator;

namespace App.Experimentation
{
    /// <summary>
    /// Every value interface it implements returns `this`, so one object answers control, response,
    /// constraint, table-binding and connector-configuration queries. Results are enumerated by
    /// filtering the experiment-wide statistics summaries down to this scenario.
    /// </summary>
    internal class ExperimentScenario : ObjectInstance
        , System.ComponentModel.IDataErrorInfo
        , IScenario
        , IInputValidator
        , IControlValues
        , IResponseValues
        , IConstraintValues
        , ITableBindingValues
        , IScenarioResults
        , IDorvetecCollection<IScenarioResult>
        , IEnumerable<IScenarioResult>
        , IEnumerable
        , IComparable
        , IDataConnectorConfigurationValues
    {
        #region Instance variables

        /// <summary>
        /// Context that control-value writes are marshalled to when they arrive on another thread;
        /// it may be null, in which case writes run on the calling thread.
        /// </summary>
        private SynchronizationContext listControlSynchronizationContext;

        #region Name and Description
		/// <summary>
		/// Last failure text from name validation; the grid and IDataErrorInfo report it, and it is
		/// reset on each name assignment.
		/// </summary>
		private string nameErrorText;
        #endregion

        #region Replications
        /// <summary>
        /// The number of replications desired for this experimental condition.
        /// </summary>
		private int replicationsRequired;
		/// <summary>
		/// The number of replications that have been completed for this experimental condition.
		/// </summary>
		private int replicationsCompleted;
        /// <summary>
        /// Stored inverted: `Active` returns its negation, so the default `false` makes a new
        /// scenario active.
        /// </summary>
        private bool _enabled;
        #endregion
        /// <summary>
        /// Held in UTC (set from `DateTime.UtcNow`); `ScenarioEndedTimeStamp` converts it to local
        /// time for display.
        /// </summary>
        private DateTime? lastRunCompleted;
		private StatusWithErrors status;
		#endregion Instance variables

		#region Serialization constants
		/// <summary>
		/// Element and child names used by both `WriteXml2` and `ReadScenarioXml`; changing one
		/// breaks loading of files written with the old name.
		/// </summary>
		private const string ScenarioLabel = "Scenario";
		private const string TableBindingsParentLabel = "TableBindings";
		private const string TableBindingLabel = "TableBinding";
		private const string ImportConfigurationsParentLabel = "AddInConfigurations";
		private const string ImportConfigurationLabel = "AddInConfiguration";
		#endregion Serialization constants
		#region Constructor and Initialization / Serialization
		
		/// <summary>
		/// Binding name chosen per table; `tableBindingNamesInvalid` holds the matching validity
		/// flag, and the two are added to and removed from together.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<Table2, string> tableBindings = new System.Collections.Generic.Dictionary<Table2, string>();
		private readonly System.Collections.Generic.Dictionary<Table2, bool> tableBindingNamesInvalid = new System.Collections.Generic.Dictionary<Table2, bool>();
		/// <summary>
		/// Configuration name chosen per data importer, paired with
		/// `addInConfigurationNamesInvalid` in the same way as the table-binding dictionaries.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<DataImporter, string> addInConfigurations =
			new System.Collections.Generic.Dictionary<DataImporter, string>();
		private readonly System.Collections.Generic.Dictionary<DataImporter, bool> addInConfigurationNamesInvalid = new System.Collections.Generic.Dictionary<DataImporter, bool>();
		
        /// <summary>
        /// Keyed by 1-based replication number so results added out of order by parallel runs still
        /// enumerate in number order; every access takes `lockReplications`.
        /// </summary>
        private System.Collections.Generic.SortedDictionary<int, ReplicationResult> replications = new System.Collections.Generic.SortedDictionary<int, ReplicationResult>();
		private object lockReplications = new object();
		
		/// <summary>
		/// The required count starts at the experiment's default, which is why `WriteXml2` only
		/// writes it when it differs. The context comes from the model context if present,
		/// otherwise from whatever context is current on the constructing thread.
		/// </summary>
		public ExperimentScenario(Experiment2 ps, string instanceName)
			: base(ps, instanceName)
		{
			replicationsRequired = ps.DefaultReplicationsRequired;
			listControlSynchronizationContext = ps.HXo.A<SynchronizationContext>(ModelContext.ModelKeys.dQY) ?? SynchronizationContext.Current;
        }

		internal SynchronizationContext GetSynchronizationContext()
		{
			return listControlSynchronizationContext;
		}
        #endregion

        #region Properties

        #region Scenario
        [System.ComponentModel.DisplayName(" ")]
		[System.ComponentModel.Category(ScenarioLabel)]
        [Dorvetec.Containers.EnableCheckboxInColumnHeader(true)]
		[System.Reflection.Obfuscation(Exclude = true)]
        public bool Active
		{
			// Inverted read of `_enabled`; the setter stores the negation and queues a refresh of
			// this row.
			get { return !this._enabled; }
			set 
			{
				this._enabled = !value;
				((Experiment2)definition).QueueRefresh(this);
			}
		}

        /// <summary>
        /// Returns the descriptive name of this scenario.
        /// </summary>
        [System.ComponentModel.DisplayName("Name")]
        [System.ComponentModel.Category(ScenarioLabel)]
		[System.Reflection.Obfuscation(Exclude = true)]
		public override string InstanceName
		{
			get { return base.InstanceName; }
			// The new name is assigned even when validation fails; the failure only survives in
			// `nameErrorText`, which the grid and IDataErrorInfo then show for this field.
			set
			{
				//set the error text to null so that edit doesn't fail the second time through
				this.nameErrorText = null;
				// Clearing first and then validating means a name that becomes valid again leaves
				// no stale error behind.
				this.ValidateInstanceName(value, ref this.nameErrorText);
				base.InstanceName = value;
				((Experiment2)definition).QueueRefresh(this);
			}
		}

        /// <summary>
        /// Returns the descriptive description of this scenario.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
		[System.Reflection.Obfuscation(Exclude = true)]
        public override string Description
		{
			get { return base.Description; }
			set { base.Description = value; }
		}

		[System.ComponentModel.Browsable(false)]
		public ExperimentationStatus RunStatus
		{
			// Status is held in the shared `status` wrapper, which also carries the error flag
			// read by `IsResultsStale`.
			get
			{
				return this.status.GetStatus();
			}
			internal set
			{
				this.status.SetStatus(value);
				((Experiment2)definition).QueueRefresh(this);
			}
		}

		[System.ComponentModel.Browsable(false)]
		public bool IsResultsStale
		{
			get
			{
				return this.status.GetHasErrors();
			}
			internal set
			{
				this.status.SetHasErrors(value);
				((Experiment2)definition).QueueRefresh(this);
			}
		}

        [System.ComponentModel.DisplayName("Status")]
        [System.ComponentModel.Category(ScenarioLabel)]
		[System.Reflection.Obfuscation(Exclude = true)]
        [Dorvetec.Containers.DynamicDisplayBackgroundColorProperty("StatusWrapperColor")]
        public StatusWithErrors StatusWrapper
        {
            get
            {
                return this.status;
            }
        }

        [System.ComponentModel.DisplayName("Last Run Completed At:")]
        [System.ComponentModel.Category(ScenarioLabel)]
        [System.Reflection.Obfuscation(Exclude = true)]
        public DateTime? ScenarioEndedTimeStamp
        {
            get
            {
                // Null stays null; otherwise the stored UTC time is converted to local time for
                // the grid column.
                return this.lastRunCompleted == null ? null : this.lastRunCompleted.Value.ToLocalTime();
			}
		}


		/// <summary>
		/// A scenario belongs to a grid context only when that context is the facility model of the
		/// owning experiment's document.
		/// </summary>
		public override bool IsOwnedBy(PropertyGridContext c)
		{
			return (definition as Experiment2).ModelDocument().GetFacilityModel() == c;
		}

		/// <summary>
		/// A name equal to the current one (by `NameComparer.a`) is accepted without asking the
		/// experiment, so re-entering a scenario's own name does not collide with itself; otherwise
		/// the experiment decides and fills `errorText` on conflict.
		/// </summary>
		public bool ValidateInstanceName(string newValueToTest, ref string errorText)
		{
			if (!NameComparer.a(newValueToTest, this.Name))
			{
				if (!(definition as Experiment2).IsScenarioNameFree(newValueToTest, ref errorText))
				{
					return false;
				}
			}
			return true;
		}

		public override string GetGridObjectClassName()
		{
            return ResourceStrings.oW();
        }

		/// <summary>
		/// Uses the same visibility test as `GetGridPropertyItemList`, so included properties and
		/// grid rows agree.
		/// </summary>
		public bool IsPropertyIncluded(PropertyInstance property)
		{
			return (definition as Experiment2).IsVisibleControl(property.Bv());
		}

        [System.ComponentModel.Browsable(false)]
        public string Name
        {
            get
            {
                return this.InstanceName;
            }
        }
        #endregion Scenario

        #region Replications
        [System.ComponentModel.DisplayName("Required")]
        [System.ComponentModel.Category("Replications")]
		[System.Reflection.Obfuscation(Exclude = true)]
		public int ReplicationsRequired
		{
			get { return this.replicationsRequired; }
			// Raising the required count above the completed count resets the run status to its
			// default; e.g. required 10 with 5 completed resets it, while required 5 with 5
			// completed leaves it unchanged.
			set
			{
				this.replicationsRequired = value;
				((Experiment2)definition).QueueRefresh(this);

                if (this.replicationsRequired > this.replicationsCompleted)
                {
					this.RunStatus = default(ExperimentationStatus);
                }
            }
        }

        [System.ComponentModel.DisplayName("Completed")]
        [System.ComponentModel.Category("Replications")]
        [Dorvetec.Containers.SpecialEditor(App.Expressions2.VisitStage.Member6, ProgressBarMaximumFieldName = "ReplicationsRequired")]
		[System.Reflection.Obfuscation(Exclude = true)]
        public int ReplicationsCompleted
        {
            get { return this.replicationsCompleted; }
            // Private so outside code changes the count only through
            // `IncrementReplicationsCompleted` or `ResetResults`; XML loading also uses this
            // setter.
            private set
            {
				replicationsCompleted = value;
				((Experiment2)definition).QueueRefresh(this);
            }
        }
        #endregion Replications
        #endregion

        #region IScenario Members

        [System.ComponentModel.Browsable(false)]
        public IExperiment Experiment
		{
			get { return definition as Experiment2; }
		}

        /// <summary>
        /// Returns false for controls that are not ExperimentControl instances or when an
        /// ArgumentException is thrown while setting. A control whose class name matches neither
        /// branch is silently ignored and still returns true.
        /// </summary>
        public bool SetControlValue(IExperimentControl control, string stringValueOfControl)
        {
            var controlImp = control as ExperimentControl;
            if (controlImp == null)
            {
                return false;
            }
            try
            {
                // When no context was captured or the caller is already on it, the value is
                // written directly; otherwise `Send` runs the write synchronously on that context
                // before returning.
                if (this.listControlSynchronizationContext == null || this.listControlSynchronizationContext == SynchronizationContext.Current)
                {
					SetScenarioControlValueFromString(controlImp, stringValueOfControl);
                }
                else
                {
					listControlSynchronizationContext.Send(obj => SetScenarioControlValueFromString(controlImp, stringValueOfControl), null);
                }
            }
            catch (System.ArgumentException)
            {
                // Invalid control component, invalid control or values passed.
                return false;
            }
            return true;

            // The control's grid class name chooses the route: the `oE()` branch stores it as a
            // property value through `A`, and the `oF()` branch stores it as a data-connector
            // configuration through the indexer, which validates it.
            void SetScenarioControlValueFromString(ExperimentControl targetControl, string value)
            {
                if (targetControl.GetGridObjectClassName() == ResourceStrings.oE())
                {
                    A(targetControl.Name, (LabelValue)value);
                    return;
                }
                if (targetControl.GetGridObjectClassName() == ResourceStrings.oF())
                {
                    ((IDataConnectorConfigurationValues)this)[targetControl.Name] = value;
                }
            }
        }

        /// <summary>
        /// Mirrors `SetControlValue` without thread marshalling; if the class name matches neither
        /// branch the ref argument is left unchanged and true is still returned.
        /// </summary>
        public bool GetControlValue(IExperimentControl control, ref string stringValueOfControl)
        {
            var controlImp = control as ExperimentControl;
            if (controlImp == null)
            {
                return false;
            }
            try
            {
				if (controlImp.GetGridObjectClassName() == ResourceStrings.oE())
					stringValueOfControl = (string)base.SetId(controlImp.Name);
				else if (controlImp.GetGridObjectClassName() == ResourceStrings.oF())
					stringValueOfControl = ((IDataConnectorConfigurationValues)this)[controlImp.Name];
			}
            catch (System.ArgumentException)
            {
                // Invalid control component, invalid control or values passed.
                return false;
            }
            return true;
        }

        /// <summary>
        /// False means the response's statistic has no average yet, e.g. before any replication
        /// reports it; the ref value is then untouched.
        /// </summary>
        public bool GetResponseValue(IExperimentResponse response, ref double averageResponseValue)
        {
            var tmpResult = this.GetResponseStatistic(response as ExperimentResponse);
            if (!tmpResult.AverageOrNull().HasValue)
            {
                return false;
            }
            averageResponseValue = tmpResult.AverageOrNull().Value;
            return true;
        }

        /// <summary>
        /// Polls until the requested replication is both counted as completed and stored. It then
        /// looks up the response by name and returns false if that replication lacks it.
        /// </summary>
        public bool GetResponseValueForReplication(IExperimentResponse response, int replicationNumber, ref double responseValueForReplication)
        {
            if (response == null)
            {
                throw new System.ArgumentNullException("iExperimentResponse");
            }
            if (response.Experiment != Experiment)
            {
                throw new System.ArgumentException("Called with wrong IExperimentResponse", "iExperimentResponse");
            }
            if (replicationNumber < 1)
            {
                throw new System.ArgumentException("Replication number must be 1-based", "replicationNumber");
            }
            // Up to 6000 passes with a 10 ms sleep each, so a replication that never arrives
            // blocks the caller for roughly 60 seconds before false is returned.
            var halfHour = 0;
            while (halfHour++ < 6000)
            {
                // A replication counted as completed may not yet be stored by
                // `SetReplicationResult`, so a null record keeps the loop waiting instead of
                // failing.
                if (replicationNumber <= this.ReplicationsCompleted)
                {
                    var replicationRecord = this.GetReplicationResult(replicationNumber);
                    if (replicationRecord != null)
                    {
                        var r = replicationRecord.I().Find(r9 => NameComparer.a(r9.Name, response.Name));
                        if (r != null)
                        {
                            responseValueForReplication = r.Value;
                            return true;
                        }
                        return false;
                    }
                }
                System.Threading.Thread.Sleep(10);
            }
            return false;
        }

        /// <summary>
        /// False when the constraint has no evaluable value; see `GetConstraintResult` for the
        /// cases that produce an empty value.
        /// </summary>
        public bool GetConstraintValue(IExperimentConstraint constraint, ref double constraintLeftSideValue)
        {
            var tmpResult = this.GetConstraintResult(constraint.Name);
            if (!tmpResult.GetValue().HasValue)
            {
                return false;
            }
            constraintLeftSideValue = tmpResult.GetValue().Value;
            return true;
        }

        [System.ComponentModel.Browsable(false)]
        public IControlValues ControlValues
        {
            get { return this; }
        }

        [System.ComponentModel.Browsable(false)]
        public IResponseValues ResponseValues
        {
            get { return this; }
        }

        [System.ComponentModel.Browsable(false)]
        public IConstraintValues ConstraintValues
        {
            get { return this; }
        }

        [System.ComponentModel.Browsable(false)]
		public ITableBindingValues TableBindingValues
		{
			get { return this;  }
		}

        [System.ComponentModel.Browsable(false)]
		public IDataConnectorConfigurationValues DataConnectorConfigurationValues
		{
			get { return this; }
		}


		/// <summary>
		/// Constraints that evaluate to no value are skipped and count as satisfied; only a value
		/// above the upper or below the lower bound makes the result false. With no constraints the
		/// result is true.
		/// </summary>
		public bool SatisfiesAllConstraints()
		{
			foreach (ExperimentConstraint icst in (definition as Experiment2).Parameters())
			{
				var vCstValue = this.GetConstraintResult(icst.Name);
				if (vCstValue.GetValue().HasValue)
				{
					if (vCstValue.IsAboveUpperBound() || vCstValue.IsBelowLowerBound())
					{
						return false;
					}
				}
			}

			return true;
		}
		#endregion

		#region IControlValues Members

		/// <summary>
		/// Reads through `base.SetId` cast to string and writes through `base.A`; unlike
		/// `SetControlValue`, neither checks the control's class or the thread.
		/// </summary>
		string IControlValues.this[string controlName]
		{
			get { return (string)base.SetId(controlName); }
			set
			{
				base.A(controlName, (LabelValue)value);
			}
		}

		#endregion

		#region IResponseValues Members

		/// <summary>
		/// Throws ArgumentException for a name that is not a response of this experiment; a known
		/// response with no average yet yields NaN instead of throwing.
		/// </summary>
		double IResponseValues.this[string responseName]
		{
			get
			{
                var response = (definition as IExperiment).Responses[responseName] as ExperimentResponse;
				if (response == null)
				{
					throw new System.ArgumentException((string)null, "responseName");
				}
				return this.GetResponseStatistic(response).AverageOrNull() ?? double.NaN;
			}
		}
		#endregion

		#region IConstraintValues Members

		/// <summary>
		/// Same contract as the response indexer: an unknown name throws, and a constraint that
		/// cannot be evaluated yields NaN.
		/// </summary>
		double IConstraintValues.this[string constraintName]
		{
			get
			{
                var constraint = (definition as IExperiment).Constraints[constraintName] as ExperimentConstraint;
                if (constraint == null)
                {
                    throw new System.ArgumentException((string)null, "constraintName");
                }
                return this.GetConstraintResult(constraintName).GetValue() ?? double.NaN;
            }
		}

		#endregion

		#region ITableBindingValues
		/// <summary>
		/// Getter returns null when the table exists but has no binding chosen, and throws only
		/// when the table name is unknown. The setter rejects null values and always overwrites,
		/// re-running validation.
		/// </summary>
		string ITableBindingValues.this[string tableName]
		{
			get
			{
				var table = (definition as Experiment2).ModelDocument().GetFacilityModel().GetTables().FindTable(tableName);
				if (table == null)
				{
					throw new ArgumentException(null, "tableName");
				}
				string tableBindingName;
				if (this.tableBindings.TryGetValue(table, out tableBindingName))
				{
					return tableBindingName;
				}
				else
				{
					return null;
				}
			}
			set
			{
				var tableDefinition = (definition as Experiment2).ModelDocument().GetFacilityModel().GetTables().FindTable(tableName);
				if (tableDefinition == null)
				{
					throw new ArgumentException(null, "tableName");
				}

				if (value == null)
				{
					throw new ArgumentException(null, "value");
				}

				this.SetTableBindingValue(tableDefinition, value, ValueSetMode.Overwrite);
			}
		}

		/// <summary>
		/// Same contract as the table-binding indexer, looking the importer up by exact name among
		/// the facility's import data connectors of type DataImporter.
		/// </summary>
		string IDataConnectorConfigurationValues.this[string addInName]
		{
			get
			{
                var addIn = (definition as Experiment2).ModelDocument().GetFacilityModel().GetImportDataConnectors().OfType<DataImporter>().FirstOrDefault(ai => ai.Name == addInName);
				if (addIn == null)
				{
					throw new ArgumentException(null, "addInName");
				}
				string configurationName;
				if (this.addInConfigurations.TryGetValue(addIn, out configurationName))
				{
					return configurationName;
				}
				else
				{
					return null;
				}
			}
			set
			{
                var addInDefinition = (definition as Experiment2).ModelDocument().GetFacilityModel().GetImportDataConnectors().OfType<DataImporter>().FirstOrDefault(ai => ai.Name == addInName);
				if (addInDefinition == null)
				{
					throw new ArgumentException(null, "addInName");
				}

				if (value == null)
				{
					throw new ArgumentException(null, "value");
				}

				this.SetAddInConfigurationValue(addInDefinition, value, ValueSetMode.Overwrite);
			}
		}
		#endregion

        #region Replication results

        /// <summary>
        /// Counts one more completed replication for this scenario.
        /// </summary>
        public void IncrementReplicationsCompleted()
        {
            // Atomic increment so replications finishing on parallel threads do not lose counts;
            // it bypasses the private setter and so queues the refresh itself.
            System.Threading.Interlocked.Increment(ref this.replicationsCompleted);
			((Experiment2)definition).QueueRefresh(this);
        }

        /// <summary>
        /// Add a completed replication to the scenario (keyed by replication number for unordered threaded addition)
        /// </summary>
        /// <param name="replicationNumber"></param>
        /// <param name="replication"></param>
        public void SetReplicationResult(int replicationNumber, ReplicationResult replication)
        {
			// The statistics learn their scenario before the experiment subscribes to them, then
			// the replication drops its reference. `Subscribe` receives the object read before
			// `SetStatistics(null)`, so this order must be kept. A second result with the same
			// number replaces the first.
			if (replication.GetStatistics() != null)
			{
				replication.GetStatistics().SetScenario(this);
			}

            lock (this.lockReplications)
            {
                this.replications[replicationNumber] = replication;
            }

			((Experiment2)definition).Subscribe(replication.GetStatistics());
			replication.SetStatistics((App.Expressions3.IStatisticsArchive)null);
			((Experiment2)definition).QueueRefresh(this);
        }

        /// <summary>
        /// Retrieve a specific replication from the scenario (for accessing replication specific response) or return null
        /// </summary>
        /// <param name="replicationNumber"></param>
        /// <returns>The replication result or null</returns>
        public ReplicationResult GetReplicationResult(int replicationNumber)
        {
            // Null when the number has not been stored yet or after `ResetResults` cleared the
            // map.
            lock (this.lockReplications)
            {
                ReplicationResult val954;
                if (this.replications.TryGetValue(replicationNumber, out val954))
                {
                    return val954;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the result for a replication, creating it on demand; threadsafe.
        /// </summary>
        internal ReplicationResult GetOrCreateReplicationResult(int arvv)
        {
            // Check and insert happen under one lock, so two threads asking for the same number
            // get the same instance.
            ReplicationResult val0;
            lock (this.lockReplications)
            {
                if (!replications.TryGetValue(arvv, out val0))
                {
                    val0 = new ReplicationResult(definition.Name, this.InstanceName, arvv);
                    this.replications[arvv] = val0;
                }
            }
            return val0;
        }
		#endregion

		/// <summary>
		/// The experiment creates the statistic for this scenario and response on first request, so
		/// this never returns a wrapper around a missing entry.
		/// </summary>
		public StatisticDisplay GetResponseStatistic(ExperimentResponse arvv)
		{
			return new StatisticDisplay((definition as Experiment2).GetOrAddStatistic(this, arvv.Name));
		}

		/// <summary>
		/// Returns an empty ConstraintValue when the constraint name is unknown, its expression is
		/// empty, the expression cannot be parsed, or evaluation throws ExpressionException;
		/// callers see these cases as no value.
		/// </summary>
		public ConstraintValue GetConstraintResult(string constraint)
		{
			var cstrMeta = (definition as IExperiment).Constraints[constraint] as ExperimentConstraint;
			if (cstrMeta == null || string.IsNullOrEmpty(cstrMeta.Expression)) 
			{
				return new ConstraintValue();
			}

			var parsedExpr = cstrMeta.GetEvaluableExpression();
			if (parsedExpr == null)
			{
				return new ConstraintValue();
            }

            // Before evaluating, each of this scenario's property values is copied onto the root
            // object of the experiment's scratch runspace, so the expression sees this scenario's
            // controls. A property the context rejects with ArgumentException is skipped.
            var scenarioProcessingContext = (definition as Experiment2).ScratchRunspace().GetRootRunSpace();

            var context = (scenarioProcessingContext.Definition as App.Facility.AttachedObjectType);
			foreach (var member in this.propertyGroup.BY())
			{
				try
				{
					((ObjectInstance)context).A(member.Bv().Name, (LabelValue)member.HXJ);
				}
				catch (System.ArgumentException)
				{
				}
			}
			try
			{
                // Evaluated against the scratch runspace with its unit conversions and a
                // ThrowingErrorSink, so expression errors arrive as ExpressionException and are
                // caught below.
                return new ConstraintValue(
							   (double)parsedExpr.GetExpressionValue(null, scenarioProcessingContext, null, default(Dorvetec.DorvetecEnums.UnitType), 0, ((App.Elements.ElementRunSpace)scenarioProcessingContext).GetRunSpaceContext().GetUnitConversions(), false, new ThrowingErrorSink())
						   , cstrMeta);
			}
			catch (ExpressionException)
			{
			}
			return new ConstraintValue();
		}

		#region table bindings
		/// <summary>
		/// Null means no binding has been chosen for the table.
		/// </summary>
		public string GetTableBindingValue(Table2 table)
		{
			if (!this.tableBindings.TryGetValue(table, out var rr9))
			{
                return null;
			}
			return rr9;
		}

		/// <summary>
		/// With IfMissing an existing entry is kept, which loading uses so the first entry read for
		/// a table wins. Every stored value is validated immediately, so the invalid flag always
		/// exists for a stored table.
		/// </summary>
		public void SetTableBindingValue(Table2 table, string bindingName, ValueSetMode newBinding = ValueSetMode.Overwrite)
		{
			if(newBinding != ValueSetMode.Overwrite && this.tableBindings.ContainsKey(table))
			{
				return;
			}

			this.tableBindings[table] = bindingName;
			this.ValidateTableBindingName(table, bindingName);
		}

		/// <summary>
		/// Iterates a snapshot array because entries are removed from the dictionary during the
		/// loop. A table is dropped, with its validity flag, when `Experiment2.HasMultipleNodes`
		/// returns false for it.
		/// </summary>
		private void RemoveOutmodedBindings()
		{
			var cachedValueArray = this.tableBindings.ToArray();
			foreach (var cachedValue in cachedValueArray)
			{
				if (!Experiment2.HasMultipleNodes(cachedValue.Key))
				{
					this.tableBindings.Remove(cachedValue.Key);
					this.tableBindingNamesInvalid.Remove(cachedValue.Key);
				}
			}
		}

		/// <summary>
		/// Safe to enumerate `tableBindings` here because validation writes only to
		/// `tableBindingNamesInvalid`.
		/// </summary>
		internal void RevalidateTableBindings()
		{
			foreach(var tableBindingKeypair in this.tableBindings)
			{
				this.ValidateTableBindingName(tableBindingKeypair.Key, tableBindingKeypair.Value);
			}
		}

		/// <summary>
		/// Marks the name invalid when no import binding of the table has exactly that name
		/// (ordinal `==`, case-sensitive).
		/// </summary>
		private void ValidateTableBindingName(Table2 tableDef, string bindingName)
		{
			this.tableBindingNamesInvalid[tableDef] = !tableDef.GetImportBindings().Any(s8 => s8.Name == bindingName);
        }

		/// <summary>
		/// An unknown table yields no error. For a known table, an invalid name is reported before
		/// a missing binding; a stored, valid binding yields null.
		/// </summary>
		public string GetTableBindingError(string tableName)
		{
			var tableDef = (definition as Experiment2).ModelDocument().GetFacilityModel().GetTables().FindTable(tableName);
			if (tableDef == null)
			{
				return null;
			}

			bool bindingNameRemainsInvalid;
			if (this.tableBindingNamesInvalid.TryGetValue(tableDef, out bindingNameRemainsInvalid) && bindingNameRemainsInvalid)
			{
				return "A binding of this name does not exist on this table.";
			}

			if (!this.tableBindings.ContainsKey(tableDef))
			{
				return "A binding value must be set.";
			}

			return null;
		}

		/// <summary>
		/// The stored binding follows a rename only if it still equals the name recorded when the
		/// reference update began.
		/// </summary>
		internal void RenameTableBinding(NamedDataBinding nw, Table2 tableDef, string tableNameWhenReferenceUpdateBegan)
		{
			if (this.tableBindings.ContainsKey(tableDef) && this.tableBindings[tableDef] == tableNameWhenReferenceUpdateBegan)
			{
				this.tableBindings[tableDef] = nw.Name;
			}
			//else don't bother, because user has modified binding.  Just update the validation.
			this.ValidateTableBindingName(tableDef, nw.Name);
		}
		#endregion

		#region addin configurations
		/// <summary>
		/// Null means no configuration has been chosen for this importer.
		/// </summary>
		public string GetAddInConfigurationValue(DataImporter addIn)
		{
			if (!this.addInConfigurations.TryGetValue(addIn, out var rr9))
			{
				return null;
			}
			return rr9;
        }

		/// <summary>
		/// Same Overwrite or IfMissing rule as `SetTableBindingValue`, followed by immediate
		/// validation.
		/// </summary>
		public void SetAddInConfigurationValue(DataImporter addIn, string bindingName, ValueSetMode newBinding = ValueSetMode.Overwrite)
		{
			if (newBinding != ValueSetMode.Overwrite && this.addInConfigurations.ContainsKey(addIn))
			{
				return;
			}

			this.addInConfigurations[addIn] = bindingName;
			this.ValidateAddInConfigurationName(addIn, bindingName);
		}

		/// <summary>
		/// Snapshot iteration as in `RemoveOutmodedBindings`; an importer is dropped when
		/// `Experiment2.HasBindings` returns false for it.
		/// </summary>
		private void RemoveOutmodedAddInConfigurations()
		{
			var cachedValueArray = this.addInConfigurations.ToArray();
			foreach (var cachedValue in cachedValueArray)
			{
				if (!Experiment2.HasBindings(cachedValue.Key))
				{
					this.addInConfigurations.Remove(cachedValue.Key);
					this.addInConfigurationNamesInvalid.Remove(cachedValue.Key);
				}
			}
		}

		internal void RevalidateAddInConfigurations()
		{
			foreach (var configurationKeypair in this.addInConfigurations)
			{
				this.ValidateAddInConfigurationName(configurationKeypair.Key, configurationKeypair.Value);
			}
		}

		/// <summary>
		/// The literal "[Default]" is always valid; any other name must match one of the importer's
		/// configuration names exactly.
		/// </summary>
		private void ValidateAddInConfigurationName(DataImporter addIn, string configName)
		{
			if (configName == "[Default]")
			{
				this.addInConfigurationNamesInvalid[addIn] = false;
                return;
			}
			this.addInConfigurationNamesInvalid[addIn] = !addIn.GetConfigurations().Any(s8 => s8.GetName() == configName);
        }

		/// <summary>
		/// Unknown importer yields null. The "must be set" message appears when the validity
		/// dictionary has no entry for the importer, which holds exactly when no configuration was
		/// ever stored for it.
		/// </summary>
		public string GetAddInConfigurationError(string addInName)
		{
            var addIn = (definition as Experiment2).ModelDocument().GetFacilityModel().GetImportDataConnectors().OfType<DataImporter>().FirstOrDefault(ai => ai.Name == addInName);
			if (addIn == null)
			{
				return null;
			}

			if (this.addInConfigurationNamesInvalid.TryGetValue(addIn, out var configNameRemainsInvalid) && configNameRemainsInvalid)
			{
				return "A configuration of this name does not exist on this data connector.";
			}

			if (!this.addInConfigurationNamesInvalid.ContainsKey(addIn))
			{
				return "A configuration value must be set.";
			}

			return null;
		}

		/// <summary>
		/// Only DataImporter settings are handled; other importer types return without change.
		/// </summary>
		internal void RenameAddInConfiguration(Configuration2 configuration, ImporterBase modelSetting, string configNameWhenReferenceUpdateBegan)
		{
            if (!(modelSetting is DataImporter addInModelSetting)) return;
            if (this.addInConfigurations.ContainsKey(addInModelSetting) && this.addInConfigurations[addInModelSetting] == configNameWhenReferenceUpdateBegan)
			{
				this.addInConfigurations[addInModelSetting] = configuration.GetName();
			}
			//else don't bother, because user has modified binding.  Just update the validation.
			this.ValidateAddInConfigurationName(addInModelSetting, configuration.GetName());
        }
		#endregion

		#region Run state

		/// <summary>
		/// Goes through the property setters so each step queues a refresh; the replication map is
		/// cleared under its lock because worker threads may still be adding results.
		/// </summary>
		public void ResetResults()
		{
			this.ReplicationsCompleted = 0;
			this.RunStatus = default(ExperimentationStatus);
			lastRunCompleted = null;
			this.IsResultsStale = false;
			lock ( lockReplications )
			{
				replications.Clear();
			}
		}

		/// <summary>
		/// Stored in UTC; `WriteXml2` persists it and `ScenarioEndedTimeStamp` shows it in local
		/// time.
		/// </summary>
		public void MarkRunCompleted()
		{
			this.lastRunCompleted = DateTime.UtcNow;
		}

		/// <summary>
		/// The callback runs once per response of each stored replication, in replication-number
		/// order, while `lockReplications` is held. Other threads storing or reading replications
		/// wait until every callback returns.
		/// </summary>
		public void ForwardReplicationResponses(ResultCallback svrScenarioVisitor)
		{
			lock ( this.lockReplications ) // Locking here, don't traverse outside the lock
			{
				if(replications!=null)
				{
					foreach(var replicationKeyPair in replications)
					{
						if (replicationKeyPair.Value != null && replicationKeyPair.Value.I() != null)
						{
							replicationKeyPair.Value.I().ForEach(rrr9 => svrScenarioVisitor(replicationKeyPair.Value.GetReplicationNumber(), rrr9));
						}
					}
				}
			}
		}
		#endregion

		#region Repeat groups

		/// <summary>
		/// No property of a scenario may be a reference property.
		/// </summary>
		public override bool CanBeReferenceProperty(string propertyName)
		{
			return false;
		}

		/// <summary>
		/// After the base handling, a removed row is passed to the facility model's
		/// `HandleElementAdded`.
		/// </summary>
		public override void NotifyRepeatGroupRowRemoved(RepeatGroup group, TableRow row)
		{
			base.NotifyRepeatGroupRowRemoved(group, row);
			((Experiment2)definition).ModelDocument().GetFacilityModel().HandleElementAdded(row);
		}

		/// <summary>
		/// Clearing is bracketed: before the base clears, the group's `fdk` goes to
		/// `ForwardConnectorAdded`, and after it clears the same value goes to
		/// `HandleConnectorRemoved`.
		/// </summary>
		public override void NotifyRepeatGroupClearing(RepeatGroup group)
		{
			base.NotifyRepeatGroupClearing(group);
			((Experiment2)definition).ModelDocument().GetFacilityModel().ForwardConnectorAdded(group.fdk);
		}

		public override void NotifyRepeatGroupCleared(RepeatGroup group)
		{
			base.NotifyRepeatGroupCleared(group);
			((Experiment2)definition).ModelDocument().GetFacilityModel().HandleConnectorRemoved(group.fdk);
		}
		#endregion

		#region Grid behaviors

		/// <summary>
		/// Builds the grid rows: the scenario name with its validator and error text, one category
		/// per property group, then each visible control property. Each property is parented to its
		/// parent property's row if it has one, or else to a category path under the properties
		/// category.
		/// </summary>
		public override GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
		{
			var scenarioCategory = items.AddCategory(ResourceStrings.DE());
			items.Add(new PropertyGridItem(ResourceStrings.oX(), scenarioCategory, (object)Name, (object)null, Dorvetec.PropertyGridFeel.none, ResourceStrings.ow(),
				new GridPropertyBase<string>(GetGridName, SetGridName, new PropertyValidator<string>(this.ValidateInstanceName), (Func<string[]>)null, GetNameErrorText, (Func<bool>)null, (Func<bool>)null, (Func<IObjectCollection>)null, (Func<System.Drawing.Color>)null)));

			var propertiesCategory = items.AddCategory(ResourceStrings.cv());
			propertiesCategory.A(false);
			items.AddCategory(ResourceStrings.cw()).A(false);

			foreach (PropertyGroup group in definition.Bw().A())
			{
				PropertyGridItem parentCategory = null;
				if (group.GetParentGroup() != null)
				{
					parentCategory = items.AddCategory(group.GetParentGroup().Name);
				}
				items.Add(PropertyGridItem.A(group.Name, group.GetDisplayName(), parentCategory, group.Description, group.InitiallyExpanded));
			}

			var experiment = definition as Experiment2;
			if (propertyGroup != null)
			{
				foreach (var property in propertyGroup.BY())
				{
					if (!experiment.IsVisibleControl(property.Bv()))
					{
						continue;
					}

					// A null item means the property supplies its rows through
					// `AlternateGetGridItemProperties` instead; of those rows, only ones whose
					// `d()` is null are given a parent here.
					var item = property.GetGridItemProperties(propertyGroup.dvo);
					if (item != null)
					{
						if (property.Bv().ParentProperty != null)
						{
							// The parent row is found by matching `Cmf` to the parent property's
							// name, so a parent property must be added before its children for the
							// lookup to succeed.
							item.A(items.Find(i => i.Cmf == property.Bv().ParentProperty.Name));
						}
						else
						{
							// The path joins the properties category's `HtD`, a slash and the
							// item's `B()`, so items sharing that `B()` value share one category.
							string path = string.Concat(propertiesCategory.HtD, "/", item.B());
							item.A(items.AddCategory(path));
							item.SetHeader(item.d() != null);
						}
						if (!property.Bv().BT())
						{
							item.SetDynamic(true);
						}
						items.Add(item);
					}
					else
					{
						var alternateItems = new GridItemList();
						property.AlternateGetGridItemProperties(propertyGroup.dvo, alternateItems);
						foreach (PropertyGridItem alternateItem in alternateItems)
						{
							if (alternateItem.d() == null)
							{
								if (property.Bv().ParentProperty != null)
								{
									alternateItem.A(items.Find(i => i.Cmf == property.Bv().ParentProperty.Name));
								}
								else
								{
									string path = string.Concat(propertiesCategory.HtD, "/", alternateItem.B());
									alternateItem.A(items.AddCategory(path));
									alternateItem.SetHeader(alternateItem.d() != null);
								}
							}
							items.Add(alternateItem);
						}
					}
				}
			}
			return items;
		}

		private string GetGridName()
		{
			return this.Name;
		}

		private void SetGridName(string value)
		{
			this.InstanceName = value;
		}

        private string GetNameErrorText()
        {
            return this.nameErrorText;
        }

        /// <summary>
        /// Every field is read-only while the experiment is running, whatever the property name.
        /// </summary>
        public override bool FieldIsEditable(string propName)
        {
            return !(definition as Experiment2).IsRunning();
        }
		#endregion

		#region IDataErrorInfo
		string System.ComponentModel.IDataErrorInfo.Error { get { return null /* no entity level validation */; } }
		string System.ComponentModel.IDataErrorInfo.this[string propertyName]
		{
			get
			{
				// Dispatches on a suffix the grid appends to field names: e.g.
				// "Speed_ExperimentControl" returns the error of the control "Speed", and
				// "Orders_ExperimentTableBinding" returns `GetTableBindingError("Orders")`.
				var controlSuffix = "_ExperimentControl";
				var cNdx = propertyName.LastIndexOf(controlSuffix);
				if (cNdx >= 0)
				{
					// `Remove(cNdx)` drops the suffix and everything after it. If the control
					// lookup finds nothing, the stripped name falls through to the remaining
					// suffix checks.
					propertyName = propertyName.Remove(cNdx);
					var visiibleDWMP = (definition as Experiment2).Bw().A(propertyName, App.Bindings.RuleOrigin.Cod);
					if (visiibleDWMP != null)
					{
						return this.propertyGroup[visiibleDWMP.dup].HXi;
					}
				}
				controlSuffix = "_ExperimentTableBinding";
				cNdx = propertyName.LastIndexOf(controlSuffix);
				if (cNdx >= 0)
				{
					propertyName = propertyName.Remove(cNdx);
					return this.GetTableBindingError(propertyName);
				}

				controlSuffix = "_ExperimentImporterConfiguration";
				cNdx = propertyName.LastIndexOf(controlSuffix);
				if (cNdx >= 0)
				{
					propertyName = propertyName.Remove(cNdx);
					return this.GetAddInConfigurationError(propertyName);
				}
				else if (NameComparer.a(propertyName, PropertyNameResolver<ExperimentScenario>.A<string>(s => s.InstanceName)))
				{
					return this.nameErrorText;
				}

				return null;
			}
		}

		/// <summary>
		/// Returning false rejects the edit. `promptDecisionCache` is shared across a batch of
		/// edits so the user is asked at most once per batch.
		/// </summary>
		public bool Validate(string propertyName, string newValue, ref string errorText, ref object promptDecisionCache)
		{
			// property validation
			if (NameComparer.a(propertyName, PropertyNameResolver<ExperimentScenario>.A<string>(s => s.InstanceName)))
			{
				if (!this.ValidateInstanceName(newValue, ref errorText))
				{
					return false;
				}
			}
			else if (propertyName.LastIndexOf("_ExperimentControl")>=0)
			{
				// Changing a control after replications exist invalidates results. A cached answer
				// with a `csb` value is reused; otherwise `NotifyStateChanged` asks. On yes, this
				// scenario's results are cleared and the edit proceeds; on no, the edit is
				// rejected.
				if (this.ReplicationsCompleted>0)
				{
					var myEx = (Experiment2)definition;
					if (((promptDecisionCache as App.ResourceLocations.PromptAnswer) != null && ((App.ResourceLocations.PromptAnswer)promptDecisionCache).csb != null) ? ((App.ResourceLocations.PromptAnswer)promptDecisionCache).csb.Value : myEx.NotifyStateChanged(this))
					{
						// The cache is filled only when empty, so the first answer given in a
						// batch decides every later edit in it.
						if (promptDecisionCache == null)
						{
							promptDecisionCache = new App.ResourceLocations.PromptAnswer(true);
						}
						myEx.ClearExperiments((IEnumerable<ExperimentScenario>)new App.Interop.SingleItemList<ExperimentScenario>(this));
					}
					else
					{
						if (promptDecisionCache == null)
						{
							promptDecisionCache = new App.ResourceLocations.PromptAnswer(false);
						}
						return false;
					}
				}
			}
			return true;
		}
		#endregion

		#region IScenarioResults
		
		/// <summary>
		/// Counts by enumerating all experiment statistics summaries and keeping this scenario's,
		/// so each read walks the whole set.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public int Count
		{
			get
			{
				var count = 0;
				foreach (var unusedScenarioResult in this)
				{
					++count;
				}
				return count;
			}
		}
		
		/// <summary>
		/// Linear walk: index 2 returns the third matching result. An index past the end, or a
		/// negative one, throws ArgumentOutOfRangeException.
		/// </summary>
		public IScenarioResult this[int index]
		{
			get
			{
				foreach (var scenarioResult in this)
				{
					if (index-- == 0)
					{
						return scenarioResult;
					}
				}
				throw new ArgumentOutOfRangeException("index");
			}
		}

		/// <summary>
		/// The generic enumerator calls `Statistics().A(10000)` before enumerating; the non-generic
		/// one below does not.
		/// </summary>
		IEnumerator<IScenarioResult> IEnumerable<IScenarioResult>.GetEnumerator()
		{
			(definition as Experiment2).Statistics().A(10000);
			return new ResultEnumerator(this);
		}

		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			return new ResultEnumerator(this);
		}

        /// <summary>
        /// Wraps the experiment-wide summary enumerator and yields only summaries whose `Scenario`
        /// is this instance, compared by reference.
        /// </summary>
        private class ResultEnumerator : System.Collections.Generic.IEnumerator<GalteZa.IScenarioResult>
        {
            private ExperimentScenario aenStore;
            private System.Collections.Generic.IEnumerator<Dorvetec.Containers.StatisticsReturnValueSummary> innerEnumerator;
            internal ResultEnumerator(ExperimentScenario aenStore)
            {
                this.aenStore = aenStore;
                this.innerEnumerator = (aenStore.definition as Experiment2).StatisticsSummaries().GetEnumerator();
            }
            public IScenarioResult Current
            {
                get
                {
                    return innerEnumerator.Current;
                }
            }
            public void Dispose()
            {
                innerEnumerator.Dispose();
            }

            object System.Collections.IEnumerator.Current
            {
                get { return innerEnumerator.Current; }
            }

            /// <summary>
            /// Advances the inner enumerator past other scenarios' summaries; false once it is
            /// exhausted.
            /// </summary>
            public bool MoveNext() // Skip until we find the one we want
            {
                while (innerEnumerator.MoveNext())
                {
                    if (innerEnumerator.Current.Scenario == aenStore)
                    {
                        return true;
                    }
                }
                return false;
            }

            public void Reset()
            {
                innerEnumerator.Reset();
            }
        }
        #endregion

        #region IComparable
        /// <summary>
        /// Orders scenarios by name using string.CompareTo, which is culture-sensitive. Null or any
        /// non-scenario argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is ExperimentScenario)
            {
                return Name.CompareTo(((ExperimentScenario)obj).Name);
            }

            throw new ArgumentException("object is not an ExperimentInstance2");
        }
        #endregion

        #region IXml
        /// <summary>
        /// Writes only non-default state: required replications only when they differ from the
        /// experiment default, completed only when nonzero, Active only when false, and the last
        /// run time only when set.
        /// </summary>
        internal void WriteXml2(System.Xml.XmlWriter eXMLWriterM, XmlWriteContext FileSerializationContext)
        {
            eXMLWriterM.WriteStartElement(ScenarioLabel);
            XmlHelper.a(eXMLWriterM, "Name", InstanceName);

            var sslElV = definition as Experiment2;
            if (sslElV != null && sslElV.DefaultReplicationsRequired != this.ReplicationsRequired)
            {
                XmlHelper.a(eXMLWriterM, "ReplicationsRequired", this.ReplicationsRequired.ToString());
            }

            if (ReplicationsCompleted != 0)
            {
                XmlHelper.a(eXMLWriterM, "ReplicationsCompleted", ReplicationsCompleted.ToString());
            }
            if (!Active)
            {
                XmlHelper.a(eXMLWriterM, "Active", "False");
            }
            if (lastRunCompleted != null)
            {
                XmlHelper.a(eXMLWriterM, "LastRunCompleted", lastRunCompleted.Value);
            }

            this.propertyGroup.C(eXMLWriterM, FileSerializationContext);

            if (tableBindings.Count > 0)
            {
                eXMLWriterM.WriteStartElement(TableBindingsParentLabel);
                // Sorted by table name so the same bindings always produce the same XML regardless
                // of dictionary order.
                foreach (var elV in tableBindings.OrderBy(n => n.Key.Name))
                {
                    eXMLWriterM.WriteStartElement(TableBindingLabel);
                    XmlHelper.B(eXMLWriterM, "TableName", elV.Key.Name);
                    XmlHelper.B(eXMLWriterM, "BindingName", elV.Value);
                    eXMLWriterM.WriteEndElement();
                }
                eXMLWriterM.WriteEndElement();
            }

            if (addInConfigurations.Count > 0)
            {
                eXMLWriterM.WriteStartElement(ImportConfigurationsParentLabel);
                foreach (var elV in addInConfigurations.OrderBy(n => n.Key.Name))
                {
                    eXMLWriterM.WriteStartElement(ImportConfigurationLabel);
                    XmlHelper.B(eXMLWriterM, "AddInName", elV.Key.Name);
                    XmlHelper.B(eXMLWriterM, "ConfigurationName", elV.Value);
                    eXMLWriterM.WriteEndElement();
                }
                eXMLWriterM.WriteEndElement();
            }

            eXMLWriterM.WriteEndElement();
        }

        /// <summary>
        /// Returns whether anything recognised was read; only then are bindings and configurations
        /// for tables or importers no longer applicable pruned.
        /// </summary>
        private bool ReadScenarioXml(System.Xml.XmlReader venentoXmlJayEye, LoadContext callbackDelegate)
        {
            var readSomethingUseful = XmlHelper.A(venentoXmlJayEye, ScenarioLabel,
                (XmlReader hwt_aa) =>
                {
                    // This may happen when someone edits multiple Saved XML strings in a text editor.
                    var name = hwt_aa.GetAttribute("Name");
                    // A differing name goes through the `InstanceName` setter, so it is validated
                    // and a conflict is recorded as name error text rather than rejected.
                    if (!string.IsNullOrEmpty(name) && !NameComparer.a(name, InstanceName))
                        InstanceName = name;

                    // Assigned through the property setters: with completed still zero on a new
                    // scenario, any positive required value resets RunStatus before the completed
                    // count is read.
                    XmlHelper.A(hwt_aa, "ReplicationsRequired", (int A) => this.ReplicationsRequired = A);
                    XmlHelper.A(hwt_aa, "ReplicationsCompleted", (int A8) => this.ReplicationsCompleted = A8);
                    XmlHelper.A(hwt_aa, "Active", (bool A38) => Active = A38);
                    XmlHelper.a(hwt_aa, "LastRunCompleted", (DateTime A38_) => lastRunCompleted = A38_);
                },
                (XmlReader elV) =>
                {
                    if (this.propertyGroup.ReadXml(elV, callbackDelegate))
                    {
                        // After the property group loads, every numeric property whose unit type
                        // is not PropertyReferenced has its integer value set to the definition's
                        // default unit subtype.
                        foreach (NumericProperty fAttribute in this.propertyGroup.OfType<NumericProperty>())
                        {
                            var aa = fAttribute.Bv() as NumericPropertyDefinition;
                            if (aa.GetUnitType() != NumericPropertyDefinition.NumericPropertyUnitType.PropertyReferenced)
                            {
                                fAttribute.SetIntegerValue(aa.GetDefaultUnitSubType());
                            }
                        }
                        return true;
                    }
                    if (XmlHelper.A(elV, TableBindingsParentLabel, (XmlHelper.ElementReadAction)null,
                        (XmlReader hwt_daw) =>
                        {
                            if (XmlHelper.A(hwt_daw, TableBindingLabel,
                                (XmlReader hwt_s444ss) =>
                                {
                                    string aaname = null;
                                    XmlHelper.A(hwt_s444ss, "TableName", (string A8value) => aaname = A8value);
                                    string bindingName = null;
                                    XmlHelper.A(hwt_s444ss, "BindingName", (string A8value) => bindingName = A8value);
                                    var tableDef = (definition as Experiment2).ModelDocument().GetFacilityModel().GetTables().FindTable(aaname);
                                    if (tableDef != null)
                                    {
                                        // IfMissing keeps the first binding read for a table;
                                        // entries naming tables that no longer exist are skipped.
                                        this.SetTableBindingValue(tableDef, bindingName, ValueSetMode.IfMissing);
                                    }
                                }, (XmlHelper.ElementHandler)null))
                                return true;
                            return false;
                        }))
                        return true;

                    if (XmlHelper.A(elV, ImportConfigurationsParentLabel, (XmlHelper.ElementReadAction)null,
                        (XmlReader hwt_daw) =>
                        {
                            if (XmlHelper.A(hwt_daw, ImportConfigurationLabel,
                                (XmlReader hwt_s444ss) =>
                                {
                                    string aaname = null;
                                    XmlHelper.A(hwt_s444ss, "AddInName", (string A8value) => aaname = A8value);
                                    string configName = null;
                                    XmlHelper.A(hwt_s444ss, "ConfigurationName", (string A8value) => configName = A8value);
                                    var addIn = (definition as Experiment2).ModelDocument().GetFacilityModel().GetImportDataConnectors().OfType<DataImporter>().FirstOrDefault(ai => ai.Name == aaname);
                                    if (addIn != null)
                                    {
                                        // Same IfMissing rule for configurations; unknown importer
                                        // names are skipped.
                                        this.SetAddInConfigurationValue(addIn, configName, ValueSetMode.IfMissing);
                                    }
                                }, (XmlHelper.ElementHandler)null))
                                return true;
                            return false;
                        }))
                        return true;

                    return false;
                });
            if (readSomethingUseful)
            {
                RemoveOutmodedBindings();
                RemoveOutmodedAddInConfigurations();
            }
            return readSomethingUseful;
        }

        /// <summary>
        /// Only acts when the reader sits on a "Scenario" element. The scenario is created through
        /// the experiment's `IBindingList.AddNew`, so it joins the experiment before its XML is
        /// read; null is returned otherwise.
        /// </summary>
        internal static ExperimentScenario ReadScenario(System.Xml.XmlReader venentoXmlJayEye, LoadContext callbackDelegate, Experiment2 elH)
        {
            if (venentoXmlJayEye.Name == ScenarioLabel)
            {
                var elV = ((System.ComponentModel.IBindingList)elH).AddNew() as ExperimentScenario;
                if (elV != null)
                {
                    elV.ReadScenarioXml(venentoXmlJayEye, callbackDelegate);
                    return elV;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Overwrite replaces an existing entry; IfMissing leaves an existing entry untouched and
        /// only adds new ones.
        /// </summary>
        public enum ValueSetMode
        {
            Overwrite,
            IfMissing,
        }

        /// <summary>
        /// Receives each stored response of each replication from `ForwardReplicationResponses`,
        /// together with that replication's number.
        /// </summary>
        public delegate void ResultCallback(int replicationNumber, FenleVio.RunReplicationResponseResult replicationResponseResult);
    }
}
