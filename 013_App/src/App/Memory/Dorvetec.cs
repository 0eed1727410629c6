/*
 * Declares the enums, interfaces, delegates, small structs and constant holders that the program's
 * App, Parsing, Constraints and other namespaces build on; only ExperimentationRegistry has method
 * bodies, reading and writing an add-in collection on a model context under one key. The flag
 * enums build composite members by OR-ing single bits. Several enums give extra names to values
 * that already have one. Many interfaces repeat a few shapes: a collection with Count, a
 * positional indexer and a Guid lookup; a push pair between a searchable object and a sink; and
 * delegate families that differ only in returning an ExpressionValue or a plain double.
 */
namespace App.Memory
{
    /// <summary>
    /// Bit flags on a uint: Member5 to Member13 are the single bits 1 through 256, Member0 to
    /// Member4 are higher single bits, and the rest are unions of these. Several names share a
    /// value (Member16 and Member1 are both 0x00020000, Member19 equals Member18), so ToString and
    /// Enum.GetName may report either name for that value; compare values, not names.
    /// </summary>
    [System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal enum AccessFlags : uint
    {
        Member5 = 1,
        Member6 = 2,
        Member7 = 4,
        Member8 = 8,
        Member9 = 16,
        Member10 = 32,
        Member11 = 64,
        Member12 = 128,
        Member13 = 256,
        /// <summary>
        /// Member14 is 0x00020000 | 8 = 0x00020008, so HasFlag(Member14) is true only when both
        /// bits are set.
        /// </summary>
        Member14 = 0x00020000 | Member8,
        /// <summary>
        /// Member15 is 0x00020000 | 32 | 64 | 128 = 0x000200E0.
        /// </summary>
        Member15 = 0x00020000 | Member10 | Member11 | Member12,
        Member16 = 0x00020000,
        /// <summary>
        /// Member17 is 0x00020000 | 8 | 16 = 0x00020018, the same bits as Member16 | Member18.
        /// </summary>
        Member17 = 0x00020000 | Member8 | Member9,
        Member18 = Member8 | Member9,
        Member19 = Member18,
        /// <summary>
        /// All nine low bits (1 + 2 + ... + 256 = 0x1FF) plus 0x000F0000 give 0x000F01FF; that high
        /// part is exactly Member0 through Member3 together but not Member4 (0x01000000), so
        /// Member20.HasFlag(Member4) is false.
        /// </summary>
        Member20 = 0x000F0000 | Member5 | Member6 | Member7 | Member8 | Member9 | Member10 | Member11 | Member12 | Member13,
        Member0 = 0x00010000,
        Member1 = 0x00020000,
        Member2 = 0x00040000,
        Member3 = 0x00080000,
        Member4 = 0x01000000,
    }

    /// <summary>
    /// Thirteen single-bit options from 0x0001 to 0x1000, with no zero member and no composites, so
    /// an empty set is (AutoCompleteOptions)0 and any mix is built with |.
    /// </summary>
    [System.Flags]
    internal enum AutoCompleteOptions : int
    {
        Member0 = 0x0001,
        Member1 = 0x0002,
        Member2 = 0x0004,
        Member3 = 0x0008,
        Member4 = 0x0010,
        Member5 = 0x0020,
        Member6 = 0x0040,
        Member7 = 0x0080,
        Member8 = 0x0100,
        Member9 = 0x0200,
        Member10 = 0x0400,
        Member11 = 0x0800,
        Member12 = 0x1000,
    }

    /// <summary>
    /// Choices are added to a list the caller passes in rather than returned, so the caller owns
    /// that list. GetAutoCompleteObject returns another IAutoCompleteSource for a name, so a lookup
    /// can continue from it with the same options and context.
    /// </summary>
    internal interface IAutoCompleteSource
    {
        void GetAutoCompleteChoices(global::System.Collections.Generic.List<AutoCompleteChoice> choices, AutoCompleteOptions options, App.Facility.FacilityModel context);
        IAutoCompleteSource GetAutoCompleteObject(string name, AutoCompleteOptions options, App.Facility.FacilityModel context);
    }

    /// <summary>
    /// Text and arbitrary data each have a setter and a getter, while an image can only be set; the
    /// payload is IDisposable, so it fits a using block around the set or get calls.
    /// </summary>
    internal interface IClipboardPayload : global::System.IDisposable
    {
        void SetString(string text);
        string GetString();
        void SetData(object data);
        object GetData();
        void SetImage(global::System.Drawing.Image image);
    }

    internal interface IErrorListItem
    {
        string ErrorListObjectType { get; }
        string ErrorListObjectName { get; }
        string PropertyNamePrefix { get; }
    }

    /// <summary>
    /// Declared out of numeric order and full of aliases: Member9 equals Member5 (1), Member8
    /// equals Member0 (2), Member10 equals Member4 (4), Member11 equals Member2 (8), and Member7 is
    /// Member5 | Member0 = 3. Because 3 has its own name, ToString on 3 gives one name rather than
    /// a comma-separated list.
    /// </summary>
    [System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal enum OpenFlags : uint
    {
        Member3 = 16,
        Member5 = 1,
        Member0 = 2,
        Member7 = Member5 | Member0,
        Member2 = 8,
        Member9 = Member5,
        Member11 = Member2,
        /// <summary>
        /// Member12 is zero, and in a Flags enum x.HasFlag(Member12) is true for every x, so test
        /// for it with == instead.
        /// </summary>
        Member12 = 0,
        Member4 = 4,
        Member8 = Member0,
        Member10 = Member4,
        Member1 = 128,
        Member6 = 64,

    }

    /// <summary>
    /// Twelve single-bit members and no composites. The uint base is what lets Member6 hold
    /// 0x80000000, which is above int.MaxValue and would not fit an int-based enum without an
    /// unchecked cast.
    /// </summary>
    [System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal enum MemoryFlags : uint
    {
        Member0 = 0x00000020,
        Member2 = 0x00000004,
        Member4 = 0x00000010,
        Member6 = 0x80000000,
        Member8 = 0x00000008,
        Member1 = 0x00010000,
        Member3 = 2,
        Member5 = 1,
        Member7 = 0x40000000,
        Member9 = 64,
        Member11 = 0x10000000,
        Member10 = 0x20000000,
    }

    /// <summary>
    /// A dense run from 0 to 121, giving 122 names. Casting an int to an enum never checks the
    /// range, so 122 casts without error and prints as the bare number; use Enum.IsDefined where
    /// the number comes from outside.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal enum CodeTable : int
    {
        Member0 = 0,
        Member1 = 1,
        Member2 = 2,
        Member3 = 3,
        Member4 = 4,
        Member5 = 5,
        Member6 = 6,
        Member7 = 7,
        Member8 = 8,
        Member9 = 9,
        Member10 = 10,
        Member11 = 11,
        Member12 = 12,
        Member13 = 13,
        Member14 = 14,
        Member15 = 15,
        Member16 = 16,
        Member17 = 17,
        Member18 = 18,
        Member19 = 19,
        Member20 = 20,
        Member21 = 21,
        Member22 = 22,
        Member23 = 23,
        Member24 = 24,
        Member25 = 25,
        Member26 = 26,
        Member27 = 27,
        Member28 = 28,
        Member29 = 29,
        Member30 = 30,
        Member31 = 31,
        Member32 = 32,
        Member33 = 33,
        Member34 = 34,
        Member35 = 35,
        Member36 = 36,
        Member37 = 37,
        Member38 = 38,
        Member39 = 39,
        Member40 = 40,
        Member41 = 41,
        Member42 = 42,
        Member43 = 43,
        Member44 = 44,
        Member45 = 45,
        Member46 = 46,
        Member47 = 47,
        Member48 = 48,
        Member49 = 49,
        Member50 = 50,
        Member51 = 51,
        Member52 = 52,
        Member53 = 53,
        Member54 = 54,
        Member55 = 55,
        Member56 = 56,
        Member57 = 57,
        Member58 = 58,
        Member59 = 59,
        Member60 = 60,
        Member61 = 61,
        Member62 = 62,
        Member63 = 63,
        Member64 = 64,
        Member65 = 65,
        Member66 = 66,
        Member67 = 67,
        Member68 = 68,
        Member69 = 69,
        Member70 = 70,
        Member71 = 71,
        Member72 = 72,
        Member73 = 73,
        Member74 = 74,
        Member75 = 75,
        Member76 = 76,
        Member77 = 77,
        Member78 = 78,
        Member79 = 79,
        Member80 = 80,
        Member81 = 81,
        Member82 = 82,
        Member83 = 83,
        Member84 = 84,
        Member85 = 85,
        Member86 = 86,
        Member87 = 87,
        Member88 = 88,
        Member89 = 89,
        Member90 = 90,
        Member91 = 91,
        Member92 = 92,
        Member93 = 93,
        Member94 = 94,
        Member95 = 95,
        Member96 = 96,
        Member97 = 97,
        Member98 = 98,
        Member99 = 99,
        Member100 = 100,
        Member101 = 101,
        Member102 = 102,
        Member103 = 103,
        Member104 = 104,
        Member105 = 105,
        Member106 = 106,
        Member107 = 107,
        Member108 = 108,
        Member109 = 109,
        Member110 = 110,
        Member111 = 111,
        Member112 = 112,
        Member113 = 113,
        Member114 = 114,
        Member115 = 115,
        Member116 = 116,
        Member117 = 117,
        Member118 = 118,
        Member119 = 119,
        Member120 = 120,
        Member121 = 121,
    }

    /// <summary>
    /// Fourteen consecutive values, 0 to 13; as with any C# enum, a cast from an out-of-range int
    /// is not rejected.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal enum SourceKind : int
    {
        Member0 = 0,
        Member1 = 1,
        Member2 = 2,
        Member3 = 3,
        Member4 = 4,
        Member5 = 5,
        Member6 = 6,
        Member7 = 7,
        Member8 = 8,
        Member9 = 9,
        Member10 = 10,
        Member11 = 11,
        Member12 = 12,
        Member13 = 13,
    }

    /// <summary>
    /// Fifty-five consecutive values, 0 to 54, so any defined value is a valid index into a
    /// 55-element array.
    /// </summary>
    internal enum ColorIndex : int
    {
        Member0 = 0,
        Member1 = 1,
        Member2 = 2,
        Member3 = 3,
        Member4 = 4,
        Member5 = 5,
        Member6 = 6,
        Member7 = 7,
        Member8 = 8,
        Member9 = 9,
        Member10 = 10,
        Member11 = 11,
        Member12 = 12,
        Member13 = 13,
        Member14 = 14,
        Member15 = 15,
        Member16 = 16,
        Member17 = 17,
        Member18 = 18,
        Member19 = 19,
        Member20 = 20,
        Member21 = 21,
        Member22 = 22,
        Member23 = 23,
        Member24 = 24,
        Member25 = 25,
        Member26 = 26,
        Member27 = 27,
        Member28 = 28,
        Member29 = 29,
        Member30 = 30,
        Member31 = 31,
        Member32 = 32,
        Member33 = 33,
        Member34 = 34,
        Member35 = 35,
        Member36 = 36,
        Member37 = 37,
        Member38 = 38,
        Member39 = 39,
        Member40 = 40,
        Member41 = 41,
        Member42 = 42,
        Member43 = 43,
        Member44 = 44,
        Member45 = 45,
        Member46 = 46,
        Member47 = 47,
        Member48 = 48,
        Member49 = 49,
        Member50 = 50,
        Member51 = 51,
        Member52 = 52,
        Member53 = 53,
        Member54 = 54,
    }

    /// <summary>
    /// The returned payload is IDisposable, so a session obtained here can be disposed once its
    /// clipboard work is done.
    /// </summary>
    internal interface ISessionProvider
    {
        IClipboardPayload GetSession();
    }
}
namespace Parsing
{
    /// <summary>
    /// A mutable value type: reading one from a List or through a property gives a copy, so
    /// changing Samples or TotalTime on that copy leaves the stored sample unchanged unless it is
    /// written back. A default instance has all four fields at zero.
    /// </summary>
    internal struct TimingSample
    {
        public double Ratio;
        public global::System.TimeSpan TotalTime;
        public global::System.TimeSpan MinTime;
        public int Samples;
    }

    /// <summary>
    /// The counterpart of ISearchable.SubmitToSearch: both take the same ExperimentRunner type, and
    /// the key arrives as object, the same type ISearchable's key methods accept.
    /// </summary>
    internal interface ISearchSink
    {
        void SetSearchItem(ISearchable searchable, object key, AddInRegistry.ExperimentRunner runner);
    }

    /// <summary>
    /// Twenty-five consecutive values, 0 to 24.
    /// </summary>
    internal enum ItemState : int
    {
        Member0 = 0,
        Member1 = 1,
        Member2 = 2,
        Member3 = 3,
        Member4 = 4,
        Member5 = 5,
        Member6 = 6,
        Member7 = 7,
        Member8 = 8,
        Member9 = 9,
        Member10 = 10,
        Member11 = 11,
        Member12 = 12,
        Member13 = 13,
        Member14 = 14,
        Member15 = 15,
        Member16 = 16,
        Member17 = 17,
        Member18 = 18,
        Member19 = 19,
        Member20 = 20,
        Member21 = 21,
        Member22 = 22,
        Member23 = 23,
        Member24 = 24,
    }

    /// <summary>
    /// reason is a ref parameter, so the caller must assign it before calling; an implementation
    /// can overwrite it alongside the bool it returns.
    /// </summary>
    internal interface IRenameValidator
    {
        bool CanInteractivelyRenameTo(string newName, ref string reason);
    }

    /// <summary>
    /// Start and End bound a span of time. GetValue and GetCostMultiplier both take a token
    /// run-space context and an object run space, so their results can differ from one run space to
    /// another within the same window.
    /// </summary>
    internal interface ICostWindow
    {
        global::System.DateTime Start { get; }
        global::System.DateTime End { get; }
        double GetValue(AutoCompleteProviders.IRunSpaceContext tokenRunSpace, App.Facility.ObjectRunSpace objectRunSpace);
        double GetCostMultiplier(AutoCompleteProviders.IRunSpaceContext tokenRunSpace, App.Facility.ObjectRunSpace objectRunSpace);
    }

    /// <summary>
    /// Names itself at three levels (project item, item, type) and turns each key into a name, a
    /// display name and a searchable value; SubmitToSearch receives the ISearchSink and runner that
    /// the search works through.
    /// </summary>
    internal interface ISearchable
    {
        string ProjectItemName();
        string ItemName();
        string ItemTypeName();
        string GetNameForKey(object key);
        string GetDisplayNameForKey(object key);
        string SearchableValueFor(object key);
        void SubmitToSearch(ISearchSink sink, AddInRegistry.ExperimentRunner runner);
    }

    /// <summary>
    /// Attributes on interface members are not inherited by the implementing class's properties, so
    /// these DisplayName labels apply where this interface type itself is described, not where a
    /// view binds to the concrete class.
    /// </summary>
    internal interface ISearchItem : global::System.ComponentModel.INotifyPropertyChanged
    {
        [global::System.ComponentModel.DisplayName("Value")]
        string Value { get; }
        [global::System.ComponentModel.DisplayName("Property")]
        string Property { get; }
        [global::System.ComponentModel.DisplayName("Item Name")]
        string ItemName { get; }
        [global::System.ComponentModel.DisplayName("Item Type")]
        string ItemType { get; }
        [global::System.ComponentModel.DisplayName("Project Item")]
        string ProjectItem { get; }
        ISearchable GetSearchableObject();
        string GetKeyName();
    }

    /// <summary>
    /// Five consecutive values, 0 to 4.
    /// </summary>
    internal enum ObjectKind : int
    {
        Member0 = 0,
        Member1 = 1,
        Member2 = 2,
        Member3 = 3,
        Member4 = 4,
    }

    /// <summary>
    /// Two values, 0 and 1.
    /// </summary>
    internal enum ExportChoice : int
    {
        Member0 = 0,
        Member1 = 1,
    }

    /// <summary>
    /// Uses the same ref reason pattern as IRenameValidator; GetUniqueName takes a base name and
    /// returns a string, with no failure path in its signature.
    /// </summary>
    internal interface INameValidator
    {
        bool IsValidIdentifier(string name, ref string reason);
        string GetUniqueName(string baseName);
    }

    /// <summary>
    /// XML element names are case-sensitive, so these constants must match the stored documents'
    /// casing exactly; as const fields they are inlined as literal text wherever used.
    /// </summary>
    internal static class XmlNames
    {
        public const string DefinitionRefElement = "DefinitionRef";
        public const string FragmentElement = "Fragment";
        public const string NameElement = "Name";
    }
}
namespace App.Diagnostics
{
    /// <summary>
    /// Six consecutive values, 0 to 5.
    /// </summary>
    internal enum ReplicationState : int
    {
        Member0 = 0,
        Member1 = 1,
        Member2 = 2,
        Member3 = 3,
        Member4 = 4,
        Member5 = 5,
    }

    /// <summary>
    /// One call carries a time as a double, the token run space, an ExperimentPhase and a message;
    /// the delegate returns void, so a handler cannot signal anything back through a return value.
    /// </summary>
    internal delegate void ProgressCallback(
        double time, App.Tokens.TokenRunSpace tokenRunSpace, ExperimentPhase phase, string message);

    /// <summary>
    /// Because None and Member3 share the value 3, Enum.ToString on 3 may print either name; switch
    /// on values rather than on printed names.
    /// </summary>
    internal enum ResultKind : int
    {
        Member0 = 0,
        Member1 = 1,
        Member2 = 2,
        Member3 = 3,

        // The clear that keeps the run state (flags, tokens, subscriptions), as the object run
        // space and the agent treat Member3; the timer task keeps its trigger under this name.
        None = Member3,
    }

    internal interface IResourceSource
    {
        string ResourceName { get; }
    }

    /// <summary>
    /// Add-ins can be reached by position through the int indexer, bounded by Count, or by Guid
    /// through the second indexer.
    /// </summary>
    internal interface IExperimentAddInCollection
    {
        int Count { get; }
        global::GalteZa.Extensions.IExperimentationAddInDefinition this[int index]
        {
            get;
        }

        global::GalteZa.Extensions.IExperimentationAddInDefinition this[global::System.Guid id]
        {
            get;
        }

    }

    /// <summary>
    /// Gets and sets the experimentation add-in collection stored under the ExperimentationAddIns
    /// key of a model context.
    /// </summary>
    internal static class ExperimentationRegistry
    {
        public static IExperimentAddInCollection A(global::AgentStatistics.ModelContext context)
        {
            // This getter and the setter overload below must use the same ModelKeys entry, or what
            // one stores the other would not find.
            return context.Get<IExperimentAddInCollection>(global::AgentStatistics.ModelContext.ModelKeys.ExperimentationAddIns);
        }

        public static void A(global::AgentStatistics.ModelContext context, IExperimentAddInCollection addIns)
        {
            // Stores the collection as an object under the same key, so a later call to the getter
            // overload reads it back as IExperimentAddInCollection; the two overloads share the
            // name A and differ only in the extra argument.
            context.Set(global::AgentStatistics.ModelContext.ModelKeys.ExperimentationAddIns, (object)addIns);
        }
    }

    /// <summary>
    /// Member0 is the empty set and Member1 to Member3 are the bits 1, 2 and 4, so Member1 |
    /// Member3 = 5. HasFlag(Member0) is true for every value, so test for no options with ==
    /// Member0.
    /// </summary>
    [System.Flags]
    internal enum ExperimentOptions : int
    {
        Member0 = 0x0000,
        Member1 = 0x0001,
        Member2 = 0x0002,
        Member3 = 0x0004,
    }

    /// <summary>
    /// Three values, 0 to 2; this is the phase type ProgressCallback reports.
    /// </summary>
    internal enum ExperimentPhase : int
    {
        Member0 = 0,
        Member1 = 1,
        Member2 = 2,
    }

    /// <summary>
    /// Takes the simulation run and WarningEventArgs; unlike the usual event-handler shape it has
    /// no sender parameter.
    /// </summary>
    internal delegate void ExperimentHandler(AddInRegistry.SimulationRun run, WarningEventArgs args);

    internal interface IEntitySource
    {
        string EntityName { get; }
    }

    /// <summary>
    /// SubmitReplication returns void, so any outcome reaches the caller only through the
    /// RunnerEvent callback; it also takes a cancellation token and a caller-supplied state object.
    /// The runner raises text through the Message event and is IDisposable.
    /// </summary>
    internal interface IReplicationRunner : global::System.IDisposable
    {
        void SubmitReplication(
            global::FenleVio.RunReplicationRequest request,
            global::System.Threading.CancellationToken cancellationToken, object state,
            global::System.Action<RunnerEvent> callback);

        int NumberOfSimultaneousReplications { get; }

        event global::System.Action<string> Message;
    }
}
namespace StepDefinitions
{
    /// <summary>
    /// Three values, 0 to 2.
    /// </summary>
    internal enum LogLevel2 : int
    {
        Member0 = 0,
        Member1 = 1,
        Member2 = 2,
    }
}
namespace App.Collections
{
    internal static class LabelDefaults
    {
        public const int MaxNameLength = 15;
        public const string NoneLabelA = "<none>";
        public const string NoneLabelB = "<none>";
        public const string NoneLabelC = "<none>";
        public const string NoneLabelD = "<none>";
        public const string NoneLabelE = "<none>";
        public const string UnspecifiedLabelA = "<unspecified>";
        public const string UnspecifiedLabelB = "<unspecified>";
    }

    internal interface ITokenContext
    {
        /// <summary>
        /// Pairs a token run space with the object run space associated with it.
        /// </summary>
        App.Tokens.TokenRunSpace TokenRunSpace { get; }
        App.Facility.ObjectRunSpace AssociatedObjectRunSpace { get; }
    }

    internal static class Tolerances
    {
        /// <summary>
        /// A difference of 5e-9 lies within this 1e-8 but outside NumericDefaults.AbsoluteTolerance
        /// (1e-9), so the two constants are not interchangeable.
        /// </summary>
        public const double Epsilon = 1E-08;
    }
}
namespace Constraints
{
    internal interface IDatedItem
    {
        /// <summary>
        /// Nullable and settable, so an item can hold no date at all, and assigning null clears
        /// one.
        /// </summary>
        global::System.Nullable<global::System.DateTime> StoredDate { get; set; }
    }

    internal interface ILibraryReference
    {
        global::System.Guid LibraryId { get; }
        string Name { get; }
        string PathHint { get; }
    }

    internal interface IPropertyBag
    {
        global::GalteZa.INamedDorvetecCollection<global::GalteZa.Extensions.IAddInPropertyValue> Properties { get; }
    }

    internal interface ISchemaHolder
    {
        global::GalteZa.Extensions.IAddInProperties Schema { get; }
    }

    internal static class NumericDefaults
    {
        /// <summary>
        /// The default comparison mode is Exact, declared apart from the two tolerance values
        /// below.
        /// </summary>
        public const global::Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode DefaultComparisonMode = global::Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Exact;
        /// <summary>
        /// At 1e-12, RelativeTolerance is a thousand times smaller than AbsoluteTolerance (1e-9).
        /// </summary>
        public const double RelativeTolerance = 1e-12;
        public const double AbsoluteTolerance = 1e-09;
    }

    /// <summary>
    /// Every evaluating member takes an ElementRunSpace, so validity, the item sequence, the first
    /// and last item and the count are all asked per run space; GetItemCount returns the count
    /// directly rather than making the caller walk GetItems.
    /// </summary>
    internal interface IExpressionItem
    {
        string Name { get; }
        global::Dorvetec.ExpressionResultType ExpressionResultTypeHint { get; }
        global::Dorvetec.ElementIconIndex ElementIconIndex { get; }
        bool IsValid(App.Elements.ElementRunSpace elementRunSpace);
        global::System.Collections.Generic.IEnumerable<Engine.ExpressionValue> GetItems(App.Elements.ElementRunSpace elementRunSpace);
        Engine.ExpressionValue GetFirstItem(App.Elements.ElementRunSpace elementRunSpace);
        Engine.ExpressionValue GetLastItem(App.Elements.ElementRunSpace elementRunSpace);
        int GetItemCount(App.Elements.ElementRunSpace elementRunSpace);
    }

    /// <summary>
    /// Tables and columns are addressed by name and rows by an int index. The six Try methods
    /// report success as a bool, while RemoveTableColumn, ClearTable, ClearAllColumnValues,
    /// SetValueAt, InsertRowAt and RemoveRowAt return nothing.
    /// </summary>
    internal interface ITempDbStore : global::System.IDisposable
    {
        bool TryCreateTable(string tableName, ColumnDefinition[] columns);
        bool TryRemoveTable(string tableName);
        bool TryRenameTable(string oldName, string newName);
        bool TryAddTableColumn(string tableName, string columnName, global::System.Type columnType);
        void RemoveTableColumn(string tableName, string columnName);
        bool TryRenameTableColumn(string tableName, string oldName, string newName);
        void NotifyTableColumnOrderChanged(string tableName, ColumnDefinition[] columns);
        void ClearTable(string tableName);
        void ClearAllColumnValues(string tableName, string columnName);
        bool TryGetValuesAt(string tableName, int rowIndex, string[] columnNames, object[] values);
        /// <summary>
        /// Columns arrive as a Func rather than an array, so an implementation gets them by calling
        /// it at read time.
        /// </summary>
        object GetValueAt(string tableName, int rowIndex, int columnIndex, global::System.Func<ColumnDefinition[]> getColumns);
        void SetValueAt(string tableName, string columnName, int rowIndex, object value);
        void InsertRowAt(string tableName, int rowIndex);
        void RemoveRowAt(string tableName, int rowIndex);
        /// <summary>
        /// Takes the column layout, a row count and a RowVisitor, and returns an int; the visitor
        /// receives a row index and an object array on each call.
        /// </summary>
        int AddOrUpdateRows(string tableName, ColumnDefinition[] columns, int rowCount, RowVisitor visitor);
        /// <summary>
        /// Both this method and ITempDbStoreFactory.CreateTempDbStoreFromStream work on a Stream,
        /// so a store can be written out and another created from such stream data.
        /// </summary>
        void WriteTo(global::System.IO.Stream stream);
        object ConvertValueToType(object value, global::System.Type requestedType);
        int GetTableCount(string tableName);
    }

    /// <summary>
    /// Offers two ways to get a store, empty or from a stream, plus a preferred file extension; the
    /// factory and each store it creates are separately IDisposable.
    /// </summary>
    internal interface ITempDbStoreFactory : global::System.IDisposable
    {
        ITempDbStore CreateTempDbStore();
        ITempDbStore CreateTempDbStoreFromStream(global::System.IO.Stream stream);
        string PreferredFileExtension { get; }
    }

    /// <summary>
    /// The interactive and planning sides are parallel, each with a getter and an info string, and
    /// they share one CacheValueType.
    /// </summary>
    internal interface ICacheStore
    {
        object GetInteractive(object key);
        object GetPlanning(object key);
        string InteractiveCacheInfo { get; set; }
        string PlanningCacheInfo { get; set; }
        global::System.Type CacheValueType { get; }
    }

    /// <summary>
    /// GetMachineData produces a string, and IsForThisMachine checks a string of that kind and
    /// answers with a bool.
    /// </summary>
    internal interface IMachineIdentity
    {
        string GetMachineData();
        bool IsForThisMachine(string machineData);
    }

    /// <summary>
    /// IsFullyLoaded can be polled while LoadTask can be awaited; OriginalLibrary returns the same
    /// interface, so one library can refer to another ILibrary2.
    /// </summary>
    internal interface ILibrary2
    {
        string Name { get; }
        global::System.Drawing.Image Icon { get; }
        global::System.Collections.Generic.IList<global::Dorvetec.Engine.Libraries.IExternalObject> Objects { get; }
        bool IsInternal { get; }
        ILibrary2 OriginalLibrary { get; }
        bool IsFullyLoaded { get; }
        global::System.Threading.Tasks.Task LoadTask { get; }
    }

    /// <summary>
    /// The int indexer is bounded by NumberOfLibraries. Five events report libraries added,
    /// changed, removed, activated and with a problem, and the problem event also carries a string.
    /// </summary>
    internal interface ILibraryCollection
    {
        ILibrary2 this[int index]
        {
            get;
        }

        int NumberOfLibraries { get; }
        void ForEachExternalLibrary(global::System.Action<ILibrary2> action);
        void ForEachExternalLibraryRef(global::System.Action<ILibraryReference> action);
        event global::System.Action<ILibrary2> LibraryAdded;

        event global::System.Action<ILibrary2> LibraryChanged;

        event global::System.Action<ILibrary2> LibraryRemoved;

        event global::System.Action<ILibrary2> LibraryActivated;

        event global::System.Action<ILibrary2, string> LibraryProblem;

        App.Facility.FacilityModel ObjectDefinitionFor(string name);
        /// <summary>
        /// Both flags default to false, so a bare ListOfAll&lt;T&gt;() passes false for
        /// includeInternal and recursive; T must be FacilityModel or derive from it.
        /// </summary>
        global::System.Collections.Generic.IEnumerable<T> ListOfAll<T>(
            bool includeInternal = false, bool recursive = false) where T : App.Facility.FacilityModel;
    }
    /// <summary>
    /// Files are addressed by a location plus a path: Upload reads from a given stream, OpenRead
    /// returns a stream, and GetPathsForLocation lists paths with a recursive switch.
    /// </summary>
    internal interface ILibraryFileStore
    {
        void Upload(global::System.IO.Stream stream, string location, string path);
        global::System.IO.Stream OpenRead(string location, string path);
        global::System.Collections.Generic.IEnumerable<string> GetPathsForLocation(
            string location, bool recursive);
    }

    /// <summary>
    /// DefineSchema receives an ISchemaHolder and CreateInstance an IPropertyBag, both built on the
    /// add-in property types; UniqueID is a Guid, the same key type
    /// IFileConnectorCollection.GetFileConnectorFor takes.
    /// </summary>
    internal interface IFileConnector
    {
        string Name { get; }
        string Description { get; }
        global::System.Guid UniqueID { get; }
        byte[] Signature { get; }
        void DefineSchema(ISchemaHolder schema);
        ILibraryFileStore CreateInstance(IPropertyBag properties);
    }

    internal interface IFileConnectorCollection
    {
        int Count { get; }
        IFileConnector this[int index]
        {
            get;
        }

        IFileConnector GetFileConnectorFor(global::System.Guid id);
    }

    /// <summary>
    /// The callback type ITempDbStore.AddOrUpdateRows takes: a row index and an object array in, a
    /// bool out.
    /// </summary>
    internal delegate bool RowVisitor(int rowIndex, object[] values);
}
namespace App.Support
{
    /// <summary>
    /// This delegate and NumericExpressionEvaluator take the same element run space, token context
    /// and arguments, and differ only in returning an ExpressionValue or a plain double.
    /// </summary>
    internal delegate Engine.ExpressionValue ExpressionEvaluator(
        App.Elements.ElementRunSpace elementRunSpace, AutoCompleteProviders.IRunSpaceContext tokenRunspace, Engine.ExpressionValue[] arguments);
    internal delegate double NumericExpressionEvaluator(
        App.Elements.ElementRunSpace elementRunSpace, AutoCompleteProviders.IRunSpaceContext tokenRunspace, Engine.ExpressionValue[] arguments);
    /// <summary>
    /// The Context variants take a single StateRunSpace in place of the element run space and token
    /// context pair.
    /// </summary>
    internal delegate Engine.ExpressionValue ContextEvaluator(
        App.Model.StateRunSpace runSpace, Engine.ExpressionValue[] arguments);
    internal delegate double ContextNumericEvaluator(
        App.Model.StateRunSpace runSpace, Engine.ExpressionValue[] arguments);

    /// <summary>
    /// Has the same shape as the exporter and importer collections below: Count, a positional
    /// indexer and a Guid lookup.
    /// </summary>
    internal interface IGridProviderCollection
    {
        int Count { get; }
        global::GalteZa.Extensions.IGridDataProvider this[int index]
        {
            get;
        }

        global::GalteZa.Extensions.IGridDataProvider GetGridDataProviderFor(
            global::System.Guid id);
    }

    /// <summary>
    /// Both suffixes start with an underscore, so appending one to a name such as "Rate" gives
    /// "Rate_PlanValue" or "Rate_InteractiveValue".
    /// </summary>
    internal static class ValueSuffixes
    {
        public const string PlanSuffix = "_PlanValue";
        public const string InteractiveSuffix = "_InteractiveValue";
    }

    /// <summary>
    /// These getter delegates mirror the evaluator delegates above, but without the argument array.
    /// </summary>
    internal delegate Engine.ExpressionValue ExpressionGetter(App.Elements.ElementRunSpace elementRunSpace, AutoCompleteProviders.IRunSpaceContext tokenRunspace);
    internal delegate double NumericExpressionGetter(App.Elements.ElementRunSpace elementRunSpace, AutoCompleteProviders.IRunSpaceContext tokenRunspace);
    internal delegate Engine.ExpressionValue ContextGetter(App.Model.StateRunSpace runSpace);
    internal delegate double ContextNumericGetter(App.Model.StateRunSpace runSpace);

    internal interface IGridExporterCollection
    {
        int Count { get; }
        global::GalteZa.Extensions.IGridDataExporterDefinition this[int index]
        {
            get;
        }

        global::GalteZa.Extensions.IGridDataExporterDefinition GetGridDataExporterFor(
            global::System.Guid id);
    }

    internal interface IGridImporterCollection
    {
        int Count { get; }
        global::GalteZa.Extensions.IGridDataImporterDefinition this[int index]
        {
            get;
        }

        global::GalteZa.Extensions.IGridDataImporterDefinition GetGridDataImporterFor(
            global::System.Guid id);
    }
}
namespace App.Expressions2
{
    internal interface IPropertyStringSource
    {
        string PropertyStringValue { get; }
    }

    /// <summary>
    /// Two values, 0 and 1; this is the type of IVisitRequest.VisitRequestReason.
    /// </summary>
    internal enum VisitRequestReason : int
    {
        Member0 = 0,
        Member1 = 1,
    }

    internal interface ISimulationEndListener
    {
        /// <summary>
        /// Receives the end time together with a conversion context and answers with a bool.
        /// </summary>
        bool NotifySimulationEnded(
            global::System.DateTime endTime, Csv.ConversionContext context);
    }

    /// <summary>
    /// Two values, 0 and 1.
    /// </summary>
    internal enum VisitPhase : int
    {
        Member0 = 0,
        Member1 = 1,
    }

    /// <summary>
    /// Has the same shape as FactoryEntry.Create, a string in and a PropertyDefinition out, so
    /// either can be wrapped in a lambda of the other type.
    /// </summary>
    internal delegate App.Model.PropertyDefinition NameResolver(string name);

    internal interface IFactoryProvider
    {
        /// <summary>
        /// Exposes a mutable List, so entries can be added or removed in place; FactoryEntry is a
        /// struct, so changing a field of an entry read from the list needs the entry written back.
        /// </summary>
        global::System.Collections.Generic.List<FactoryEntry> Factories { get; }
    }

    internal interface IValueSource
    {
        string[] GetValuesUnder(App.Facility.FacilityModel model);
    }

    /// <summary>
    /// Eligibility is checked in two forms, one with a ConstraintFilter and one without. Acceptance
    /// names the token and entity, while completion and cancellation take no arguments, so they
    /// refer to the request as a whole.
    /// </summary>
    internal interface IVisitRequest
    {
        VisitRequestReason VisitRequestReason { get; }
        double VisitRequestPriority { get; }
        App.Containers.TransferNode VisitTarget { get; }
        bool IsEligibleForPlanVisitSelection(App.Tokens.TokenRunSpace token, App.Containers.TravelingEntity entity, ConstraintFilter filter);
        bool IsEligibleForSelectVisitSelection(
            App.Tokens.TokenRunSpace token, App.Containers.TravelingEntity entity);
        void NotifyVisitRequestAccepted(
            App.Tokens.TokenRunSpace token, App.Containers.TravelingEntity entity);
        void NotifyVisitRequestCompleted();
        void NotifyVisitRequestCancelled();
    }

    internal interface IExpressionEvaluator<T>
    {
        /// <summary>
        /// Returns the value as object for an item of type T, with an IUnitContext supplying unit
        /// settings.
        /// </summary>
        object GetExpressionValue(T item, App.Expressions3.IUnitContext unitContext);
    }

    /// <summary>
    /// A default FactoryEntry has a null Key and a null Create, and invoking a null Create throws
    /// NullReferenceException.
    /// </summary>
    internal struct FactoryEntry
    {
        public string Key;
        public global::System.Func<string, App.Model.PropertyDefinition> Create;
    }

    /// <summary>
    /// Fifteen values, 0 to 14, plus three aliases of 1. COS, Date, DateEditor and Member1 all
    /// equal 1, so printing that value may give any of the four names.
    /// </summary>
    internal enum VisitStage : int
    {
        Member0 = 0,
        Member1 = 1,
        Member2 = 2,
        Member3 = 3,
        Member4 = 4,
        Member5 = 5,
        Member6 = 6,
        Member7 = 7,
        Member8 = 8,
        Member9 = 9,
        Member10 = 10,
        Member11 = 11,
        Member12 = 12,
        Member13 = 13,
        Member14 = 14,

        // The date editor: the one kind the grid's editor ladder gives a date edit, and the one
        // value no other editor kind takes; the schedule's start date and a day exception's date
        // ask for it under these names.
        COS = Member1,
        Date = Member1,
        DateEditor = Member1,
    }
}
namespace App.Expressions3
{
    internal interface IStatisticsArchive
    {
        /// <summary>
        /// The two ReportStatistic overloads differ only by a category string after dataSource; at
        /// the fourth argument one expects an IDataSourceInfoProvider and the other a string, which
        /// decides the overload a call binds to.
        /// </summary>
        void ReportStatistic(
            string objectType, string objectName, string dataSource, IDataSourceInfoProvider infoProvider, double value,
            string contextDataSource, StatisticFlag flag, global::Dorvetec.DorvetecEnums.UnitType unitType);

        void ReportStatistic(
            string objectType, string objectName, string dataSource, string category, IDataSourceInfoProvider infoProvider,
            double value, string contextDataSource, StatisticFlag flag, global::Dorvetec.DorvetecEnums.UnitType unitType);

        /// <summary>
        /// SetScenario takes an IScenario on its own, apart from the report calls.
        /// </summary>
        void SetScenario(global::GalteZa.IScenario scenario);
    }

    internal interface IUnitContext
    {
        /// <summary>
        /// Maps a unit type to an int; the confidence level and the conversion set are read-only
        /// properties.
        /// </summary>
        int GetUnitsFor(global::Dorvetec.DorvetecEnums.UnitType unitType);
        global::Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType ConfidenceLevel { get; }
        AutoCompleteProviders.UnitConversionsSet UnitConversions { get; }
    }

    /// <summary>
    /// Four strings, all null in a default instance; IDataSourceInfoProvider returns it by value,
    /// so each caller gets its own copy.
    /// </summary>
    internal struct DataSourceInfo
    {
        public string Title;
        public string Description;
        public string Units;
        public string Group;
    }

    /// <summary>
    /// The void counterpart of ContextGetter: it takes a StateRunSpace and returns nothing.
    /// </summary>
    internal delegate void ContextAction(App.Model.StateRunSpace runSpace);

    /// <summary>
    /// Extends IEqualityComparer&lt;T&gt;, so an implementation can be passed wherever an equality
    /// comparer is wanted, such as a Dictionary or HashSet constructor. FromExpressionResult gets
    /// the current value along with the result and an index, and GetInitialValue supplies a
    /// starting value from the two run spaces.
    /// </summary>
    internal interface IValueComparer<T>
        : global::System.Collections.Generic.IEqualityComparer<T>
    {
        T FromExpressionResult(
            T current, Engine.ExpressionValue result, int index, App.Model.StateRunSpace runSpace);
        Engine.ExpressionValue ToExpressionResult(T value, int index, App.Model.StateRunSpace runSpace);
        string FormattedValue(
            IUnitContext unitContext, T value, int index, App.Model.StateRunSpace runSpace);
        T GetInitialValue(App.Model.StateRunSpace runSpace, App.Facility.ObjectRunSpace objectRunSpace);
    }

    /// <summary>
    /// Two values, 0 and 1; this is the type of ReportStatistic's flag parameter.
    /// </summary>
    internal enum StatisticFlag : int
    {
        Member0 = 0,
        Member1 = 1,
    }

    internal interface IArchiveFactory
    {
        /// <summary>
        /// Takes a name and an int index and returns an IStatisticsArchive.
        /// </summary>
        IStatisticsArchive CreateArchive(string name, int index);
    }

    internal interface IDataSourceInfoProvider
    {
        DataSourceInfo GetStatisticsDataSourceInfo(string dataSource);
    }
}
namespace App.ModelHelper
{
    /// <summary>
    /// Same shape as the grid collections: Count, a positional indexer and a Guid lookup.
    /// </summary>
    internal interface IModelHelperCollection
    {
        int Count { get; }
        global::GalteZa.Extensions.IModelHelperAddIn this[int index]
        {
            get;
        }

        global::GalteZa.Extensions.IModelHelperAddIn GetModelHelperFor(
            global::System.Guid id);
    }

    /// <summary>
    /// Same shape again, here over step definitions.
    /// </summary>
    internal interface IStepDefinitionCollection
    {
        int Count { get; }
        global::GalteZa.Extensions.IStepDefinition this[int index]
        {
            get;
        }

        global::GalteZa.Extensions.IStepDefinition GetDefinitionFor(
            global::System.Guid id);
    }

    internal interface IParameterCounter
    {
        /// <summary>
        /// IncrementParameterCount returns a string rather than the new count, so the count itself
        /// is read from ParameterCount.
        /// </summary>
        string IncrementParameterCount();
        int ParameterCount { get; }
        int NumberRequiredParameters { get; }
    }

    /// <summary>
    /// The uint values run from 0 to 115 in sequence, then Member116 jumps to uint.MaxValue
    /// (4294967295) instead of 116. Code that sizes an array by member count (117) or indexes one
    /// by value must handle Member116 on its own.
    /// </summary>
    internal enum Palette : uint
    {
        Member0 = 0,
        Member1 = 1,
        Member2 = 2,
        Member3 = 3,
        Member4 = 4,
        Member5 = 5,
        Member6 = 6,
        Member7 = 7,
        Member8 = 8,
        Member9 = 9,
        Member10 = 10,
        Member11 = 11,
        Member12 = 12,
        Member13 = 13,
        Member14 = 14,
        Member15 = 15,
        Member16 = 16,
        Member17 = 17,
        Member18 = 18,
        Member19 = 19,
        Member20 = 20,
        Member21 = 21,
        Member22 = 22,
        Member23 = 23,
        Member24 = 24,
        Member25 = 25,
        Member26 = 26,
        Member27 = 27,
        Member28 = 28,
        Member29 = 29,
        Member30 = 30,
        Member31 = 31,
        Member32 = 32,
        Member33 = 33,
        Member34 = 34,
        Member35 = 35,
        Member36 = 36,
        Member37 = 37,
        Member38 = 38,
        Member39 = 39,
        Member40 = 40,
        Member41 = 41,
        Member42 = 42,
        Member43 = 43,
        Member44 = 44,
        Member45 = 45,
        Member46 = 46,
        Member47 = 47,
        Member48 = 48,
        Member49 = 49,
        Member50 = 50,
        Member51 = 51,
        Member52 = 52,
        Member53 = 53,
        Member54 = 54,
        Member55 = 55,
        Member56 = 56,
        Member57 = 57,
        Member58 = 58,
        Member59 = 59,
        Member60 = 60,
        Member61 = 61,
        Member62 = 62,
        Member63 = 63,
        Member64 = 64,
        Member65 = 65,
        Member66 = 66,
        Member67 = 67,
        Member68 = 68,
        Member69 = 69,
        Member70 = 70,
        Member71 = 71,
        Member72 = 72,
        Member73 = 73,
        Member74 = 74,
        Member75 = 75,
        Member76 = 76,
        Member77 = 77,
        Member78 = 78,
        Member79 = 79,
        Member80 = 80,
        Member81 = 81,
        Member82 = 82,
        Member83 = 83,
        Member84 = 84,
        Member85 = 85,
        Member86 = 86,
        Member87 = 87,
        Member88 = 88,
        Member89 = 89,
        Member90 = 90,
        Member91 = 91,
        Member92 = 92,
        Member93 = 93,
        Member94 = 94,
        Member95 = 95,
        Member96 = 96,
        Member97 = 97,
        Member98 = 98,
        Member99 = 99,
        Member100 = 100,
        Member101 = 101,
        Member102 = 102,
        Member103 = 103,
        Member104 = 104,
        Member105 = 105,
        Member106 = 106,
        Member107 = 107,
        Member108 = 108,
        Member109 = 109,
        Member110 = 110,
        Member111 = 111,
        Member112 = 112,
        Member113 = 113,
        Member114 = 114,
        Member115 = 115,
        Member116 = uint.MaxValue,
    }

    /// <summary>
    /// Object is settable, so the positioned object behind a drawing element can be swapped.
    /// Destroy is a plain method rather than IDisposable, so a using block does not call it.
    /// </summary>
    internal interface IDrawingElement
    {
        void SetSelected(bool selected);
        void MoveTo(global::AldaLix.Vector3 position);
        void Destroy();
        AgentPopulations.IPositionedObject Object { get; set; }
        void SetUserLayerVisible(bool visible);
    }

    /// <summary>
    /// None and Member0 share 0, so an ElementKind field left at its default reads as None.
    /// </summary>
    internal enum ElementKind : int
    {
        Member0 = 0,
        Member1 = 1,
        Member2 = 2,

        // A line's arrows: none (plain lines and link lines take it), directional and alternate
        // (the two arrow sets); the polyline asks whether it has arrows under this name.
        None = Member0,
    }

    /// <summary>
    /// AddPoint takes no position, so the only way to place a point is AdjustLastPointTo, which
    /// takes the Vector3.
    /// </summary>
    internal interface IPolylineBuilder
    {
        void AdjustLastPointTo(global::AldaLix.Vector3 point);
        void AddPoint();
        void Destroy();
    }

    internal interface ILookPreview
    {
        global::System.Drawing.Image PreviewImage { get; }
        string LookIndex { get; }
    }

    /// <summary>
    /// A ShapeKind left at its default is Member0, so an unset field never reads as Vertical.
    /// </summary>
    internal enum ShapeKind : int
    {
        Member0 = 0,
        Member1 = 1,

        // A linear gauge's orientation: the default (Member0) is horizontal, the other vertical,
        // as the gauge editor maps them.
        Vertical = Member1,
    }

    /// <summary>
    /// Pairs a material with a double fraction; nothing in the struct keeps the fraction in a
    /// range, and a default instance has a null material and a fraction of 0.
    /// </summary>
    internal struct MaterialFraction
    {
        public global::AldaLix.IMaterial Material;
        public double Fraction;
    }
}
