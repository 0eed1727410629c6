/*
 * Declares four list property kinds (string, node, object and transporter) on top of
 * ListPropertyBase. Each one supplies the item definition that the base wraps in its hidden
 * ListData repeating definition. Each also supplies a factory for its list object instances and a
 * static Get that asks the ModelContext for the instance under its own key, passing a shared
 * factory delegate.
 */
using System;
using AgentStatistics;
using App.Model;
using App.Properties;
using App.Tokens;

namespace App.Facility
{
	internal class StringListProperty : ListPropertyBase
	{
		public StringListProperty(ModelContext context)
			: base("StringList", context)
		{
		}

		/// <summary>
		/// This is called from the ListPropertyBase constructor, so it runs before this class's
		/// constructor body and must not depend on subclass fields.
		/// </summary>
		protected override PropertyDefinition CreatePropertyDefinition()
		{
			PropertyDefinition definition = new PropertyDefinition("String");
			// The item column is hidden from the grid, as it is for every list kind here.
			definition.SetShowInGrid(false);
			return definition;
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new ListObject(this, name);
		}

		public static StringListProperty Get(ModelContext context)
		{
			// Each list kind uses its own ModelKeys entry, so the kinds do not collide in the
			// context.
			return context.GetOrCreate<StringListProperty>(ModelContext.ModelKeys.StringList, Factory);
		}

		/// <summary>
		/// Keeping the delegate in a static field means each Get call passes the same object
		/// instead of allocating a new lambda.
		/// </summary>
		private static readonly Func<ModelContext, StringListProperty> Factory = context => new StringListProperty(context);
	}

	internal class NodeListProperty : ListPropertyBase
	{
		public NodeListProperty(ModelContext context)
			: base("NodeList", context)
		{
		}

		protected override PropertyDefinition CreatePropertyDefinition()
		{
			// Node items are described by a ContainerElement rather than a plain
			// PropertyDefinition.
			ContainerElement definition = new ContainerElement("Node");
			definition.SetShowInGrid(false);
			return definition;
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new NodeListObject(this, name);
		}

		public static NodeListProperty Get(ModelContext context)
		{
			return context.GetOrCreate<NodeListProperty>(ModelContext.ModelKeys.NodeList, Factory);
		}

		private static readonly Func<ModelContext, NodeListProperty> Factory = context => new NodeListProperty(context);
	}

	internal class ObjectListProperty : ListPropertyBase
	{
		public ObjectListProperty(ModelContext context)
			: base("ObjectList", context)
		{
		}

		protected override PropertyDefinition CreatePropertyDefinition()
		{
			ObjectReferenceProperty definition = new ObjectReferenceProperty("Object");
			definition.SetShowInGrid(false);
			// Object lists are the only kind here that marks each item as required.
			definition.RequiredValue = true;
			return definition;
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new ObjectListObject(this, name);
		}

		public static ObjectListProperty Get(ModelContext context)
		{
			return context.GetOrCreate<ObjectListProperty>(ModelContext.ModelKeys.ObjectList, Factory);
		}

		private static readonly Func<ModelContext, ObjectListProperty> Factory = context => new ObjectListProperty(context);
	}

	internal class TransporterListProperty : ListPropertyBase
	{
		public TransporterListProperty(ModelContext context)
			: base("TransporterList", context)
		{
		}

		protected override PropertyDefinition CreatePropertyDefinition()
		{
			// Transporter items reuse the transporter property definition type under the item name
			// "Transporter".
			TransporterPropertyDefinition definition = new TransporterPropertyDefinition("Transporter");
			definition.SetShowInGrid(false);
			return definition;
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new TransporterListObject(this, name);
		}

		public static TransporterListProperty Get(ModelContext context)
		{
			return context.GetOrCreate<TransporterListProperty>(ModelContext.ModelKeys.TransporterList, Factory);
		}

		private static readonly Func<ModelContext, TransporterListProperty> Factory = context => new TransporterListProperty(context);
	}
}
