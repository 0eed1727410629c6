/*
 * Caches compiled expression evaluators. Each key combines the expression text with its scope, its
 * run space and three flags, and each entry holds the evaluator or the compile error. GetEntry and
 * SetEntry read and write the dictionary directly. ForEachEntry walks a copy of the entries and
 * hands one reusable CacheEntryUpdater, moved to each entry in turn, to a caller-supplied action.
 * Change notifications that reach that updater recompile or re-key the current entry, writing
 * straight into the shared dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Facility;
using App.Memory;
using Engine;
using PropertyGrid;
using ValueProviders;

namespace Constraints
{
	internal class ExpressionValueCache
	{
		private readonly FacilityModel model;

		private readonly Dictionary<CacheKey, CacheEntry> entries = new Dictionary<CacheKey, CacheEntry>();

		public ExpressionValueCache(FacilityModel model)
		{
			this.model = model;
		}

		private FacilityModel GetModel()
		{
			return model;
		}

		private Dictionary<CacheKey, CacheEntry> GetEntries()
		{
			return entries;
		}

		public void ForEachEntry(Action<IParentObjectListener> action)
		{
			// Iterating a copy lets the updater add and remove keys during the loop; changing a
			// dictionary under a live enumeration throws.
			List<KeyValuePair<CacheKey, CacheEntry>> snapshot = Enumerable.ToList<KeyValuePair<CacheKey, CacheEntry>>(this.GetEntries());
			// One updater serves every entry; it starts without an evaluator and is moved to each
			// entry before the action runs.
			CacheEntryUpdater updater = new CacheEntryUpdater(null, this.GetModel(), this.GetEntries());
			
			foreach (KeyValuePair<CacheKey, CacheEntry> keyValuePair in snapshot)
			{
				CacheKey key = keyValuePair.Key;
				CacheEntry entry = keyValuePair.Value;
				// Update and Refresh read the current key and entry, so all three must be set
				// before the action is called.
				updater.SetCurrentEvaluator(entry.GetValue());
				updater.SetCurrentKey(key);
				updater.SetCurrentEntry(entry);
				action(updater);
			}
		}


		public CacheEntry GetEntry(CacheKey key)
		{
			CacheEntry result;
			if (this.GetEntries().TryGetValue(key, out result))
			{
				return result;
			}
			// A miss returns CacheEntry.Empty rather than a null reference, and IsEmpty reports it
			// as empty.
			return CacheEntry.Empty;
		}

		public void SetEntry(CacheKey key, CacheEntry entry)
		{
			// Overwrites any entry already stored under an equal key.
			this.GetEntries()[key] = entry;
		}

		/// <summary>
		/// Two keys are equal only when all six fields match; the scope and run space use their
		/// default equality comparers.
		/// </summary>
		public readonly struct CacheKey
		{
			private readonly string expression;

			private readonly ReferenceStore scope;

			private readonly FacilityModel runSpace;

			private readonly bool isVolatile;

			private readonly bool isRowScoped;

			private readonly bool isGlobal;

			public CacheKey(string expression, ReferenceStore scope, FacilityModel runSpace, bool isVolatile, bool isRowScoped, bool isGlobal)
			{
				this.expression = expression;
				this.scope = scope;
				this.runSpace = runSpace;
				this.isVolatile = isVolatile;
				this.isRowScoped = isRowScoped;
				this.isGlobal = isGlobal;
			}

			public string Expression
			{
				
				get
				{
					return expression;
				}
			}

			public ReferenceStore GetScope()
			{
				return scope;
			}

			public FacilityModel GetRunSpace()
			{
				return runSpace;
			}

			public bool IsVolatile()
			{
				return isVolatile;
			}

			public bool IsRowScoped()
			{
				return isRowScoped;
			}

			public bool IsGlobal()
			{
				return isGlobal;
			}

			public override bool Equals(object obj)
			{
				if (obj is CacheKey)
				{
					CacheKey other = (CacheKey)obj;
					if (Expression == other.Expression && EqualityComparer<ReferenceStore>.Default.Equals(this.GetScope(), other.GetScope()) && EqualityComparer<FacilityModel>.Default.Equals(this.GetRunSpace(), other.GetRunSpace()) && this.IsVolatile() == other.IsVolatile() && this.IsRowScoped() == other.IsRowScoped())
					{
						return this.IsGlobal() == other.IsGlobal();
					}
				}
				return false;
			}

			public override int GetHashCode()
			{
				// Multiply-and-add over the same six fields that Equals compares, so equal keys
				// hash alike.
				return (((((unchecked(862977835 * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Expression)) * -1521134295 + EqualityComparer<ReferenceStore>.Default.GetHashCode(this.GetScope())) * -1521134295 + EqualityComparer<FacilityModel>.Default.GetHashCode(this.GetRunSpace())) * -1521134295 + this.IsVolatile().GetHashCode()) * -1521134295 + this.IsRowScoped().GetHashCode()) * -1521134295 + this.IsGlobal().GetHashCode();
			}

			/// <summary>
			/// The default key has a null expression, null scope, null run space and every flag
			/// false.
			/// </summary>
			public static readonly CacheKey Empty = default(CacheKey);
		}

		public readonly struct CacheEntry
		{
			private readonly IExpressionEvaluator value;

			private readonly string error;

			public CacheEntry(IExpressionEvaluator value, string error)
			{
				this.value = value;
				this.error = error;
			}

			public IExpressionEvaluator GetValue()
			{
				return value;
			}

			public string GetError()
			{
				return error;
			}

			/// <summary>
			/// Empty only when both the evaluator and the error are null, so an entry holding just
			/// an error is not empty.
			/// </summary>
			public bool IsEmpty()
			{
				return this.GetValue() == null && this.GetError() == null;
			}

			public static readonly CacheEntry Empty = new CacheEntry(null, null);
		}

		/// <summary>
		/// Receives change notifications for one cache entry at a time. The evaluator it tracks
		/// lives in the base class's referencedObject field.
		/// </summary>
		private class CacheEntryUpdater : ReferenceListenerFactory.ReferenceListenerBase
		{
			private readonly FacilityModel model;

			private readonly Dictionary<CacheKey, CacheEntry> entries;

			private CacheKey currentKey;

			private CacheEntry currentEntry;

			public CacheEntryUpdater(IExpressionEvaluator evaluator, FacilityModel model, Dictionary<CacheKey, CacheEntry> entries) : base(evaluator)
			{
				this.model = model;
				this.entries = entries;
			}

			private FacilityModel GetModel()
			{
				return model;
			}

			private Dictionary<CacheKey, CacheEntry> GetEntries()
			{
				return entries;
			}

			public CacheKey CurrentKey()
			{
				return currentKey;
			}

			public void SetCurrentKey(CacheKey key)
			{
				currentKey = key;
			}

			public CacheEntry CurrentEntry()
			{
				return currentEntry;
			}

			public void SetCurrentEntry(CacheEntry entry)
			{
				currentEntry = entry;
			}

			public IExpressionEvaluator CurrentEvaluator()
			{
				return referencedObject;
			}

			public void SetCurrentEvaluator(IExpressionEvaluator evaluator)
			{
				referencedObject = evaluator;
			}

			protected override void Update(ChangeKind kind)
			{
				// The default change kind and CmE both recompile the key's expression and store
				// the new evaluator or error under the same key.
				if (kind == default(ChangeKind) || kind == ChangeKind.CmE)
				{
					string error;
					IExpressionEvaluator evaluator = ExpressionCompiler.ParseAndCompile(this.CurrentKey().Expression, this.GetModel(), this.CurrentKey().GetScope(), this.CurrentKey().GetRunSpace(), this.CurrentKey().IsVolatile(), this.CurrentKey().IsRowScoped(), this.CurrentKey().IsGlobal(), out error);
					this.GetEntries()[this.CurrentKey()] = new CacheEntry(evaluator, error);
					return;
				}
				if (kind == ChangeKind.Cmd)
				{
					// Cmd re-keys the entry. The new key takes its text from the cached
					// evaluator's ToString and keeps the other five fields. The old key is removed
					// and the unchanged entry is stored under the new one. Any other kind is
					// ignored.
					CacheKey renamedKey = new CacheKey(this.CurrentEntry().GetValue().ToString(), this.CurrentKey().GetScope(), this.CurrentKey().GetRunSpace(), this.CurrentKey().IsVolatile(), this.CurrentKey().IsRowScoped(), this.CurrentKey().IsGlobal());
					this.GetEntries().Remove(this.CurrentKey());
					this.GetEntries()[renamedKey] = this.CurrentEntry();
				}
			}

			public override void Refresh(ReferenceKind kind)
			{
				// A Direct refresh recompiles only an entry that holds an error, an Indirect
				// refresh always recompiles, and any other kind does nothing.
				if (kind != ReferenceKind.Direct)
				{
					if (kind != ReferenceKind.Indirect)
					{
						return;
					}
				}
				else if (this.CurrentEntry().GetError() == null)
				{
					return;
				}
				string error;
				IExpressionEvaluator evaluator = ExpressionCompiler.ParseAndCompile(this.CurrentKey().Expression, this.GetModel(), this.CurrentKey().GetScope(), this.CurrentKey().GetRunSpace(), this.CurrentKey().IsVolatile(), this.CurrentKey().IsRowScoped(), this.CurrentKey().IsGlobal(), out error);
				this.GetEntries()[this.CurrentKey()] = new CacheEntry(evaluator, error);
			}
		}
	}
}
