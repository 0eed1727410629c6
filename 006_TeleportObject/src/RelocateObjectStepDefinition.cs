using GalteZa;
using GalteZa.Extensions;
using System;
using System.Drawing;

namespace TeleportObject
{
    /// <summary>
    /// Registers the step with Dorvetec. The property names defined below are the strings
    /// RelocateObjectStep looks up, so the two files must stay in step.
    /// </summary>
    class RelocateObjectStepDefinition : IStepDefinition
    {
        #region IStepDefinition Members

        /// <summary>
        /// Property that returns the name of the step
        /// </summary>
        public string Name
        {
            get { return "RelocateObject"; }
        }

        /// <summary>
        /// Property that returns the description of the step
        /// </summary>
        public string Description
        {
            get { return "The RelocateObject step can instantaneously change the location of an object, including fixed objects and unconnected nodes, at runtime."; }
        }

        /// <summary>
        /// Property that returns an image for the step
        /// </summary>
        public System.Drawing.Image Icon
        {
            // Return null if no icon image
            get { return null; }
        }

        /// <summary>
        /// Property that returns a unique GUID for this step
        /// </summary>
        public System.Guid UniqueID
        {
            get { return MY_ID; }
        }

        /// <summary>
        /// Property that returns the number of exits
        /// </summary>
        public Int32 NumberOfExits
        {
            // The single exit is the only one Execute returns, including after it reports an
            // error.
            get { return 1; }
        }

        /// <summary>
        /// Function that defines the properties for this step
        /// </summary>
        public void DefineSchema(IPropertyDefinitions schema)
        {
            // Renaming any property here breaks the matching GetProperty lookup and cast in
            // RelocateObjectStep.
            var prop = schema.AddObjectInstanceReferenceProperty("ObjectToMove");
            prop.DisplayName = "Object";
            prop.Description = "The object to move.";
            prop.Required = true;
            prop.CategoryName = "Basic Logic";

            // With the "0.0" default, a coordinate left untouched moves the object to zero on that
            // axis, not to its current value.
            var propX = schema.AddExpressionProperty("LocationX", "0.0");
            propX.Description = "The new X location of the object.";
            propX.DisplayName = "X";
            propX.CategoryName = "Basic Logic";

            var propY = schema.AddExpressionProperty("LocationY", "0.0");
            propY.Description = "The new Y location of the object.";
            propY.DisplayName = "Y";
            propY.CategoryName = "Basic Logic";

            var propZ = schema.AddExpressionProperty("LocationZ", "0.0");
            propZ.Description = "The new Z location of the object.";
            propZ.DisplayName = "Z";
            propZ.CategoryName = "Basic Logic";

            var propIncludeNodes = schema.AddBooleanProperty("IncludeAssociatedNodes");
            propIncludeNodes.DisplayName = "Include Associated Nodes";
            propIncludeNodes.Description = "If true, when moving a fixed object its associated nodes will be offset by the same amount.";
            // The default is given as a string. The step reads this property as a double and
            // treats any nonzero value as true.
            propIncludeNodes.SetDefaultString(schema, "True");
            propIncludeNodes.CategoryName = "Advanced Options";
        }

        /// <summary>
        /// Function that creates a step instance given the associated properties
        /// </summary>
        public IStep CreateStep(IPropertyReaders properties)
        {
            // Create an instance of the step
            return new RelocateObjectStep(properties);
        }

        #endregion

        /// <summary>
        /// Saved models match this step by this GUID, so changing it would detach the step from
        /// existing models.
        /// </summary>
        static readonly System.Guid MY_ID = new System.Guid("{274ff4f1-3ee3-467c-956b-970acaf59e0a}");
    }
}
