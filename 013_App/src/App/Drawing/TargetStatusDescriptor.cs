/*
 * A read-only Status column for one target, named after the target plus a status hint. GetValue
 * returns the PlanStatus of the first target value carrying the target's name, or null if there is
 * none.
 */
using System;
using System.Linq;
using BrideLin.DTO;

namespace App.Drawing
{
	internal class TargetStatusDescriptor : global::App.Adapters.TableTargetPlan
	{
		public TargetStatusDescriptor(BrideLin.DTO.TableTargetSchemaDTO aa) : base(aa, aa.Name + Csv.ColumnNameParser.StatusHint) { }

		public override string DisplayName => "Status";
		public override Type PropertyType => typeof(string);
		public override object GetValue(object aa) => ((BrideLin.DTO.TableRowDataDTO)aa)?.TargetValues?.FirstOrDefault(this.IsThisTarget)?.PlanStatus;
		private bool IsThisTarget(BrideLin.DTO.TableRowDataTargetValueDTO aa) => aa.Name == this.GetTargetSchema().Name;
	}
}
