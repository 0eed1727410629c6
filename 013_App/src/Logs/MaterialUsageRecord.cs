/*
 * One material usage row: a set of read-only fixed fields plus a store of user expression results.
 * A row is built either at run time from run-space objects, which evaluates the material usage
 * expressions once, or from stored fields on load, which evaluates nothing and leaves the log to
 * attach the saved values. The owning log is set on insertion. It supplies the start time for
 * TimeOffset and the model for lookups by column name. Save writes the fixed fields in the order
 * MaterialUsageLog.Load reads them.
 */
using System;
using System.IO;
using System.ComponentModel;

using GalteZa;
using GalteZa.Extensions;

using AgentModel;
using App.Elements;
using App.Experimentation;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.Inventory;
using App.ResourceLocations;
using App.Tables;
using App.Tokens;
using Csv;

namespace Logs
{
	/// <summary>
	/// A row in <see cref="MaterialUsageLog"/>, which is a row for a material usage (additional resource usage).
	/// </summary>
	internal class MaterialUsageRecord : IMaterialUsageRecord, IRuntimeLogRecord, IExpressionEvaluator<MaterialUsageExpression>
	{
		private const int SER_VERSION = 257;

		private readonly DateTime m_dtime;
		private readonly string m_materialName;
		private readonly string m_lotId;
		private readonly string m_entityId;
		private readonly string m_entityName;
		private readonly string m_siteId;
		private readonly string m_siteName;
		private readonly int m_taskId;
		private readonly string m_bomGroupName;
		private readonly string m_bomName;
		private readonly string m_componentId;
		private readonly double m_qty;
		private readonly double m_lotStockLevel;
		private readonly double m_stockLevel;
		/// <summary>
		/// Set by MaterialUsageLog.InsertItem; null until the row is added to a log.
		/// </summary>
		private MaterialUsageLog m_ownerLog = null;
		/// <summary>
		/// Per-row results of the material usage expressions. They are filled by Evaluate at run
		/// time or by SetResult on load, and Save writes them after the fixed fields.
		/// </summary>
		private readonly LogExpressionResultStore<MaterialUsageExpression, MaterialUsageLogExpressionCollection> m_rb = new LogExpressionResultStore<MaterialUsageExpression, MaterialUsageLogExpressionCollection>();

		public MaterialUsageRecord(DateTime dtime, string materialName, string lotId, string entityId, string entityName, string siteId, string siteName, int taskId, string bomGroupName, string bomName, string componentId, double qty, double stockLevel, double lotStockLevel
									 , ConversionContext stringCache)
		{
			m_dtime = dtime;
			// Each string goes through CsvEscaping.Intern with the caller's ConversionContext, so
			// rows built with the same context share its cache.
			m_materialName = CsvEscaping.Intern(materialName, stringCache);
			m_lotId = CsvEscaping.Intern(lotId, stringCache);
			m_entityId = CsvEscaping.Intern(entityId, stringCache);
			m_entityName = CsvEscaping.Intern(entityName, stringCache);
			// Only site id and site name are forced to non-null, so a usage with no site stores
			// empty strings there.
			m_siteId = CsvEscaping.Intern(siteId, stringCache) ?? string.Empty;
			m_siteName = CsvEscaping.Intern(siteName, stringCache) ?? string.Empty;
			m_taskId = taskId;
			m_bomGroupName = CsvEscaping.Intern(bomGroupName, stringCache);
			m_bomName = CsvEscaping.Intern(bomName, stringCache);
			m_componentId = CsvEscaping.Intern(componentId, stringCache);
			m_qty = qty;
			m_stockLevel = stockLevel;
			m_lotStockLevel = lotStockLevel;
		}

		internal MaterialUsageRecord(ObjectRunSpace site, DateTime time, TokenRunSpace tokenRunSpace, ObjectRunSpace associatedObject, InventoryElementRunSpace materialRef, BreakpointRunSpace siteObjectRunSpace, ElementRunSpace runContext, string lotId, string entityId, string entityName, int taskId, string bomGroupName, string bomName, string componentId, double qty, double stockLevel, double lotStockLevel, MaterialUsageLogExpressionCollection expressions, ConversionContext stringCache)
			: this(time, materialRef.HierarchicalName, lotId, entityId, entityName, siteObjectRunSpace?.HierarchicalName, ((ElementRunSpace)siteObjectRunSpace)?.GetHierarchicalDisplayName(), taskId, bomGroupName, bomName, componentId, qty, stockLevel, lotStockLevel, stringCache)
		{
			// The proxy comes from the run space's pool for the site, material, calling object and
			// token table rows, and is disposed when the using block ends after evaluation.
			using (ElementRunSpaceProxy workspace = ((ElementRunSpace)site).GetRunSpaceContext().GetProxyPool().Acquire((ObjectRunSpace)siteObjectRunSpace, materialRef, site, tokenRunSpace?.TableRows))
			{
				// When the run-space context cannot evaluate, runContext is cleared before
				// Evaluate is called.
				if (((ElementRunSpace)site)?.GetRunSpaceContext().CanEvaluate() == false) runContext = null;
				// Expressions are evaluated once, as StartTimeValue, when the row is created.
				m_rb.Evaluate(LogExpressionEvaluationType.StartTimeValue, expressions, site, null, associatedObject, workspace, runContext);
			}
		}

