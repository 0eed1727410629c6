/*
 * Shared pattern for identifiers: one or more characters, none of which is <, >, %, ', [, ] or !.
 */
namespace BrideLin;

public static class CommandValues
{
	public const string CreateIdentifierRegex = @"^[^<>%'\[\]!]+$";
}
