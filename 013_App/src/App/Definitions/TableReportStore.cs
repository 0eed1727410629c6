/*
 * Keeps named table reports as raw byte blobs with source names, alongside per-report trait lists,
 * a presentation order and a selected name. It writes them to and reads them from an XML element
 * plus separate archive entries. The constructor wires two listeners on the facility model. A
 * table-list change drops the cached view factories. A callback passed to the facility model's A
 * rewrites reports whose source name is "Table." plus the old name. View factories are built
 * lazily from the current tables under the same "Table." keys, so a report's source name can build
 * a filtered or unfiltered view. The short-named members forward one to one to the named methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using App.Tables;
using Parsing;

namespace App.Definitions
{
	internal class TableReportStore
	{
		public TableReportStore(ExperimentRunner simModel)
		{
			runner = simModel;
			// GetViewFactories rebuilds the cleared cache on its next use.
			runner.GetFacilityModel().GetTables().ListChanged += delegate (object sender, ListChangedEventArgs e)
			{
				viewFactories = null;
			};

			// Fix table results after their tables are renamed.
			runner.GetFacilityModel().A(delegate (Table2 table, string oldName)
			{
				// Iterates a copy of the entries because reports is written inside the loop.
				foreach (var ringBufferRecord in reports.ToList())
				{
					// Only exact matches are rewritten, and their data bytes are kept. Example:
					// old name Orders and table name Sales turn "Table.Orders" into "Table.Sales".
					if (ringBufferRecord.Value.GetSourceName() == "Table." + oldName)
                    {
						reports[ringBufferRecord.Key] = new TableData(ringBufferRecord.Value.GetData(), "Table." + table.Name);
					}
				}
			});
		}

		public bool A(string name, TableData data, out TableData oldData) => ReplaceTable(name, data, out oldData);

		public bool A(string name, out TableData oldData) => RemoveTable(name, out oldData);

		public bool a(string name, out TableData data) => TryGetTable(name, out data);

		public void a(List<string> presentationOrder) => ApplyPresentationOrder(presentationOrder);

		public IEnumerable<string> a() => OrderedTableNames();

		public string[] A(string name) => GetTraits(name);

		public void A(string name, string[] value) => SetTraits(name, value);

		public string B() => GetSelectedName();

		public void a(string name) => SetSelectedName(name);

		public void A(EventHandler handler) => AddChangedHandler(handler);

		public object b(string name) => CreateTableView(name);

		public object C(string name) => CreateAlternateTableView(name);

		/// <summary>
		/// Stores data under the name whether or not an entry existed. Returns true with the
		/// previous entry in oldData when something was replaced, otherwise false with a default
		/// TableData. A null name throws from the dictionary.
		/// </summary>
		public bool ReplaceTable(string argNewName, TableData data, out TableData oldData)
		{
			oldData = default(TableData);
			var hadOldData = reports.TryGetValue(argNewName, out oldData);
			reports[argNewName] = data;
			return hadOldData;
		}

		/// <summary>
		/// Uses the same return convention as ReplaceTable. Traits and the dataPaths record for the
		/// name are left in place.
		/// </summary>
		public bool RemoveTable(string argOldName, out TableData oldData)
		{
			oldData = default(TableData);
			var hadOldData = reports.TryGetValue(argOldName, out oldData);
			reports.Remove(argOldName);
			return hadOldData;
		}

		/// <summary>
		/// Unlike ReplaceTable and RemoveTable, a null name returns false here instead of throwing.
		/// </summary>
		public bool TryGetTable(string name, out TableData data)
	    {
			data = default(TableData);
			if (name == null)
				return false;

			return reports.TryGetValue(name, out data);
		}

		private List<string> GetPresentationOrder() => presentationOrder;

		private void SetPresentationOrder(List<string> value) => presentationOrder = value;

		/// <summary>
		/// Null becomes an empty list, so OrderedTableNames can always call Intersect on the stored
		/// order.
		/// </summary>
		public void ApplyPresentationOrder(List<string> argPresentationOrder)
		{
			SetPresentationOrder(argPresentationOrder ?? (new List<string>()));
		}

		// Return the full list of available table report names ordered first by our
		// user defined presentation order. Table reports that do not yet have a presentation
		// position will be listed sequentially at the end in the order they are stored.
		public IEnumerable<string> OrderedTableNames()
        {
			var presentableRegistryNames = reports.Select(x => x.Key);
			// Intersect keeps the stored order and drops duplicates and names without a report.
			// Example: order [C, X, A] with reports {A, B, C} gives [C, A], then B is appended.
			// The appended tail is lazy and reads reports only when enumerated.
			var indicesOrderedByNamesList = this.GetPresentationOrder().Intersect(presentableRegistryNames).ToList();
			return indicesOrderedByNamesList.Concat(presentableRegistryNames.Except(indicesOrderedByNamesList));
        }

		/// <summary>
		/// Returns a copy so callers cannot change stored traits. Blank or unknown names give an
		/// empty array rather than null.
		/// </summary>
		public string[] GetTraits(string name)
		{
			if (!string.IsNullOrWhiteSpace(name))
            {
				string[] traits = null;
				if (traitsByName.TryGetValue(name, out traits))
                {
					return (string[])traits.Clone();
                }
            }
			return new string[0];
		}

		/// <summary>
		/// Blank names are ignored. A null or empty value deletes the entry, so GetTraits then
		/// returns an empty array. A non-empty array is copied before storing.
		/// </summary>
		public void SetTraits(string name, string[] value)
        {
			if (string.IsNullOrWhiteSpace(name))
				return;
			else if (value == null || value.Length == 0)
            {
				traitsByName.Remove(name);
            }
			else
            {
				traitsByName[name] = (string[])value.Clone();
            }
        }

        /// <summary>
        /// With nothing selected, falls back to the first ordered name, or null when there are no
        /// reports.
        /// </summary>
        public string GetSelectedName() => selectedName ?? this.OrderedTableNames().FirstOrDefault();

        /// <summary>
        /// The name is stored even if no report has it. The runner is then marked dirty and the
        /// model's Bi is called before changed handlers run.
        /// </summary>
        public void SetSelectedName(string argErrantName)
        {
            selectedName = argErrantName;

            if (runner != null)
            {
                runner.MarkDirty();
                if (runner.Model != null)
                    runner.Model.Bi();
            }

            RaiseChanged();
        }

        /// <summary>
        /// Lock-free add: combines with the current delegate and retries whenever another thread
        /// swapped changedHandlers in between.
        /// </summary>
        public void AddChangedHandler(EventHandler argHandler)
        {
            EventHandler eventHandler = changedHandlers;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, argHandler);
                eventHandler = System.Threading.Interlocked.CompareExchange(ref changedHandlers, value, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }

        /// <summary>
        /// Same retry loop as AddChangedHandler, removing the handler instead.
        /// </summary>
        public void RemoveChangedHandler(EventHandler argHandler)
        {
            EventHandler eventHandler = changedHandlers;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, argHandler);
                eventHandler = System.Threading.Interlocked.CompareExchange(ref changedHandlers, value, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }

        private void RaiseChanged()
        {
            if (changedHandlers != null)
            {
                // Handlers receive this store as sender and empty event args.
                changedHandlers(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the archive entry name recorded by ReadXml for a report. Reports added only
        /// through ReplaceTable have no record and give null. A null name throws from the
        /// dictionary.
        /// </summary>
        public string GetDataSourceName(string argMyNameForYou)
        {
	        string myResult = null;
            if (dataPaths.TryGetValue(argMyNameForYou, out myResult))
                return myResult;
            return null;
        }

		private const string ReportsElementName = "TableReports";
		private const string ReportElementName = "TableReport";

		private static class NameFilters
		{
	        /// <summary>
	        /// Used by WriteXml to keep only letters, digits and '_' in archive entry names.
	        /// </summary>
	        internal static bool IsNameChar(char argSelection)
	        {
		        if (char.IsLetterOrDigit(argSelection))
			        return true;
		        return argSelection == '_';
	        }
        }

		/// <summary>
		/// Nothing is written when there are no reports, so a selection, order or traits on their
		/// own are not saved. Otherwise it writes the selection and the comma-joined order. Each
		/// report then gets one element, and its bytes go to a separate archive entry under
		/// Data\TableReports that the element refers to by name.
		/// </summary>
		public void WriteXml(XmlWriter argPersistent, XmlWriteContext argSaver)
		{
			if (reports.Count > 0)
			{
				argPersistent.WriteStartElement(ReportsElementName);
				XmlHelper.B(argPersistent, "SelectedTableReport", selectedName);
				XmlHelper.B(argPersistent, "PresentationOrder", string.Join(",", this.GetPresentationOrder()));
				// Case-insensitive, so entry names that differ only by case are also made
				// distinct.
				var usedEntries = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				foreach (var TableReportData in reports)
				{
					argPersistent.WriteStartElement(ReportElementName);
					XmlHelper.B(argPersistent, "Name", TableReportData.Key);
					XmlHelper.B(argPersistent, "DataSourceName", TableReportData.Value.GetSourceName());
					// Only letters, digits and '_' survive, so "Run 1" and "Orders-A" give
					// "Run1_OrdersA". Names differing only in other characters get a numeric
					// suffix so each report keeps its own entry path.
					var DynamicFile = new string((string.Format("{0}_{1}", runner.Name, TableReportData.Key)).Where(NameFilters.IsNameChar).ToArray());
					var baseFile = DynamicFile;
					var suffix = 1;
					// Example: two reports that both filter to "Run1_A" give "Run1_A" and then
					// "Run1_A_2"; a third gives "Run1_A_3".
					while (!usedEntries.Add(DynamicFile))
					{
						DynamicFile = baseFile + "_" + (++suffix);
					}
					var tr = argSaver.GetArchive().CreateEntry("Data\\TableReports\\" + DynamicFile + ".xml");
					using (var strm = tr.OpenWriteStream())
					{
						strm.Write(TableReportData.Value.GetData(), 0, TableReportData.Value.GetData().Length);
					}
					// Stores the entry's own name, which ReadXml later opens and records in
					// dataPaths.
					XmlHelper.B(argPersistent, "Data", tr.Name);

					var myTraits = GetTraits(TableReportData.Key);
					if (myTraits != null && myTraits.Length > 0)
					{
						// ReadXml splits traits on commas, so a trait holding a comma comes back
						// as two.
						XmlHelper.B(argPersistent, "Traits", string.Join(",", myTraits));
					}

					argPersistent.WriteEndElement();
				}

				argPersistent.WriteEndElement();
			}
		}

		/// <summary>
		/// Mirrors WriteXml: the first callback reads the selection and order, the second reads
		/// each report entry. An entry whose archive stream is null still gets a dataPaths record
		/// but no report.
		/// </summary>
		public bool ReadXml(XmlReader argPersistent, LoadContext argLoader)
		{
			return XmlHelper.A(argPersistent, ReportsElementName, delegate (XmlReader argDataReader)
			{
				XmlHelper.A(argPersistent, "SelectedTableReport", argErrantName => selectedName = argErrantName);
				// An empty order string splits into one empty name, which OrderedTableNames drops
				// unless a report has that name.
				XmlHelper.A(argPersistent, "PresentationOrder", value => ApplyPresentationOrder(value.Split(',').ToList()));
			},
			delegate (XmlReader argEntriesReader)
			{
				return XmlHelper.A(argEntriesReader, ReportElementName, delegate (XmlReader argEntryReader)
				{
					string tableReportName = null;
					string tableReportType = null;
					string tableReportDataName = null;
					XmlHelper.A(argPersistent, "Name", value => tableReportName = value);
					XmlHelper.A(argPersistent, "DataSourceName", value => tableReportType = value);
					XmlHelper.A(argPersistent, "Data", value => tableReportDataName = value);

					// An entry without a Name element leaves tableReportName null, and this
					// assignment then throws.
					dataPaths[tableReportName] = tableReportDataName;

					using (var tableResultsSetStream = argLoader.GetArchive().OpenReadStream(tableReportDataName))
					{
						if (tableResultsSetStream != null)
						{
							// Copies the whole stream into memory so the bytes outlive the archive
							// stream closed by the using block.
							var ms = new MemoryStream();
							tableResultsSetStream.CopyTo(ms);
							reports[tableReportName] = new TableData(ms.ToArray(), tableReportType);
						}
					}

					XmlHelper.A(argPersistent, "Traits", value => SetTraits(tableReportName, value.Split(',')));
				}, null);
			});
		}

		/// <summary>
		/// Builds the cache from the current tables on first use, and again after each table-list
		/// change. Keys take the form "Table." plus the table name, matching report source names,
		/// and two tables with one name keep the later one. Each lambda captures its table, so a
		/// view is only created when requested.
		/// </summary>
		private Dictionary<string, Tuple<Func<object>, Func<object>>> GetViewFactories()
		{
			if (viewFactories == null)
			{
				viewFactories = new Dictionary<string, Tuple<Func<object>, Func<object>>>();
				foreach (var t in runner.GetFacilityModel().GetTables())
				{
					viewFactories["Table." + t.Name] = Tuple.Create(
						(Func<object>)(() => new Dorvetec.Containers.TableInnerJoinView(t, DefinitionVisibility.Filtered)),
						(Func<object>)(() => new Dorvetec.Containers.TableInnerJoinView(t, DefinitionVisibility.Unfiltered)));
				}
			}

			return viewFactories;
		}

		/// <summary>
		/// Returns the filtered view for the name, or null when no table has that key.
		/// </summary>
		public object CreateTableView(string name)
		{
			Tuple<Func<object>, Func<object>> builders = null;
			if (GetViewFactories().TryGetValue(name, out builders))
			{
				return builders.Item1();
			}

			return null;
		}

		/// <summary>
		/// Same lookup as CreateTableView, building the unfiltered view instead.
		/// </summary>
		public object CreateAlternateTableView(string name)
		{
			Tuple<Func<object>, Func<object>> builders = null;
			if (GetViewFactories().TryGetValue(name, out builders))
			{
				return builders.Item2();
			}

			return null;
		}

		private readonly ExperimentRunner runner;

		private string selectedName;

		private EventHandler changedHandlers;

		private readonly Dictionary<string, TableData> reports = new Dictionary<string, TableData>();
		/// <summary>
		/// Report name to archive entry name, filled only by ReadXml.
		/// </summary>
		private readonly Dictionary<string, string> dataPaths = new Dictionary<string, string>();
		/// <summary>
		/// Holds only non-empty copies, because SetTraits removes the entry instead of storing an
		/// empty array.
		/// </summary>
		private readonly Dictionary<string, string[]> traitsByName = new Dictionary<string, string[]>();

		// Table report names in the order they should be presented.
		private List<string> presentationOrder = new List<string>();

		private Dictionary<string, Tuple<Func<object>, Func<object>>> viewFactories;
	}
}
