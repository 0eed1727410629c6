using App.Facility;
using App.Memory;
using Dorvetec.DorvetecEnums;

namespace Commands
{
    /// <summary>
    /// This class helps with autocompletion of item intellisense
    /// </summary>
    internal class AutoCompleteProvider
    {
        public enum CompletionScope : int
        {
            None = 0,
            Objects = 1,
            Properties = 2,
            Methods = 3
        }
        FacilityModel _activeModel;
        ProjectController _promptUtils;
        CompletionScope _mode;
        /// <summary>
        /// These three switches are static, so a change made through one provider applies to every
        /// provider.
        /// </summary>
        static bool _exodusAllInclusive;
        static bool dorvetecInternal;
        static bool _cSharpAll;

        /// <summary>
        /// Constructs a name completion object
        /// </summary>
        /// <param name="activeModel"></param>
        /// <param name="promptUtils"></param>
        public AutoCompleteProvider(FacilityModel activeModel, ProjectController promptUtils)
        {
            _activeModel = activeModel;
            _promptUtils = promptUtils;
        }

        /// <summary>
        /// This function is used to get the members of the current scope based upon
        /// what the scope is. The index passed in is where the cursor currently is.
        /// The objects will queried will be based upon the substring to that index
        /// </summary>
        /// <param name="fullLine"></param>
        /// <param name="index"></param>
        /// <param name="kind"></param>
        /// <param name="excludedFlags"></param>
        /// <param name="callingView"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<AutoCompleteChoice>? GetCompletions(string fullLine, int index, CompletionScope kind = CompletionScope.Objects, AutoCompleteOptions excludedFlags = default, ModelViewType callingView = ModelViewType.None)
        {
            // Only the text left of the cursor is looked at; an index past the end of the line
            // throws.
            string queryString = fullLine[..index];

            // Parse the query string using regular expressions
            string pattern = @"\w[\w\.@]*";
            // Scanning right to left finds the dotted name that ends nearest the cursor, for
            // example "a.b.c" in "x = a.b.c". The five second timeout makes a very long line throw
            // instead of hanging.
            var values = System.Text.RegularExpressions.Regex.Match(queryString, pattern, System.Text.RegularExpressions.RegexOptions.RightToLeft, System.TimeSpan.FromSeconds(5));
            queryString = values.Value;
            // A failed match gives an empty value rather than null, so an empty query is split
            // into one empty component.
            if (queryString == null)
                return null;
            string[] components = queryString.Split('.');

            // The object that is going to be used to get members
            IAutoCompleteSource? objectNode = _activeModel;
            // Process components to determine the object node in the model
            for (int i = 0; i < components.Length - 1; i++)
            {
                objectNode = objectNode.GetAutoCompleteObject(components[i], excludedFlags, _activeModel);
                if (objectNode == null)
                    return null;
            }

            var results = new System.Collections.Generic.List<AutoCompleteChoice>();
            excludedFlags = UpdateExcludedFlags(components, kind, excludedFlags, callingView);
            // Add matching names from the last component
            objectNode!.GetAutoCompleteChoices(results, excludedFlags, _activeModel);
            // The choices are sorted so they appear in a stable order whatever order the node adds
            // them in.
            results.Sort();
            return results;
        }

        /// <summary>
        /// This function is used to update the exclusion flags
        /// </summary>
        /// <param name="components"></param>
        /// <param name="kind"></param>
        /// <param name="prevFlags"></param>
        /// <param name="callingView"></param>
        /// <returns></returns>
        AutoCompleteOptions UpdateExcludedFlags(string[] components, CompletionScope kind = CompletionScope.Objects, 
            AutoCompleteOptions prevFlags = default,  ModelViewType callingView = ModelViewType.None)
        {
            // Member9 starts set and is cleared only below, when the raw member switch of the
            // current scope is on.
            prevFlags |= AutoCompleteOptions.Member9;

            // A single component means the name is typed at top level, where these extra kinds are
            // added.
            if (components.Length == 1)
            {
                prevFlags |= AutoCompleteOptions.Member0 | AutoCompleteOptions.Member1 | AutoCompleteOptions.Member3 | AutoCompleteOptions.Member11;

                // Without an active view, the calling view decides whether sequence items are
                // offered.
                if (_promptUtils.IsModelViewActive(ModelViewType.Process) || _promptUtils.CurrentView == null && callingView == ModelViewType.Process)
                {
                    prevFlags |= AutoCompleteOptions.Member2 | AutoCompleteOptions.Member5;
                }
            }

            if (components.Length <= 2)
                prevFlags |= AutoCompleteOptions.Member4;

            switch (kind)
            {
                case CompletionScope.Objects:
                    if (_exodusAllInclusive)
                        prevFlags &= ~AutoCompleteOptions.Member9;
                    break;
                case CompletionScope.Properties:
                    if (dorvetecInternal)
                        prevFlags &= ~AutoCompleteOptions.Member9;
                    break;
                case CompletionScope.Methods:
                    if (_cSharpAll)
                    {
                        prevFlags |= AutoCompleteOptions.Member10;
                    }
                    break;
            }


            // The flags for top level names are cleared again for dotted names, including any that
            // came in from the caller.
            if (components.Length != 1)
                prevFlags &= ~(AutoCompleteOptions.Member0 | AutoCompleteOptions.Member1 | AutoCompleteOptions.Member3 | AutoCompleteOptions.Member5 | AutoCompleteOptions.Member6 | AutoCompleteOptions.Member11);

            // Member4 is kept only for names with at most one dot.
            if (components.Length > 2)
                prevFlags &= ~(AutoCompleteOptions.Member4);

            // Outside a sequence view, Member2 and Member5 are always cleared, even when the
            // caller passed them in.
            if (!_promptUtils.IsModelViewActive(ModelViewType.Process))
            {
                if (_promptUtils.CurrentView != null || callingView != ModelViewType.Process)
                {
                    prevFlags &= ~(AutoCompleteOptions.Member2 | AutoCompleteOptions.Member5);
                }
            }

            return prevFlags;
        }

        /// <summary>
        /// The currently selected name completion mode
        /// </summary>
        public CompletionScope Scope
        {
            get { return _mode; }
            set { _mode = value; }
        }

        /// <summary>
        /// Whether the currently selected name completion mode shows raw
        /// members
        /// </summary>
        public bool ScopeAllowed
        {
            get
            {
                // The switch follows the scope set through Scope, not the scope given to
                // GetCompletions.
                switch (_mode)
                {
                    case CompletionScope.Objects:
                        return _exodusAllInclusive;
                    case CompletionScope.Properties:
                        return dorvetecInternal;
                    case CompletionScope.Methods:
                        return _cSharpAll;
                    default:
                        return false;
                }
            }
            set
            {
                // With no scope selected the value is ignored.
                switch (_mode)
                {
                    case CompletionScope.Objects:
                        _exodusAllInclusive = value;
                        return;
                    case CompletionScope.Properties:
                        dorvetecInternal = value;
                        return;
                    case CompletionScope.Methods:
                        _cSharpAll = value;
                        return;
                    default:
                        return;
                }
            }
        }
    }
}
