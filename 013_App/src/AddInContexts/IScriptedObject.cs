/*
 * Describes an object that holds script state: a settable handle, handle text and nullable
 * evaluation id, plus a read-only parent definition, type name, object name and starting content.
 */
using App.Facility;

namespace AddInContexts
{
	interface IScriptedObject
	{
		FacilityModel ParentObjDef { get; }

		string ScriptHandle { get; set; }
		string ScriptHandleText { get; set; }
		int? EvaluateScriptId { get; set; }

		string ScriptedObjectTypeName { get; }
		string ScriptedObjectName { get; }
		string InitialContent { get; }
	}
}
