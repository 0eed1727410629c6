/*
 * Lists the kinds of choice an auto-complete list can offer, from namespaces and properties
 * through functions, tables and processes to instance and reference kinds, numbered 0 to 34
 * without gaps.
 */
using System.Reflection;

namespace Dorvetec
{
	[Obfuscation(Exclude = true)]
	internal enum AutoCompleteChoiceType
	{
		/// <summary>
		/// Unspecified is 0, the value any unset field of this type holds.
		/// </summary>
		Unspecified = 0,
		Namespace = 1,
		Property = 2,
		StateVariable = 3,
		StateParameter = 4,
		StatisticVariable = 5,
		Function = 6,
		StatisticFunction = 7,
		Color = 8,
		Enum = 9,
		EnumConstant = 10,
		Keyword = 11,
		StringList = 12,
		ObjectList = 13,
		NodeList = 14,
		TransporterList = 15,
		Schedule = 16,
		ChangeoverMatrix = 17,
		LookupTable = 18,
		Table = 19,
		Process = 20,
		InputParameter = 21,
		ObjectInstance = 22,
		EntityTypeInstance = 23,
		TransporterTypeInstance = 24,
		NodeInstance = 25,
		LinkInstance = 26,
		ElementInstance = 27,
		ObjectReference = 28,
		EntityReference = 29,
		TransporterReference = 30,
		NodeReference = 31,
		LinkReference = 32,
		ElementReference = 33,
		TokenReference = 34,
	}
}
