/*
 * Immutable row of an inventory review log. It holds a timestamp, material and site text, stock
 * quantities, optional spike demand, net flow and zone values, a recommended order quantity, and
 * per-record results of the model's inventory review expressions. Text fields are passed through
 * CsvEscaping with the conversion context when built, and the fuller constructor also evaluates
 * the expressions then. The owning log, set through SetOwner, supplies the start time for
 * TimeOffset and the route to the model for lookups by column name. WriteBinary serialises the
 * record, using flags for the optional values.
 */
using System;
using System.IO;
using GalteZa;
using Dorvetec.Utils;
using App.Elements;
using App.Experimentation;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.ResourceLocations;
using Csv;

namespace Logs
{
	using System;
	using System.ComponentModel;
	using System.Reflection;

	internal class InventoryRecord : GalteZa.IInventoryReviewRecord, GalteZa.IRuntimeLogRecord, IExpressionEvaluator<InventoryReviewExpression>
	{
		private readonly DateTime time;
		private readonly string materialName;
		private readonly string siteId;
		private readonly string siteName;
		private readonly double quantityInStock;
		private readonly double quantityOnOrder;
		private readonly double quantityBackordered;
		private readonly double quantityReserved;
		private readonly double inventoryPosition;
		private readonly double? qualifiedSpikeDemand;
		private readonly double? netFlowPosition;
		private readonly double? redZoneSize;
		private readonly double? yellowZoneSize;
		private readonly double? greenZoneSize;
		private readonly double recommendedOrderQuantity;
		/// <summary>
		/// The only mutable field; it is null until SetOwner runs, and TimeOffset returns 0 while
		/// it is.
		/// </summary>
		private InventoryReviewLog owner;

		public InventoryRecord(DateTime time, string materialName, string siteId, string siteName, double quantityInStock, double quantityOnOrder, double quantityBackordered, double quantityReserved, double inventoryPosition, double? qualifiedSpikeDemand, double? netFlowPosition, double? redZoneSize, double? yellowZoneSize, double? greenZoneSize, double recommendedOrderQuantity, ConversionContext context)
		{
			this.time = time;
			// The three text fields are stored as returned by CsvEscaping.A with the given
			// context, not as passed.
			this.materialName = CsvEscaping.A(materialName, context);
			this.siteId = CsvEscaping.A(siteId, context);
			this.siteName = CsvEscaping.A(siteName, context);
			this.quantityInStock = quantityInStock;
			this.quantityOnOrder = quantityOnOrder;
			this.quantityBackordered = quantityBackordered;
			this.quantityReserved = quantityReserved;
			this.inventoryPosition = inventoryPosition;
			this.qualifiedSpikeDemand = qualifiedSpikeDemand;
			this.netFlowPosition = netFlowPosition;
			this.redZoneSize = redZoneSize;
			this.yellowZoneSize = yellowZoneSize;
			this.greenZoneSize = greenZoneSize;
			this.recommendedOrderQuantity = recommendedOrderQuantity;
		}
		
		internal InventoryRecord(DateTime time, string materialName, string siteId, string siteName, double quantityInStock, double quantityOnOrder, double quantityBackordered, double quantityReserved, double inventoryPosition, double? qualifiedSpikeDemand, double? netFlowPosition, double? redZoneSize, double? yellowZoneSize, double? greenZoneSize, double recommendedOrderQuantity, InventoryReviewExpressions record, ObjectRunSpace sequence, ObjectRunSpace zone, ElementRunSpace nodeObject, ConversionContext context) : this(time, materialName, siteId, siteName, quantityInStock, quantityOnOrder, quantityBackordered, quantityReserved, inventoryPosition, qualifiedSpikeDemand, netFlowPosition, redZoneSize, yellowZoneSize, greenZoneSize, recommendedOrderQuantity, context)
		{
			// The parameter named record is the expression set; its expressions are evaluated
			// once, as start-time values, against the given sequence, zone and node objects, and
			// the results are kept in LogExpressions.
			LogExpressions.Evaluate(LogExpressionEvaluationType.StartTimeValue, record, sequence, null, zone, nodeObject, null);
		}

		internal void SetOwner(InventoryReviewLog localColumns)
		{
			this.owner = localColumns;
		}
		
		[DisplayName("Time")]
		[Obfuscation(Exclude = true)]
		public DateTime Time
		{
			get { return time; }
		}

		[DisplayName("Material")]
		[Obfuscation(Exclude = true)]
		public string MaterialName
		{
			get { return materialName; }
		}

		[DisplayName("Site Id")]
		[Obfuscation(Exclude = true)]
		public string SiteId
		{
			get { return siteId; }
		}

		[DisplayName("Site")]
		[Obfuscation(Exclude = true)]
		public string SiteName
		{
			get { return siteName; }
		}

		[DisplayName("Quantity In Stock")]
		[Obfuscation(Exclude = true)]
		public double QuantityInStock
		{
			get { return quantityInStock; }
		}

		[DisplayName("Quantity On Order")]
		[Obfuscation(Exclude = true)]
		public double QuantityOnOrder
		{
			get { return quantityOnOrder; }
		}

