namespace Dorvetec.DorvetecEnums
{
	//
	// Summary:
	//     Scope of the Dorvetec element
	public enum ElementScope
	{
		//
		// Summary:
		//     Element can only be referenced from the current file
		Private,
		//
		// Summary:
		//     Element will be available when the Dorvetec file is referenced
		Public
	}

	//
	// Summary:
	//     The Dorvetec data types
	public enum NumericDataType
	{
		//
		// Summary:
		//     No data type
		None,
		//
		// Summary:
		//     Real data type
		Real,
		//
		// Summary:
		//     Integer   data type
		Integer,
		//
		// Summary:
		//     Boolean data type
		Boolean,
		//
		// Summary:
		//     List data type
		List,
		//
		// Summary:
		//     DateTime data type
		DateTime
	}
}
