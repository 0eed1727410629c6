/*
 * Turns one inventory review snapshot into an InventoryRecord and appends it to the shared review
 * log. The record is given this adder's expression set, so it evaluates those expressions against
 * the passed run-space objects as it is built. At simulation end nothing is done.
 */
using System;
using App.Elements;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using Csv;
using Logs;

namespace App.FunctionBases
{
	internal class InventoryRecordAdder : ISimulationEndListener
	{
		private readonly Logs.InventoryReviewLog log;
		private readonly Logs.InventoryReviewExpressions expressions;
		private readonly IUnitContext unitContext;

		public InventoryRecordAdder(Logs.InventoryReviewLog log, Logs.InventoryReviewExpressions expressions, IUnitContext unitContext)
		{
			this.log = log;
			this.expressions = expressions;
			this.unitContext = unitContext;
		}

		/// <summary>
		/// Every argument is passed through unchanged, and the nullable spike demand, net flow and
		/// zone values stay null in the record when absent.
		/// </summary>
		internal void AddRecord(ObjectRunSpace sequence, ObjectRunSpace zone, ElementRunSpace nodeObject, DateTime time, string materialName, string siteId, string siteName, double quantityInStock, double quantityOnOrder, double quantityBackordered, double quantityReserved, double inventoryPosition, double? qualifiedSpikeDemand, double? netFlowPosition, double? redZoneSize, double? yellowZoneSize, double? greenZoneSize, double recommendedOrderQuantity, ConversionContext context)
		{
			this.log.Add(new InventoryRecord(time, materialName, siteId, siteName, quantityInStock, quantityOnOrder, quantityBackordered, quantityReserved, inventoryPosition, qualifiedSpikeDemand, netFlowPosition, redZoneSize, yellowZoneSize, greenZoneSize, recommendedOrderQuantity, this.expressions, sequence, zone, nodeObject, context));
		}

		/// <summary>
		/// No end-of-run work is done and the result is always false.
		/// </summary>
		public bool NotifySimulationEnded(DateTime time, ConversionContext context)
		{
			return false;
		}
	}
}
