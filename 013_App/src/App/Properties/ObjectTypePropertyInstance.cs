using Dorvetec;
using System;
namespace App.Properties
{
	/// <summary>
	/// Property instance that refers to an object type definition by name.
	/// </summary>
internal class ObjectTypePropertyInstance : global::App.Model.PropertyInstance, global::PropertyGrid.IGridItemProvider
	{
		private global::App.Facility.FacilityModel targetDefinition;

		public ObjectTypePropertyInstance(ObjectTypePropertyDefinition definition, global::App.Model.TableRow row): base(definition, row)
		{
		}

		protected override PropertyGridFeel DefaultFeelName {
			get {
				return PropertyGridFeel.editlist;
			}
		}

		/// <summary>
		/// Gets and sets the value as a string.
		/// If a definition is referenced, getting returns its reference name.
		/// </summary>
		/// <value>The string value. </value>
		public override string StringValue {
			get {
				// A resolved target wins over the stored text, so the shown name follows the
				// definition's current reference name.
				if (this.targetDefinition != null) {
					global::App.Facility.FacilityModel model = HXm;
					if (model != null) {
						return model.GetDefinitionRegistry().GetReferenceNameForDefinition(this.targetDefinition);
					}
					return this.targetDefinition.Name;
				}
				return base.HXJ;
			}
			set {
				base.HXJ = value;
			}
		}

		/// <summary>
		/// Compiles the value from the string representation;
		/// checks for errors.
		/// </summary>
		public override string CompileValue()
		{
			// Kept before clearing so that a name equal to the old target's name can still resolve
			// to it when the other lookups fail.
			global::App.Facility.FacilityModel previousDefinition = targetDefinition;
			bc();
			targetDefinition = null;
			string text = o(this.HXF);
			if (n(null))
			{
				if (Bv().RequiredValue) 
				{
					return global::AddInContexts.ResourceStrings.MC();
				}
				return null;
			}
			// Only a name without dots is looked up, and only while a runtime exists; anything
			// else leaves no target and returns the message below.
			if (text.Split('.', StringSplitOptions.None).Length == 1 && HXm.Runtime != null)
			{
				global::App.Facility.FacilityModel foundModel = HXm.FindDefinition(text, false);
				if (foundModel != null)
				{
					this.targetDefinition = HXm.GetDefinitionRegistry().B(foundModel);
				}
				// Falls back to a plain name lookup when the first search yields no target.
				if (this.targetDefinition == null)
				{
					this.targetDefinition = HXm.GetDefinitionRegistry().GetDefinitionByName(text);
				}
				if (this.targetDefinition == null && previousDefinition != null && previousDefinition.Name == text)
				{
					this.targetDefinition = HXm.GetDefinitionRegistry().B(previousDefinition);
				}
			}
			// Null means the value compiled without error.
			if (this.targetDefinition != null)
			{
				return null;
			}
			return global::AddInContexts.ResourceStrings.nx();
		}

		/// <summary>
		/// Returns the referenced definition, or null if none.
		/// </summary>
		public global::App.Facility.FacilityModel GetTargetDefinition()
		{
			return targetDefinition;
		}

		public global::App.Facility.FacilityModel bK() => GetTargetDefinition();

		public override object GetObjectValue {
			get {
				return targetDefinition;
			}
		}

		/// <summary>
		/// Collects referenced objects.
		/// </summary>
		public override void CollectReferencedObjects(global::PropertyGrid.IReferenceCollector collector)
		{
			// Nothing is reported while the value is unresolved.
			if (this.targetDefinition != null)
			{
				collector.ObjectReferenced(this.targetDefinition);
			}
			base.CollectReferencedObjects(collector);
		}
	}
}
