/*
 * Checks a value for uniqueness: CompileValue returns ValueResolver's error, or a formatted error
 * when another owner in the reference's dXK has an equal dXG, otherwise null.
 */
using System.Collections;
using System.Linq;
using Extensibility;
using Outflow;
using Rules;
using Dorvetec.Packaging;
using Attachment = App.Model.PropertyInstance;

namespace ParameterGrid
{
	internal class UniqueValueCheck : Attachment
	{
		public UniqueValueCheck(NameProperty property, ElementOwner owner) : base(property, owner)
		{
		}

		public override string CompileValue()
		{
			Be();
			n(dXC);
			string error = null;
			if (!ValueResolver.A(dXC, ref error))
			{
				return error;
			}
			ReferenceBase reference = aY().CPK;
			// Without a reference the duplicate check is skipped, and the owner from aY() is
			// excluded so a value never conflicts with itself.
			if (reference != null && ((IEnumerable)reference.dXK).Cast<ElementOwner>().Where(IsOtherOwner).Any(HasSameValue))
			{
				return string.Format(StringResources.kN(), dXG);
			}
			return null;
		}

		private bool IsOtherOwner(ElementOwner owner)
		{
			return !ReferenceEquals(owner, aY());
		}

		private bool HasSameValue(ElementOwner owner)
		{
			// String == compares by value, so two null values also count as duplicates.
			return owner[ax().COl].dXG == dXG;
		}
	}
}
