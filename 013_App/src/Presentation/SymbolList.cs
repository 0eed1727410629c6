/*
 * Keeps an ordered list of symbol definitions for one model context. Changed is raised on every
 * add, move, remove or restore, and whenever a held symbol's graph reports a change. Remove
 * returns an ItemLocation that records the old index, which Restore uses to put the symbol back in
 * the same place. The list is written as a "Symbols" element of references, and reading goes back
 * through Add.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using App.Adapters;
using AgentPopulations;
using AgentStatistics;
using App.Model2;
using Displays;
using Parsing;

namespace Presentation
{
	internal sealed class SymbolList : ICollectionTracker<SymbolDefinition>, IDisposable
	{
		/// <summary>
		/// Passed to SymbolAdded handlers. Every call inside this class passes Default; only
		/// outside callers of Add can supply another value.
		/// </summary>
		public enum InsertOrigin
		{
			Default,
			Loaded,
			Created
		}

		public class SymbolEventArgs : EventArgs
		{
			private SymbolList.InsertOrigin kind;

			private SymbolDefinition symbol;

			public SymbolDefinition GetSymbol()
			{
				return this.symbol;
			}

			public InsertOrigin GetKind()
			{
				return this.kind;
			}

			public SymbolEventArgs(SymbolDefinition symbol, InsertOrigin insertType)
			{
				this.symbol = symbol;
				this.kind = insertType;
			}
		}

		/// <summary>
		/// List order gives the positions used by GetAt, Move and the indexes returned by Remove.
		/// </summary>
		private List<SymbolDefinition> symbols = new List<SymbolDefinition>();

		private readonly ModelContext context;

		public event EventHandler Changed;

		public event EventHandler<IndexValueEventArgs<SymbolDefinition>> Inserted;

		public event EventHandler<SymbolEventArgs> SymbolAdded;

		public event EventHandler<IndexedValueEventArgs<SymbolDefinition>> Moved;

		public event EventHandler<ValueEventArgs<SymbolDefinition>> Removed;

		private const string XmlElementName = "Symbols";

		public SymbolList(ModelContext context)
		{
			this.context = context;
		}

		private void OnChanged()
		{
			if (this.Changed != null)
			{
				this.Changed(this, EventArgs.Empty);
			}
		}

		public SymbolDefinition AddSymbol()
		{
			// Numbering starts at Count + 1 and counts up until the name is free. For example,
			// with Symbol1, Symbol2 and Symbol4 present, it tries 4, finds it taken, and uses
			// Symbol5.
			int num = this.symbols.Count + 1;
			SymbolDefinition symbol = new SymbolDefinition(this.context);
			while (this.symbols.Find((SymbolDefinition Symbol) => Symbol.Name == "Symbol" + num) != null)
			{
				num++;
			}
			symbol.Name = "Symbol" + num;
			this.Add(symbol, InsertOrigin.Default);
			return symbol;
		}

		public IEnumerable<SymbolDefinition> GetItems()
		{
			return this.symbols;
		}

		public SymbolDefinition Add(SymbolDefinition Symbol, InsertOrigin insertType)
		{
			// A symbol whose UniqueID is already present returns null without being added,
			// subscribed to or announced.
			if (this.FindByUniqueId(Symbol) != null)
			{
				return null;
			}
			this.symbols.Add(Symbol);
			((ChangeKind)Symbol.GetGraph()).A(new EventHandler<ChangeKind.GraphChangedEventArgs>(this.OnSymbolChanged));
			this.OnChanged();
			if (this.SymbolAdded != null)
			{
				this.SymbolAdded(this, new SymbolEventArgs(Symbol, insertType));
			}
			if (this.Inserted != null)
			{
				// For an append, Inserted gets -1 as the index, while Restore passes the real
				// position.
				this.Inserted(this, new IndexValueEventArgs<SymbolDefinition>(-1, Symbol));
			}
			return Symbol;
		}

		public SymbolDefinition FindByUniqueId(SymbolDefinition symbol)
		{
			return this.symbols.Find((SymbolDefinition item) => item.UniqueID == symbol.UniqueID);
		}

		public int Number
		{
			get
			{
				return this.symbols.Count;
			}
		}

		public SymbolDefinition GetAt(int index)
		{
			return this.symbols[index];
		}

		public void Move(SymbolDefinition Symbol, int index)
		{
			// The symbol is taken out before the insert, so index counts positions in the
			// shortened list. In a list of three, moving the first symbol to index 2 makes it
			// last. A symbol that is not in the list throws.
			if (!this.symbols.Remove(Symbol))
			{
				throw new InvalidOperationException();
			}
			this.symbols.Insert(index, Symbol);
			this.OnChanged();
			if (this.Moved != null)
			{
				this.Moved(this, new IndexedValueEventArgs<SymbolDefinition>(Symbol, index));
			}
		}

		public ItemLocation<SymbolDefinition> Remove(SymbolDefinition Symbol)
		{
			// The index is read before removal so that Restore can reinsert the symbol at the same
			// position.
			int index = this.symbols.IndexOf(Symbol);
			if (!this.symbols.Remove(Symbol))
			{
				throw new InvalidOperationException();
			}
			this.OnChanged();
			if (this.Removed != null)
			{
				this.Removed(this, new ValueEventArgs<SymbolDefinition>(Symbol));
			}
			return new ItemLocation<SymbolDefinition>(this, Symbol, index);
		}

		public void Restore(ItemLocation<SymbolDefinition> location)
		{
			// The location must come from this list, the symbol must not already be present, and
			// the saved index must still fit the current count.
			if (location.GetSource() != this)
			{
				throw new ArgumentException();
			}
			if (this.symbols.Contains(location.GetItem()))
			{
				throw new InvalidOperationException();
			}
			this.symbols.Insert(location.GetIndex(), location.GetItem());
			this.OnChanged();
			// Inserted is raised before SymbolAdded here, the reverse of the order used in Add.
			if (this.Inserted != null)
			{
				this.Inserted(this, new IndexValueEventArgs<SymbolDefinition>(location.GetIndex(), location.GetItem()));
			}
			if (this.SymbolAdded != null)
			{
				this.SymbolAdded(this, new SymbolEventArgs(location.GetItem(), InsertOrigin.Default));
			}
		}

		public void Dispose()
		{
			// Disposes every held symbol, but leaves them in the list.
			this.symbols.ForEach(delegate(SymbolDefinition Symbol)
			{
				Symbol.Dispose();
			});
		}

		internal void WriteXml(XmlWriter writer, ModelWriter modelWriter)
		{
			// An empty list writes nothing, not even an empty element.
			if (this.symbols != null && this.symbols.Count > 0)
			{
				writer.WriteStartElement(XmlElementName);
				this.symbols.ForEach(delegate(SymbolDefinition Symbol)
				{
					Symbol.WriteReference(writer, modelWriter);
				});
				writer.WriteEndElement();
			}
		}

		internal bool ReadXml(XmlReader reader, ModelReader modelReader)
		{
			// Each reference read is passed to Add, so symbols with duplicate UniqueIDs are
			// skipped and the usual events fire for each new symbol.
			return XmlHelper.A(reader, XmlElementName, null, (XmlReader childReader) => SymbolDefinition.ReadReference(reader, modelReader, null, delegate(SymbolDefinition s)
			{
				this.Add(s, InsertOrigin.Default);
			}));
		}

		/// <summary>
		/// Passes graph changes from any symbol added through Add on to this list's Changed event.
		/// </summary>
		private void OnSymbolChanged(object sender, ChangeKind.GraphChangedEventArgs item)
		{
			this.OnChanged();
		}
	}
}
