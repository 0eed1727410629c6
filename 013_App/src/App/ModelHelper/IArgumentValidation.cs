/*
 * Supplies a read-only message for calls that are given too few parameters.
 */
namespace App.ModelHelper
{
	internal interface IArgumentValidation
	{
		string TooFewParametersMessage { get;  }
	}
}
