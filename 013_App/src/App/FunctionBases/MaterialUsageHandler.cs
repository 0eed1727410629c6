/*
 * Receives material usage events during a run and turns each one into a row of the material usage
 * log. The handler holds the log and the expression collection given at construction. RecordUsage
 * forwards every event argument, plus that collection, to the MaterialUsageRecord constructor,
 * which evaluates the expressions, and then appends the row. When the simulation ends it adds
 * nothing.
 */
using System;

using GalteZa;

using AgentModel;
using App.Elements;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.Inventory;
using App.Tokens;
using Csv;
using Logs;

namespace App.FunctionBases
{
	/// <summary>
	/// Adds the material usage rows to the Material Usage Log
	/// </summary>
	internal class MaterialUsageHandler : ISimulationEndListener
	{
		private readonly MaterialUsageLog m_log;
		private readonly MaterialUsageLogExpressionCollection m_existingRowMemory;
		private readonly IUnitContext m_externalRunspaceOfOwner;
		public MaterialUsageHandler(MaterialUsageLog log, MaterialUsageLogExpressionCollection existingRowMemory, IUnitContext externalRunspaceOfOwner)
		{
			m_log = log;
			m_existingRowMemory = existingRowMemory;
			m_externalRunspaceOfOwner = externalRunspaceOfOwner;
		}

		public void RecordUsage(ObjectRunSpace site, DateTime time, TokenRunSpace tokenRunSpace, ObjectRunSpace ownerObject, InventoryElementRunSpace materialDef, BreakpointRunSpace siteRunspace, ElementRunSpace runContext, string lotId, string entityId, string entityName, int taskId, string bomGroupName, string bomName, string componentId, double qty, double stockLevel, double lotStockLevel, ConversionContext stringCache)
		{
			// Each call adds exactly one row, and the row's expression results are already
			// computed when Add is called.
			m_log.Add(new MaterialUsageRecord(site, time, tokenRunSpace, ownerObject, materialDef, siteRunspace, runContext, lotId, entityId, entityName, taskId, bomGroupName, bomName, componentId, qty, stockLevel, lotStockLevel, m_existingRowMemory, stringCache));
		}

		public bool NotifySimulationEnded(DateTime endTime, ConversionContext stringCache)
		{
			return false;	// There is no final row to write for this log
		}
	}
}
