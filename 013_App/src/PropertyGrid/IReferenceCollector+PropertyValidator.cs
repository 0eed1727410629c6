/*
 * Validator for a typed value; on failure it can write an explanation into the ref string.
 */
namespace PropertyGrid
{
	delegate bool PropertyValidator<A>(A newValue, ref string invalidityExplanation);
}
