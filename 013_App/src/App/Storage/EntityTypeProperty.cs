/*
 * Resolves object-instance references by "Definition.Instance" paths as well as by the instance
 * name after the last dot. When the owner requests a default entity and the named table holds
 * object-reference properties, it supplies the fixed instance's dotted path as the implicit
 * default. Otherwise each override falls back to the base behavior.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Storage;
using App.Model;
using App.Properties;
using AgentModel;
using App.Facility;
using App.Tokens;
using Csv;
using App.ModelHelper;

namespace App.Storage
{
	class EntityTypeProperty : ObjectNameProperty
	{
		public EntityTypeProperty(ObjectInstanceReferenceProperty parent, TableRow parameter) : base(parent, parameter)
		{
		}

		/// <summary>
		/// The cast throws if Owner is not an ObjectInstanceReferenceProperty. The default uses the
		/// same "Definition.Instance" form that InstanceNameMatcher accepts.
		/// </summary>
		protected override string GetImplicitDefault(string pachyid)
		{
			var parent = (ObjectInstanceReferenceProperty) Owner;
			if (parent.UseDefaultEntity && IsObjectReferenceTable(pachyid))
			{
				var me = HXm as FixedDefinition;
				if (me?.GetFixedInstance() != null)
					return me.GetFixedInstance().Definition.Name + "." + me.GetFixedInstance().InstanceName;
			}
			return base.GetImplicitDefault(pachyid);
		}

		/// <summary>
		/// Whether the model's table of the given name holds object references (has a column of
		/// object reference properties).
		/// </summary>
		private bool IsObjectReferenceTable(string tableName)
		{
			FacilityModel model = HXm;
			if (model == null)
				return false;
			// The first table whose name matches decides the result. A model with no matching
			// table gives false.
			foreach (App.Tables.Table2 table in model.GetTables())
			{
				if (NameComparer.NamesEqual(table.Name, tableName))
					return table.GetScopeContext().GetPropertyDefinitions().OfType<App.Properties.ObjectReferenceProperty>().Any();
			}
			return false;
		}

		protected override bool InstanceNameMatcher(AttachedObjectType instance, string name)
		{
			// For example, definition "Pallet" with instance "A1" matches the reference
			// "Pallet.A1". A failed match still falls back to the base matcher.
			var path = String.Join(".", new [] { instance.Definition.Name, instance.InstanceName });
			if (NameComparer.AreEqual(path, name))
				return true;
			return base.InstanceNameMatcher(instance, name);
		}

		protected override IEnumerable<AttachedObjectType> GetPossibleObjectInstances(FacilityModel objectOfType, string reference)
		{
			var matches = base.GetPossibleObjectInstances(objectOfType, reference);
			// Also match name of just the instance.
			var dot = reference.LastIndexOf('.');
			// Requires a dot that is not the last character, so "Pallet.A1" also searches for
			// "A1", while "Pallet." and "A1" add nothing. Instance-name matches come before the
			// base matches.
			if (dot >= 0 && dot < (reference.Length - 1))
			{
				var namePart = reference.Substring(dot + 1);
				var instanceMatches = objectOfType.FindElements2(namePart);
				matches = instanceMatches.Concat(matches);
			}
			return matches;
		}

		public AgentInstance ResolveEntity(TokenRunSpace token, ObjectRunSpace runSpace)
		{
			// The as cast yields null when the result is not an AgentInstance.
			return bL() as AgentInstance;
		}
	}
}
