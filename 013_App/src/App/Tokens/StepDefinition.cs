using AgentStatistics;
using App.ModelHelper;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace App.Tokens
{
    internal partial class StepDefinition : Tables.Step2
    {
        // Fields

        private IStepDefinition stepDefinition;

        /// <summary>
        /// Copied from the add-in definition at construction and used as the key into the
        /// model-wide StepDefinition cache.
        /// </summary>
        private Guid definitionGuid;

        /// <summary>
        /// Supplies an empty dictionary the first time a model is asked for its step definition
        /// cache.
        /// </summary>
        private static readonly Func<ModelContext, Dictionary<Guid, StepDefinition>> CacheCreator = model => new Dictionary<Guid, StepDefinition>();

        /// <summary>
        /// A step defined by an add-in: named as the add-in names it, its properties defined by the
        /// add-in's schema, as user-defined elements define theirs.
        /// </summary>
        public StepDefinition(IStepDefinition definition, ModelContext context) : base(definition.Name, context)
        {
            this.stepDefinition = definition;
            this.definitionGuid = definition.UniqueID;
            // Lets the add-in add its own properties to this definition's schema before the
            // definition is used.
            this.stepDefinition.DefineSchema(this.dVV);
        }

        // Instance methods

        [SpecialName]
        internal IStepDefinition GetStepDefinition()
        {
            return this.stepDefinition;
        }

        [SpecialName]
        public Guid GetDefinitionGuid()
        {
            return this.definitionGuid;
        }

        /// <summary>
        /// Reads the add-in step definition collection stored on the model under the
        /// StepDefinitions key.
        /// </summary>
        public static IStepDefinitionCollection LoadSteps(ModelContext defaultDefinitionsContainer)
        {
            return defaultDefinitionsContainer.GetValue<IStepDefinitionCollection>(ModelContext.ModelKeys.StepDefinitions);
        }

        /// <summary>
        /// Stores the given collection under the same key that LoadSteps reads.
        /// </summary>
        public static void SetDefinitionData(ModelContext defaultDefinitionsContainer, IStepDefinitionCollection aNameConflicts)
        {
            defaultDefinitionsContainer.SetValue(ModelContext.ModelKeys.StepDefinitions, (object)aNameConflicts);
        }

        /// <summary>
        /// Returns one shared StepDefinition per add-in GUID for the model, building it on first
        /// request.
        /// </summary>
        public override Tables.Step2 Factory
        {
            get
            {
                Dictionary<Guid, StepDefinition> cache = this.Model.GetOrAdd<Dictionary<Guid, StepDefinition>>(ModelContext.ModelKeys.StepDefinitionCache, CacheCreator);
                // The dictionary is shared by every definition in the model, so lookup and insert
                // happen under one lock.
                lock (cache)
                {
                    StepDefinition result;
                    if (!cache.TryGetValue(this.definitionGuid, out result))
                    {
                        if (this.GetStepDefinition() != null)
                        {
                            // If constructing a fresh definition throws, for example inside the
                            // add-in's DefineSchema, the error is traced and this instance serves
                            // as the factory instead.
                            try
                            {
                                result = new StepDefinition(this.GetStepDefinition(), this.Model);
                            }
                            catch (Exception exception)
                            {
                                result = this;
                                Trace.WriteLine("Problem loading " + this.Name + " step for DefaultDefinition...");
                                Trace.WriteLine(exception.Message);
                                Trace.WriteLine(exception.StackTrace);
                            }
                        }
                        else
                        {
                            // Without an add-in definition, there is nothing to rebuild from, so
                            // this instance itself is used.
                            result = this;
                        }
                        // Fallback results are cached too, so a failing add-in is not retried on
                        // later requests for the same GUID.
                        cache[this.definitionGuid] = result;
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Stores null under the cache key, dropping the dictionary that Factory fills.
        /// </summary>
        public static void ClearCache(ModelContext defaultDefinitionsContainer)
        {
            defaultDefinitionsContainer.SetValue(ModelContext.ModelKeys.StepDefinitionCache, (object)null);
        }

        public override App.Model.ObjectInstance CreateInstance(string name)
        {
            return new AgentModel.StepInstance(this, name);
        }
    }
}
