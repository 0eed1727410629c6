using System;
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using App.Storage;
using App.Tables;
using Dorvetec.DorvetecEnums;

namespace Containers
{
	/// <summary>
	/// The graphical user interface is used to create an instance of
	/// a step that gets placed into a step table.
	/// </summary>
	internal class UnSetRowTable : TypedStep<UnSetRowTable>
	{
		/// <summary>
		/// The default constructor.
		/// </summary>
		public UnSetRowTable(ModelContext model) : base("UnSetRow", model, default((string, string, string)?))
		{
			// Builds the step's property definitions. The order of the Bw().Add calls sets the
			// order the properties are registered in.
			n(ResourceStrings.alQ());
			EnumPropertyDefinition tableType = new EnumPropertyDefinition("TableType", typeof(UnSetRowTableType))
				{ DisplayName = ResourceStrings.axt(), Description = ResourceStrings.axT(), CategoryName = ResourceStrings.cs(), DefaultString = UnSetRowTableType.NA.ToString() };
			RepeatingPropertyDefinition tableNames = new RepeatingPropertyDefinition("TableNames", this)
				{ DisplayName = ResourceStrings.axs(), Description = ResourceStrings.axS(), CategoryName = ResourceStrings.cs() };
			// TableNames is tied to TableType, and the argument to d is passed along with that
			// link.
			tableNames.HXa = tableType;
			tableNames.d(1d);
			tableNames.RequiredValue = false;
			TableProperty tableName = new TableProperty("TableName")
				{ DisplayName = ResourceStrings.axr(), Description = ResourceStrings.axR(), CategoryName = ResourceStrings.cs(), DefaultString = string.Empty, RequiredValue = false };
			// TableName is the single column of each TableNames row.
			tableNames.ChildDefinitions.Add(tableName);
			// The default string comes from SetTableObjectType.AssociatedObject, while the property's enum
			// type is UnSetRowObjectType. The two names must stay in step for the default to
			// parse.
			EnumPropertyDefinition objectType = new EnumPropertyDefinition("ObjectType", typeof(UnSetRowObjectType))
				{ DisplayName = ResourceStrings.axq(), Description = ResourceStrings.axQ(), CategoryName = ResourceStrings.cP(), DefaultString = SetTableObjectType.AssociatedObject.ToString() };
			ElementReferenceProperty objectOrElement = new ElementReferenceProperty("ObjectOrElement")
				{ DisplayName = ResourceStrings.axp(), Description = ResourceStrings.axP(), CategoryName = ResourceStrings.cP(), DefaultString = string.Empty, RequiredValue = false };
			// ObjectOrElement is tied to ObjectType in the same way, with 3 passed to d.
			objectOrElement.HXa = objectType;
			objectOrElement.d(3d);
			ExpressionPropertyDefinition unSetRowCondition = new ExpressionPropertyDefinition("UnSetRowCondition")
				{ DisplayName = ResourceStrings.axu(), Description = ResourceStrings.axU(), CategoryName = ResourceStrings.cP(), DefaultString = string.Empty, RequiredValue = false };
			Bw().Add(tableType);
			Bw().Add(tableNames);
			Bw().Add(objectType);
			Bw().Add(objectOrElement);
			Bw().Add(unSetRowCondition);
		}

		/// <summary>
		/// Override to create an instance of the step when the user drops the
		/// step onto a step table.
		/// </summary>
		/// <param name="name">The name to assign to the step.</param>
		/// <returns></returns>
		public override ObjectInstance CreateInstance(string name)
		{
			// The new instance receives HXo together with the given name.
			return new UnSetRowInstance(name, HXo);
		}
	}
}