		internal void SetLog(MaterialUsageLog ownerLog)
		{
			m_ownerLog = ownerLog;
		}

		[DisplayName("Time"), System.Reflection.Obfuscation(Exclude = true)]
		public DateTime Time { get { return m_dtime; } }

		[DisplayName("Material"), System.Reflection.Obfuscation(Exclude = true)]
		public string MaterialName { get { return m_materialName; } }

		[DisplayName("Lot Id"), System.Reflection.Obfuscation(Exclude = true)]
		public string LotId { get { return m_lotId; } }

		[DisplayName("Entity Id"), System.Reflection.Obfuscation(Exclude = true)]
		public string EntityId { get { return m_entityId; } }

		[DisplayName("Entity"), System.Reflection.Obfuscation(Exclude = true)]
		public string EntityName { get { return m_entityName; } }

		[DisplayName("Site Id"), System.Reflection.Obfuscation(Exclude = true)]
		public string SiteId { get { return m_siteId; } }

		[DisplayName("Site"), System.Reflection.Obfuscation(Exclude = true)]
		public string SiteName { get { return m_siteName; } }

		[DisplayName("Task Id"), System.Reflection.Obfuscation(Exclude = true)]
		public int TaskId { get { return m_taskId; } }

		[DisplayName("BOM Group"), System.Reflection.Obfuscation(Exclude = true)]
		public string BOMGroupName { get { return m_bomGroupName; } }

		[DisplayName("BOM"), System.Reflection.Obfuscation(Exclude = true)]
		public string BOMName { get { return m_bomName; } }

		[DisplayName("Component Id"), System.Reflection.Obfuscation(Exclude = true)]
		public string ComponentId { get { return m_componentId; } }

		[DisplayName("Quantity"), System.Reflection.Obfuscation(Exclude = true)]
		public double Quantity { get { return m_qty; } }

		[DisplayName("Stock Level"), System.Reflection.Obfuscation(Exclude = true)]
		public double StockLevel { get { return m_stockLevel; } }

		[DisplayName("Lot Stock Level"), System.Reflection.Obfuscation(Exclude = true)]
		public double LotStockLevel { get { return m_lotStockLevel; } }

		[Dorvetec.Utils.ColumnOptions(Visible = false), System.Reflection.Obfuscation(Exclude = true)]
		public double TimeOffset
		{
			get
			{
				// Gives hours from the log's start, or 0 when the row has no log or the start time
				// is unset. Example: start 08:00 and row time 09:30 give 1.5.
				if (m_ownerLog == null || m_ownerLog.GetStartTime() == DateTime.MinValue)
					return 0;
				return (m_dtime - m_ownerLog.GetStartTime()).TotalHours;
			}
		}

		[Browsable(false)]
		public LogExpressionResultStore<MaterialUsageExpression, MaterialUsageLogExpressionCollection> ExpressionValues { get { return m_rb; } }

		public object GetExpressionValue(MaterialUsageExpression le, IUnitContext runSpace)
		{
			return m_rb.GetValue(le, runSpace, true);
		}

		// Generic accessors
		object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
		{
			if (columnName == null) throw new ArgumentNullException("columnName");
			// Matches the name case-insensitively against the model's material usage expressions;
			// the row must already be in a log. An unknown column yields null rather than an
			// exception.
			var le = m_ownerLog.GetOwner().GetFacilityModel().GetMaterialUsageLogExpressions().Find(l => string.Compare(l.GetName(), columnName, true) == 0);
			return le == null ? null : m_rb.GetValue(le, null, true);
		}

		#region Serialization

		internal void Save(BinaryWriter w, MaterialUsageLogExpressionCollection cellCollection)
		{
			// Null strings are written as empty strings, so a reloaded row holds "" where the
			// saved row had null. The order, including stock level before lot stock level, matches
			// the record factory in MaterialUsageLog.Load.
			w.Write(SER_VERSION);
			w.Write(m_dtime.ToBinary());
			w.Write(m_materialName ?? string.Empty);
			w.Write(m_lotId ?? string.Empty);
			w.Write(m_entityId ?? string.Empty);
			w.Write(m_entityName ?? string.Empty);
			w.Write(m_siteId ?? string.Empty);
			w.Write(m_siteName ?? string.Empty);
			w.Write(m_taskId);
			w.Write(m_bomGroupName ?? string.Empty);
			w.Write(m_bomName ?? string.Empty);
			w.Write(m_componentId ?? string.Empty);
			w.Write(m_qty);
			w.Write(m_stockLevel);
			w.Write(m_lotStockLevel);
			// Expression results come last and are written against the collection passed in.
			m_rb.WriteBinary(w, cellCollection);
		}

		#endregion	// Serialization
	}
}
