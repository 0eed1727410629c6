namespace App.ModelHelper
{
/// <summary>
    /// A class to calculate property references.
    /// </summary>
internal static class ReferenceResolver
{
    /// <summary>
    /// Will find any property references that most enclosing element specifically references.
    /// </summary>
    /// <param name="runSpaceContext">The current run space context</param>
    /// <param name="referencedIntelligentObjectDefinition">The referenced object definition</param>
    /// <param name="objectInstancePath">The object instance path to the property reference, if any.</param>
    /// <param name="reference">The variable expression.</param>
    /// <returns>The element that has the reference, if any, otherwise null.</returns>
    public static App.Elements.ElementRunSpace ResolveReference(AutoCompleteProviders.IRunSpaceContext runSpaceContext, App.Facility.FacilityModel referencedIntelligentObjectDefinition, System.Collections.Generic.List<App.Facility.AttachedObjectType> objectInstancePath, App.Elements.Element reference)
    {
        // The associated object is checked before the context element, so when both match, the
        // associated object wins.
        if (runSpaceContext != null)
        {
            // First if the element itself references it
            if (runSpaceContext.AssociatedObjectRunSpace != null)
            {
                // Only the gMZ relation counts as a match. A null or non-FacilityModel definition
                // skips that candidate.
                App.Facility.FacilityModel definition = runSpaceContext.AssociatedObjectRunSpace.Definition.definition as App.Facility.FacilityModel;
                if (definition != null && definition.CompareInheritance(referencedIntelligentObjectDefinition) == App.Facility.FacilityModel.FacilityRelation.gMZ) return Resolve(runSpaceContext.AssociatedObjectRunSpace, objectInstancePath, reference);
            }

            // Now worry about the context element
            App.Facility.ObjectRunSpace contextRunSpace = runSpaceContext.ContextElementRunSpace as App.Facility.ObjectRunSpace;
            if (contextRunSpace != null)
            {
                App.Facility.FacilityModel definition = runSpaceContext.ContextElementRunSpace.Definition.definition as App.Facility.FacilityModel;
                if (definition != null && definition.CompareInheritance(referencedIntelligentObjectDefinition) == App.Facility.FacilityModel.FacilityRelation.gMZ) return Resolve(contextRunSpace, objectInstancePath, reference);
            }
        }
        // A null context, or no matching definition, gives null.
        return null;
    }

    /// <summary>
    /// Get an object associated to the object run space via any instance path and the reference.
    /// </summary>
    /// <param name="objectRunSpace">The original object run space to start from.</param>
    /// <param name="objectInstancePath">The object instance path to the property reference, if any.</param>
    /// <param name="reference">The variable expression.</param>
    /// <returns>The element that has the reference, if any, otherwise null.</returns>
    private static App.Elements.ElementRunSpace Resolve(App.Facility.ObjectRunSpace objectRunSpace, System.Collections.Generic.List<App.Facility.AttachedObjectType> objectInstancePath, App.Elements.Element reference)
    {
        // Walks the instance path one hop at a time. It stops at the first hop that does not
        // resolve to an object run space and keeps the last one reached.
        if (objectInstancePath != null)
        {
            foreach (App.Facility.AttachedObjectType ins in objectInstancePath)
            {
                App.Facility.ObjectRunSpace om = ((App.Elements.Element)ins).GetRunSpace(objectRunSpace) as App.Facility.ObjectRunSpace;
                if (om == null) break;
                objectRunSpace = om;
            }
        }
        // With no reference, the object reached by the path is itself the result.
        if (reference != null) return reference.GetRunSpace(objectRunSpace);
        return objectRunSpace;
    }
}
}   // namespace App.ModelHelper
