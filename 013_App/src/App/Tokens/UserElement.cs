/*
 * Element whose type comes from its UserElementDefinition: the definition's name gives the
 * readable type, its id gives the XML type, and each run wraps the element in a UserRunSpace.
 */
using Dorvetec;
using App.Elements;
using App.Facility;
using AddInRegistry;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace App.Tokens
{
	internal class UserElement : Element
	{
		protected override string ReadableXmlType
		{
			get
			{
				return (this.definition as UserElementDefinition).Name;
			}
		}

		protected override string XmlType
		{
			get
			{
				// The Guid text fixes the XML type, while the readable type follows the
				// definition's name.
				return (this.definition as UserElementDefinition).GetDefinitionId().ToString();
			}
		}

		public UserElement(UserElementDefinition definition, string name, DorvetecEnums.ElementScope scope) : base(definition, name, scope)
		{
		}

		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace experiment, SimulationRun planData)
		{
			return new UserRunSpace(experiment, planData, this);
		}

		public override int IconIndex
		{
			get
			{
				return 16;
			}
		}
	}
}