		[DisplayName("Quantity Backordered")]
		[Obfuscation(Exclude = true)]
		public double QuantityBackordered
		{
			get { return quantityBackordered; }
		}

		[System.ComponentModel.DisplayName("Quantity Reserved")]
		[Obfuscation(Exclude = true)]
		public double QuantityReserved
		{
			get { return quantityReserved; }
		}

		[DisplayName("Inventory Position")]
		[Obfuscation(Exclude = true)]
		public double InventoryPosition
		{
			get { return inventoryPosition; }
		}

		[DisplayName("Qualified Spike Demand")]
		[Obfuscation(Exclude = true)]
		public double? QualifiedSpikeDemand
		{
			get { return qualifiedSpikeDemand; }
		}

		[DisplayName("Net Flow Position")]
		[Obfuscation(Exclude = true)]
		public double? NetFlowPosition
		{
			get { return netFlowPosition; }
		}

		[DisplayName("Red Zone Size")]
		[Obfuscation(Exclude = true)]
		public double? RedZoneSize
		{
			get { return redZoneSize; }
		}

		[DisplayName("Yellow Zone Size")]
		[Obfuscation(Exclude = true)]
		public double? YellowZoneSize
		{
			get { return yellowZoneSize; }
		}

		[DisplayName("Green Zone Size")]
		[Obfuscation(Exclude = true)]
		public double? GreenZoneSize
		{
			get { return this.greenZoneSize; }
		}

		[DisplayName("Recommended Order Quantity")]
		[Obfuscation(Exclude = true)]
		public double RecommendedOrderQuantity
		{
			get { return recommendedOrderQuantity; }
		}

		[Dorvetec.Utils.ColumnOptions(Visible = false)]
		[Obfuscation(Exclude = true)]
		public double TimeOffset
		{
			get
			{
				// With an owner starting at 08:00 and a time of 09:30 this gives 1.5, and a record
				// before the start gives a negative offset; with no owner, or a start time left at
				// MinValue, it is 0.
				if (owner == null || owner.GetStartTime() == DateTime.MinValue)
					return 0;

				return (this.time - owner.GetStartTime()).TotalHours;
			}
		}


		/// <summary>
		/// Holds this record's expression results; Browsable(false) keeps it out of browsable
		/// property lists.
		/// </summary>
		[Browsable(false)]
		public LogExpressionResultStore<InventoryReviewExpression, InventoryReviewExpressions> LogExpressions { get; } = new LogExpressionResultStore<InventoryReviewExpression, InventoryReviewExpressions>();

		public object GetExpressionValue(InventoryReviewExpression logExpression, IUnitContext unitContext)
		{
			// Passes true as the third argument, as GetLogExpressionValue also does.
			return this.LogExpressions.GetValue(logExpression, unitContext, true);
		}

		object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
		{
			// A null name throws; an unknown name is not an error and yields null.
			if (columnName == null)
				throw new ArgumentNullException(nameof(columnName));
			
			// Case-insensitive name match over the model's inventory review expressions, reached
			// through the owner, so SetOwner must have been called first.
			var logExp = this.owner.GetOwner().GetFacilityModel().GetInventoryReviewExpressions().Find(l => string.Compare(l.GetName(), columnName, true) == 0);
			if (logExp == null)
				return null;
			
			return this.LogExpressions.GetValue(logExp, null, true);
		}

		internal void WriteBinary(System.IO.BinaryWriter writer, InventoryReviewExpressions values)
		{
			// Layout: marker 257 (Int32), time via DateTime.ToBinary, then material, site id and
			// site name as length-prefixed strings with null ids and names written empty, five
			// quantities as doubles, each nullable value, the recommended quantity, and the
			// expression results.
			writer.Write(257);

			writer.Write(time.ToBinary());

			writer.Write(materialName);
			writer.Write(siteId ?? string.Empty);
			writer.Write(siteName ?? string.Empty);
			
			writer.Write(this.quantityInStock);
			writer.Write(this.quantityOnOrder);
			writer.Write(quantityBackordered);
			writer.Write(quantityReserved);
			writer.Write(inventoryPosition);
			
			// Each nullable value is written as a one-byte flag, followed by its double only when
			// the flag is true, so a reader must read the flag first.
			writer.Write(qualifiedSpikeDemand.HasValue);
			if(qualifiedSpikeDemand.HasValue)
				writer.Write(qualifiedSpikeDemand.Value);
			
			writer.Write(netFlowPosition.HasValue);
			if(netFlowPosition.HasValue)
				writer.Write(netFlowPosition.Value);
			
			writer.Write(redZoneSize.HasValue);
			if(redZoneSize.HasValue)
				writer.Write(redZoneSize.Value);
			
			writer.Write(yellowZoneSize.HasValue);
			if(yellowZoneSize.HasValue)
				writer.Write(yellowZoneSize.Value);
			
			writer.Write(greenZoneSize.HasValue);
			if(greenZoneSize.HasValue)
				writer.Write(greenZoneSize.Value);
			
			writer.Write(recommendedOrderQuantity);
			
			// Expression results come last, written against the given expression list.
			LogExpressions.WriteBinary(writer,  values);
		}
	}
}
