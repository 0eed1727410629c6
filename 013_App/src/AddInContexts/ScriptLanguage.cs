/*
 * Lists the script languages; Default is 0, so an unset field or default(ScriptLanguage) reads as
 * Default.
 */
namespace AddInContexts
{
	enum ScriptLanguage
	{
		Default = 0,
		Python = 1,
		CSharp = 2
	}
}
