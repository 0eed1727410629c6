using App.Elements;
using App.Facility;
using App.Model;
using AutoCompleteProviders;
using Engine;

namespace App.Bindings
{
	/// <summary>
	/// Values rise with severity, Information 0 to Error 2, so a numeric maximum over several
	/// results gives the most severe. Information is the default.
	/// </summary>
	internal enum RuleSeverity
	{
		Information = 0,
		Warning = 1,
		Error = 2,

		// A grid column's key classification (ClassificationAttribute) takes the three values in
		// order: the key column of its own table, the classification combo column, a key into
		// another table.
		COZ = Information,
		COz = Warning,
		CoA = Error,
	}

	/// <summary>
	/// The two ways a dragged Gantt item is placed among the related items: the first (a plain
	/// drag, placed before the others) and the second (the alternate drag, placed after them).
	/// Undoing one applies the other.
	/// </summary>
	internal enum RuleScope
	{
		Local = 0,
		Global = 1,
		Primary = Local,
		Alternate = Global,
		eeQ = Local,
		Cov = Global,
		Explicit = Local,
		Inherited = Global,
	}

	internal enum RuleTarget
	{
		Instance = 0,
		Definition = 1,
		// What a seize rule lookup reports after a seize (DependencyLookup.GetLookupResult): no
		// restriction was cleared, or one was.
		None = 2,
		Both = 3,
		// The two results under the consecutive short names the seize callers use.
		CPc = None,
		CPD = Both,
	}

	internal struct RuleStats
	{
		public int MinX;
		public int MinY;
		public int MaxX;
		public int MaxY;
		/// <summary>The number of process steps in the model (ModelValidator.CreateSnapshot).</summary>
		public int Cpr;
		/// <summary>The number of elements in the model.</summary>
		public int CpS;
		/// <summary>The number of resource logic items in the model.</summary>
		public int Cps;
		/// <summary>The number of table items in the model.</summary>
		public int CpT;
	}

	internal interface IRulePropertySource
	{
		ObjectInstance InnerRulePropertyBag { get; }
		string GetDefaultValueOverrideForRuleProperty(PropertyInstance property);
	}

	/// <summary>The mode a lookup of a property by name or by a test is asked in; the lookups take it and pass it on.</summary>
	internal enum RuleOrigin
	{
		BuiltIn = 0,
		UserDefined = 1,
		Cod = 2,
		Default = 3,
		Definition = 4,
		Code = 5,
		Standard = 6,
		Local = 7,
		UsePropertyName = 8,
		All = 9,
		Own = 10,
		Loaded = 11,
		Any = 12,
		Legacy = 13,
		Inherited = 14,
		Exact = 15,
	}

	internal interface IRuleReporter
	{
		void ReportError(string message, IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace);
		IExpressionEvaluator ExpressionEvaluator { get; }
	}
}
