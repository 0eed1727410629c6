/*
 * Creates, removes and restores the object behind a property. RemoveObjectForProperty returns the
 * removed instance and RestoreObjectForProperty takes it back, so callers must keep it to undo.
 */
using App.Elements;

namespace PropertyGrid
{
	interface IObjectCreator
	{
		string CreationType { get; }
		string CreateObjectForProperty(string initialName);
		string NextName { get; }
		object ObjectReferenced { get; }
		object RemoveObjectForProperty(string name);
		string RestoreObjectForProperty(string initialName, object previouslyRemovedInstance);
		bool CanCreate { get; }
		ElementDefinitionBase ValidatingDefinition { get; }
	}

	interface IRestorableProperty
	{
		object SetRestorableProperty(object p0, object p1);
	}
}
