/*
 * Finds the first property grid context whose Name matches by NameComparer.AreEqual, or null when
 * none does.
 */
using System.Collections.Generic;
using App.Model;
using Csv;

namespace AgentStatistics
{
	internal class NamedItemList : List<PropertyGridContext>
	{
		public PropertyGridContext FindByName(string name)
		{
			foreach (PropertyGridContext item in this)
			{
				if (NameComparer.AreEqual(name, item.Name))
				{
					return item;
				}
			}
			return null;
		}

		public void AddItem(PropertyGridContext item)
		{
		}
	}
}
