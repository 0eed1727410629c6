/*
 * Completes the dotted parameter names of a state variable one level at a time. GetEntries turns
 * each parameter into an entry, keeps those below the current prefix, strips that prefix and keeps
 * only direct children. GetAutoCompleteChoices lists those entries. GetAutoCompleteObject descends
 * by creating a new provider whose prefix is the chosen entry's full path. A null prefix means the
 * top level.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using App.Memory;
using Csv;
using Dorvetec;

namespace AutoCompleteProviders
{
    internal sealed class StateParameterProvider : IAutoCompleteSource
    {
        private App.Model.StateVariable2 stateVariable;
        private string prefix;

        public StateParameterProvider(App.Model.StateVariable2 stateVariable)
            : this(stateVariable, (string)null)
        {
        }

        /// <summary>
        /// prefix is a full dotted parameter path, and it is matched without regard to case.
        /// </summary>
        public StateParameterProvider(App.Model.StateVariable2 stateVariable, string prefix)
        {
            this.stateVariable = stateVariable;
            this.prefix = prefix;
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            if (!options.HasFlag(AutoCompleteOptions.Member10))
            {
                IEnumerable<AutoCompleteChoice> enumerable = System.Linq.Enumerable.Select<ParameterEntry, AutoCompleteChoice>(this.GetEntries(), new System.Func<ParameterEntry, AutoCompleteChoice>(this.CreateChoice));
                choices.AddRange(enumerable);
            }
        }

        public IAutoCompleteSource GetAutoCompleteObject(string text, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            NameFilter filter = new NameFilter();
            filter.targetName = text;
            ParameterEntry entry = System.Linq.Enumerable.FirstOrDefault<ParameterEntry>(this.GetEntries(), new System.Func<ParameterEntry, bool>(filter.NameMatches));
            // ParameterEntry is a struct, so when nothing matches, FirstOrDefault returns a
            // default entry whose FullPath is null; that null marks the no-match case here.
            if (entry.FullPath != null)
            {
                return new StateParameterProvider(this.stateVariable, entry.FullPath);
            }
            return null;
        }

        /// <summary>
        /// The order matters: entries are filtered by prefix before trimming, and the dot check
        /// runs on the trimmed name. With parameters "Size", "Size.Width" and "Size.Width.Unit", a
        /// null prefix yields only "Size". Prefix "Size" yields "Width", because "Width.Unit" still
        /// contains a dot.
        /// </summary>
        private IEnumerable<ParameterEntry> GetEntries()
        {
            IEnumerable<ParameterEntry> all = System.Linq.Enumerable.Select<App.Expressions3.TextPair, ParameterEntry>((IEnumerable<App.Expressions3.TextPair>)this.stateVariable.Parameters, DelegateCache.selectEntry ?? (DelegateCache.selectEntry = new System.Func<App.Expressions3.TextPair, int, ParameterEntry>(DelegateCache.Instance.ToEntry)));
            IEnumerable<ParameterEntry> trimmed = System.Linq.Enumerable.Select<ParameterEntry, ParameterEntry>(System.Linq.Enumerable.Where<ParameterEntry>(all, new System.Func<ParameterEntry, bool>(this.IsUnderPrefix)), new System.Func<ParameterEntry, ParameterEntry>(this.TrimPrefix));
            return System.Linq.Enumerable.Where<ParameterEntry>(trimmed, DelegateCache.filterEntry ?? (DelegateCache.filterEntry = new System.Func<ParameterEntry, bool>(DelegateCache.Instance.IsTopLevel)));
        }

        private AutoCompleteChoice CreateChoice(ParameterEntry entry)
        {
            AutoCompleteChoice choice = new AutoCompleteChoice(entry.Name, AutoCompleteChoiceType.StateParameter, 42, entry.DataType, null);
            choice.A(true);
            // Passes to a whether the entry has children of its own, found by running GetEntries
            // from a provider rooted at the entry's full path. This repeats the whole parameter
            // scan for each listed entry.
            choice.a(System.Linq.Enumerable.Any<ParameterEntry>(new StateParameterProvider(this.stateVariable, entry.FullPath).GetEntries()));
            return choice;
        }

        private bool IsUnderPrefix(ParameterEntry entry)
        {
            // Excluding a path equal to the prefix keeps the parent out of its own children. The
            // trailing dot stops prefix "Size" from matching "Sizes.X".
            return this.prefix == null || entry.FullPath != this.prefix && entry.FullPath.StartsWith(this.prefix + ".", StringComparison.InvariantCultureIgnoreCase);
        }

        private ParameterEntry TrimPrefix(ParameterEntry entry)
        {
            // Removing the prefix length plus one drops both the prefix and its dot; IsUnderPrefix
            // has already ensured both are present. The remaining name keeps the parameter's own
            // casing.
            return new ParameterEntry()
            {
                FullPath = entry.FullPath,
                Name = (this.prefix != null ? entry.Name.Remove(0, this.prefix.Length + 1) : entry.Name),
                DataType = entry.DataType
            };
        }

        /// <summary>
        /// Holds the delegates that need no provider state; each is created on first use and stored
        /// in a static field.
        /// </summary>
        [Serializable]
        private sealed class DelegateCache
        {
            public static readonly DelegateCache Instance;

            public static System.Func<App.Expressions3.TextPair, int, ParameterEntry> selectEntry;

            public static System.Func<ParameterEntry, bool> filterEntry;

            static DelegateCache()
            {
                DelegateCache.Instance = new DelegateCache();
            }

            public DelegateCache()
            {
            }

            /// <summary>
            /// Both the name and the full path start as the parameter's name, and its title becomes
            /// the data type.
            /// </summary>
            internal ParameterEntry ToEntry(App.Expressions3.TextPair pair, int index)
            {
                return new ParameterEntry()
                {
                    FullPath = pair.Name,
                    Name = pair.Name,
                    DataType = pair.Title
                };
            }

            internal bool IsTopLevel(ParameterEntry entry)
            {
                return !entry.Name.Contains('.');
            }
        }

        /// <summary>
        /// Carries the searched-for text into the FirstOrDefault predicate.
        /// </summary>
        private sealed class NameFilter
        {
            public string targetName;

            public NameFilter()
            {
            }

            internal bool NameMatches(ParameterEntry entry)
            {
                return NameComparer.A(entry.Name, this.targetName);
            }
        }

        private struct ParameterEntry
        {
            public string FullPath;
            public string Name;
            public string DataType;
        }
    }
}
