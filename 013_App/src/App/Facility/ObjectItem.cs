/*
 * Defines a parameter grid item whose state inside each run space is an AccumulatedValue.
 */
using AgentStatistics;
using System.Runtime.CompilerServices;
using App.Elements;
using App.Properties;
using App.Support;
using App.Expressions2;
using App.Expressions3;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using App.Model;

namespace App.Facility
{
	internal class ObjectItem : ParameterGridItem
	{
		public ObjectItem(RateProperties A_0, StateValueList A_1) : base(A_0, A_1)
		{
		}

		public override StateRunSpace CreateStateRunSpace(ElementRunSpace A_0)
		{
			// Each call builds a new state bound to this item and the given run space; nothing is
			// cached between calls.
			return new AccumulatedValue(this, A_0);
		}
	}
}
