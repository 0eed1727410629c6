namespace Engine
{
	using System;

	/// <summary>
	/// A failure while evaluating an expression (an index out of range, a wrong number of
	/// parameters, an invalid conversion). Evaluation catches it and reports its message against
	/// the expression that failed.
	/// </summary>
	internal class ExpressionException : Exception
	{
		public ExpressionException( string message )
			: base( message )
		{
		}
	}
}
