/*
 * Abstract attribute base for state functions, holding a name, optional argument labels and
 * description, a statistic flag, a unit type and an element reference return type. The shorter
 * constructors pass null for the missing arguments or description. Subclasses supply the
 * ResourceManager for localized descriptions.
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
	abstract class StateFunctionAttributeBase : Attribute
	{
		string _name;
		string[] _args;
		string _description;
		bool _bIsStatisticFunction;
		Dorvetec.DorvetecEnums.UnitType _unitType;
		Type _elementReferenceReturnType;
		public abstract ResourceManager LocalizedDescriptionResourceManager { get; }

		public StateFunctionAttributeBase( string name )
			: this( name, null, null )
		{
		}

		public StateFunctionAttributeBase( string name, string description )
			: this( name, null, description )
		{
		}

		public StateFunctionAttributeBase( string name, string[] args )
			: this( name, args, null )
		{
		}

		/// <summary>
		/// Only name, args and description are set by a constructor. The statistic flag, unit type
		/// and return type are set only through named arguments.
		/// </summary>
		public StateFunctionAttributeBase( string name, string[] args, string description )
		{
			_name = name;
			_description = description;
			_args = args;
		}

		public string Name { get { return _name; } }
		public string[] Arguments { get { return _args; } }
		public string Description { get { return _description; } set { _description = value; } }
		public bool IsStatisticFunction { get { return _bIsStatisticFunction; } set { _bIsStatisticFunction = value; } }
		public DorvetecEnums.UnitType UnitType { get { return _unitType; } set { _unitType = value; } }
		public Type ElementReferenceReturnType { get { return _elementReferenceReturnType; } set { _elementReferenceReturnType = value; } }
	}
}
