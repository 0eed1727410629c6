/*
 * Declares two abstract attribute bases. One names a function namespace with an optional
 * description and auto-complete icon index. The other names an element function with argument
 * labels, a description and optional flags. Each constructor overload chains to the full one,
 * passing null for a missing description or argument list and -1 for a missing icon index.
 * Subclasses supply the ResourceManager that holds localized descriptions.
 */
using System;
using System.Reflection;

using Dorvetec;
using GalteZa;
using GalteZa.Extensions;

using System.Resources;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace Dorvetec.Containers
{
	[Obfuscation(Exclude = true)]
	abstract class FunctionNamespaceAttributeBase : Attribute
	{
		/// <summary>
		/// Each concrete attribute supplies its own ResourceManager.
		/// </summary>
		public abstract ResourceManager LocalizedDescriptionResourceManager { get; }

		public FunctionNamespaceAttributeBase( string name )
			: this( name, null, -1 )
		{
		}

		public FunctionNamespaceAttributeBase( string name, string description )
			: this( name, description, -1 )
		{
		}

		public FunctionNamespaceAttributeBase( string name, int autoCompleteChoiceIconIndex )
			: this( name, null, autoCompleteChoiceIconIndex )
		{
		}

		/// <summary>
		/// -1 arrives here when no icon index was given.
		/// </summary>
		public FunctionNamespaceAttributeBase( string name, string description, int autoCompleteChoiceIconIndex )
		{
			_name = name;
			_description = description;
			_autoCompleteChoiceIconIndex = autoCompleteChoiceIconIndex;
		}

		public string Name { get { return _name; } }
		/// <summary>
		/// Description has a setter, so it can also be set as a named argument where the attribute
		/// is applied.
		/// </summary>
		public string Description { get { return _description; } set { _description = value; } }
		public int AutoCompleteChoiceIconIndex { get { return _autoCompleteChoiceIconIndex; } }

		string _name;
		string _description;
		int _autoCompleteChoiceIconIndex;
	}

	[Obfuscation(Exclude = true)]
	abstract class ElementFunctionAttributeBase : Attribute
	{
		public abstract ResourceManager LocalizedDescriptionResourceManager { get; }

		public ElementFunctionAttributeBase( string name )
			: this( name, null, null )
		{
		}

		public ElementFunctionAttributeBase( string name, string description )
			: this( name, null, description )
		{
		}

		public ElementFunctionAttributeBase( string name, string[] args )
			: this( name, args, null )
		{
		}

		/// <summary>
		/// The shorter overloads pass null for whichever of args and description they lack.
		/// </summary>
		public ElementFunctionAttributeBase( string name, string[] args, string description )
		{
			_name = name;
			_args = args;
			_description = description;
		}

		public string Name { get { return _name; } }
		public string[] Arguments { get { return _args; } }
		public string Description { get { return _description; } set { _description = value; } }
		/// <summary>
		/// No constructor takes the read-write properties from here on. They are set only through
		/// named arguments or setters.
		/// </summary>
		public ExpressionResultType ExpressionResultTypeHint { get { return _expressionResultTypeHint; } set { _expressionResultTypeHint = value; } }
		public bool IsResourceFunction { get { return _bIsResourceFunction; } set { _bIsResourceFunction = value; } }
		public bool IsPopulationFunction { get { return _bIsPopulationFunction; } set { _bIsPopulationFunction = value; } }
		public bool IsStatisticFunction { get { return _bIsStatisticFunction; } set { _bIsStatisticFunction = value; } }
		public bool IsWorkstationFunction { get { return _bIsWorkstationFunction; } set { _bIsWorkstationFunction = value; } }
		public Dorvetec.DorvetecEnums.UnitType UnitType { get { return _unitType; } set { _unitType = value; } }
		public bool HasDynamicUnits { get { return _bHasDynamicUnits; } set { _bHasDynamicUnits = value; } }
		/// <summary>
		/// Always false here; subclasses may override it.
		/// </summary>
		public virtual bool IsDeprecated { get { return false; } }
		public Type ElementReferenceReturnType { get { return _elementReferenceReturnType; } set { _elementReferenceReturnType = value; } }
		public bool IsPopulationParentReference { get { return _bIsPopulationParentReference; } set { _bIsPopulationParentReference = value; } }

		string _name;
		string[] _args;
		string _description;
		ExpressionResultType _expressionResultTypeHint;
		bool _bIsResourceFunction;
		bool _bIsPopulationFunction;
		bool _bIsStatisticFunction;
		bool _bIsWorkstationFunction;
		DorvetecEnums.UnitType _unitType;
		/// <summary>
		/// Both flags start false, as the other fields do by default.
		/// </summary>
		bool _bHasDynamicUnits = false;
		Type _elementReferenceReturnType;
		bool _bIsPopulationParentReference = false;
	}
}
