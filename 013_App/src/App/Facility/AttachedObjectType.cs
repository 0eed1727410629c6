namespace App.Facility
{
    using Dorvetec.DorvetecEnums;
    using App.Model;

    /// <summary>
    /// An object placed in a model (an instance of an object definition): its definition, its
    /// instance name, whether other models see it, and the property values it carries.
    /// </summary>
    internal class AttachedObjectType : ObjectInstance
    {
        private readonly FacilityModel definition;

        public AttachedObjectType(FacilityModel definition, string name, ElementScope scope)
            : base(definition, name)
        {
            this.definition = definition;
            Scope = scope;
        }

        /// <summary>The object definition this is an instance of.</summary>
        public FacilityModel Definition => definition;

        /// <summary>Whether the object is seen only in its own model (Private) or also where the model is used (Public).</summary>
        public ElementScope Scope { get; set; }
    }
}
