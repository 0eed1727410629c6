using System;
using System.ComponentModel;
using System.Reflection;

namespace AddInRegistry
{
    internal sealed partial class ExperimentRunner : PropertyGrid.IGridObject, PropertyGrid.IReselectNotifier, Dorvetec.IItemDescriptor, App.Expressions3.IUnitContext, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Shape of a run-time error report: the time, instance, property and run spaces locate the
        /// error, and message holds its text.
        /// </summary>
        public delegate void RunOptions(double time, AutoCompleteProviders.IRunSpaceContext runSpaceContext, App.Model.ObjectInstance objectInstance, App.Model.PropertyInstance property, string message, App.Elements.ElementRunSpace elementRunSpace);

        public enum ModelItem
        {
            Interactive,
            Fast,
            Silent,
            /// <summary>
            /// The animated (interactive) kind of run, under the name the run recorder reads.
            /// </summary>
            Fni = Interactive
        }

        private enum CallbackMode
        {
            None,
            PauseRequested,
            Paused
        }

        public enum Priority
        {
            First,
            Second
        }

        /// <summary>
        /// The read priority under the short name the paste of a model passes: a pasted model that is
        /// already in the project gets a new id and a free name, as a second copy.
        /// </summary>
        public static class icq
        {
            public const Priority FnR = Priority.Second;
        }

        [Obfuscation(Exclude = true)]
        public enum RunMode
        {
            /// <summary>
            /// None is zero, so an unset RunMode field reads as None.
            /// </summary>
            None,
            InteractiveMode,
            ExperimentMode,
            OperationalPlanningMode,
            OperationalPlanningModeWithAnimation,
            GenerateNeuralNetworkTrainingData
        }

        [Obfuscation(Exclude = true)]
        public enum TraceType
        {
            /// <summary>
            /// Everything is zero and so the default trace level.
            /// </summary>
            Everything,
            JustTopLevelModel,
            DoNotRecord
        }

        public enum SectionKind
        {
            First,
            Second,
            /// <summary>
            /// The dashboards of a single run (the first section).
            /// </summary>
            Dashboards = First,
            /// <summary>
            /// The dashboards of an experiment's runs (the second section).
            /// </summary>
            Interactive = Second,
            // The two sections under the names the model validator sums them by.
            Fnr = First,
            FnS = Second
        }
    }
}
