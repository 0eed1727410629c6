/*
 * Builds the sorted list of reference texts a binder offers, as dotted names in the form Resolve
 * accepts. Names from the model's parent element come without a prefix. When the full subtree is
 * requested, each child element, attached object and connector of the model adds its own names
 * under its instance name: agents get a "[1]" subscript, and attached objects recurse into their
 * definitions. Subclasses decide, through HarvestNamesFrom, which names one element contributes.
 */
using System;
using System.Collections.Generic;
using AgentModel;
using App.Containers;
using App.Elements;
using App.Facility;

namespace App.Bindings
{
    /// <summary>
    /// Collects the names that an expression binder offers as possible values.
    /// </summary>
    internal abstract class HarvesterBase
    {
        public List<String> HarvestNames(FacilityModel currentModelElement, Boolean includeFullSubTree)
        {
            List<String> names = new List<String>();

            // The top-level names come from the model's parent element, not from the model itself,
            // and carry no prefix.
            Element eShell = (Element)currentModelElement.ParentElement;

            this.AddNamesFrom(eShell, string.Empty, names);

            if (includeFullSubTree)
            {
                this.AddChildNames(currentModelElement, string.Empty, names);
            }

            // Sorted only after every level is added, so child names are mixed in with top-level
            // names in text order.
            names.Sort();

            return names;
        }

        private void AddNamesFrom(Element current, String parentName, List<String> names)
        {
            String[] newNames = this.HarvestNamesFrom(current);
            // Example: parent "Sub1" and a harvested "Evt" give "Sub1.Evt"; an empty parent leaves
            // "Evt".
            String displayName = string.IsNullOrEmpty(parentName) ? string.Empty : parentName + ".";

            foreach (String unDesignatedNames in newNames)
            {
                names.Add(displayName + unDesignatedNames);
            }
        }

        private void AddChildNames(FacilityModel currentModelElement, String parentName, List<String> names)
        {
            foreach (Element entChild in currentModelElement.Elements3)
            {
                this.VisitChild(entChild, parentName, names);
            }

            foreach (AttachedObjectType newChild in currentModelElement.Elements2)
            {
                this.VisitChild(newChild, parentName, names);
            }

            foreach (FacilityNode msBehavior in currentModelElement.Connectors)
            {
                this.VisitChild(msBehavior, parentName, names);
            }
        }

        private void VisitChild(Element currentModelChild, String parentName, List<String> names)
        {
            // ignore references - not expandable, and cause infinite loops
            AgentInstance? shellReference = currentModelChild as AgentInstance;
            if (shellReference != null)
            { 
                if (shellReference.LimitProperty().IsAReference() || shellReference.LimitProperty().IsBoundToReference())
                {
                    return;
                }
            }

            // parentName is a per-call copy, so these additions extend the prefix for this child
            // and its descendants only, not for its siblings.
            if (parentName != string.Empty)
            {
                parentName += ".";
            }
            parentName += currentModelChild.InstanceName;

            if (currentModelChild is AgentInstance)
            { 
                // Agents are offered with subscript 1, the first population member under the
                // 1-based indexing EvalState uses at run time; for example "Truck[1].Evt".
                parentName += "[1]";
            }

            this.AddNamesFrom(currentModelChild, parentName, names);

            if (currentModelChild is AttachedObjectType)
            {
                // Attached objects recurse into the children of their definition under the
                // extended prefix.
                this.AddChildNames(currentModelChild.definition as FacilityModel, parentName, names);
            }
        }

        protected abstract String[] HarvestNamesFrom(Element currentShellObject);
    } // HarvesterBase
}
