using AddInRegistry;
using App.Containers;
using App.Elements;
using App.Memory;
using App.Model;
using AutoCompleteProviders;
using Dorvetec;
using GalteZa;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Timeline;

namespace App.Facility
{
	internal partial class FacilityModel : ElementDefinitionBase, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, GalteZa.Extensions.IGenericQuery
	{
		private sealed partial class EmptyTokenEnumerator : IEnumerable<AutoCompleteChoice>, IEnumerable, IEnumerator<AutoCompleteChoice>, IDisposable, IEnumerator
		{
			/// <summary>
			/// Yields the built-in namespace suggestions, nine in all, in this fixed order. Each
			/// case sets state to -1 before building its choice, so an exception leaves the
			/// enumerator finished instead of repeating that step.
			/// </summary>
			bool IEnumerator.MoveNext()
			{
				switch (this.state)
				{
				default:
					return false;
				case 0:
					this.state = -1;
					this.current = CreateChoice(NamespaceProvider.GetInstance().GetName(), 4, NamespaceProvider.GetInstance().GetDescription());
					this.state = 1;
					return true;
				case 1:
					this.state = -1;
					this.current = CreateChoice(NamespaceObject.GetInstance().GetName(), 3, NamespaceObject.GetInstance().GetDescription());
					this.state = 2;
					return true;
				case 2:
					this.state = -1;
					this.current = CreateChoice(KeywordProvider.GetInstance().GetName(), 17, KeywordProvider.GetInstance().GetDescription());
					this.state = 3;
					return true;
				case 3:
					this.state = -1;
					this.current = CreateChoice(EnumProvider.GetInstance().GetName(), 15, EnumProvider.GetInstance().GetDescription());
					this.state = 4;
					return true;
				case 4:
					this.state = -1;
					this.current = CreateChoice(FunctionProvider.GetInstance().GetName(), 11, FunctionProvider.GetInstance().GetDescription());
					this.state = 5;
					return true;
				case 5:
					this.state = -1;
					this.current = CreateChoice(SymbolProvider.GetInstance().GetName(), 20, SymbolProvider.GetInstance().GetDescription());
					this.state = 6;
					return true;
				case 6:
					this.state = -1;
					this.current = CreateChoice(LocationProvider.GetInstance().GetName(), 51, LocationProvider.GetInstance().GetDescription());
					this.state = 7;
					return true;
				case 7:
					this.state = -1;
					this.current = CreateChoice(RequirementProvider.GetInstance().GetName(), 53, RequirementProvider.GetInstance().GetDescription());
					this.state = 8;
					return true;
				case 8:
					this.state = -1;
					this.current = CreateChoice(ModelObjectReference.GetName(), 18, ModelObjectReference.GetDescription());
					this.state = 9;
					return true;
				case 9:
					this.state = -1;
					return false;
				}
			}

			/// <summary>
			/// Every choice is marked as a built-in namespace. The index argument is passed through
			/// unchanged, with no range check here.
			/// </summary>
			private static AutoCompleteChoice CreateChoice(string name, int index, string description)
			{
				AutoCompleteChoice choice = new AutoCompleteChoice(name, AutoCompleteChoiceType.Namespace, index, description, null);
				choice.SetBuiltIn(true);
				return choice;
			}

			AutoCompleteChoice IEnumerator<AutoCompleteChoice>.Current
			{
				[DebuggerHidden]
				get
				{
					return this.current;
				}
			}

			/// <summary>
			/// Resetting is not supported; call GetEnumerator again to restart.
			/// </summary>
			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return this.current;
				}
			}

			[DebuggerHidden]
			IEnumerator<AutoCompleteChoice> IEnumerable<AutoCompleteChoice>.GetEnumerator()
			{
				EmptyTokenEnumerator result;
				// The instance returns itself only on its first GetEnumerator call (state -2) on
				// the creating thread. Any other call gets a fresh copy starting at state 0, so
				// concurrent or repeated loops never share a position.
				if (this.state == -2 && this.threadId == System.Environment.CurrentManagedThreadId)
				{
					this.state = 0;
					result = this;
				}
				else
				{
					result = new EmptyTokenEnumerator(0);
				}
				return result;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<AutoCompleteChoice>)this).GetEnumerator();
			}
		}

		/// <summary>
		/// The built-in function namespaces offered as auto-complete choices.
		/// </summary>
		public static IEnumerable<AutoCompleteChoice> GetStandardChoices()
		{
			return new EmptyTokenEnumerator(-2);
		}

		/// <summary>
		/// The keywords of the expression language: its named numbers (Infinity, NaN, True, False),
		/// which the expression parser reads as numbers. The reference guide lists them as its
		/// Keywords.
		/// </summary>
		public static IEnumerable<AutoCompleteChoice> GetObjectChoices()
		{
			return new List<AutoCompleteChoice>
			{
				CreateKeywordChoice("Infinity", AddInContexts.ResourceStrings.InfinityKeywordDescription()),
				CreateKeywordChoice("NaN", AddInContexts.ResourceStrings.NaNKeywordDescription()),
				CreateKeywordChoice("True", AddInContexts.ResourceStrings.TrueKeywordDescription()),
				CreateKeywordChoice("False", AddInContexts.ResourceStrings.FalseKeywordDescription()),
			};
		}

		/// <summary>
		/// The built-in name the model resolves (GetAutoCompleteObject) that neither the keywords nor
		/// the built-in namespaces list: ParentObject, whose members are the parent object's.
		/// </summary>
		public static IEnumerable<AutoCompleteChoice> GetTokenChoices()
		{
			AutoCompleteChoice parentObject = CreateKeywordChoice(ParentObjectProvider.GetName(), ParentObjectProvider.GetDescription());
			parentObject.SetHasMembers(true);
			return new List<AutoCompleteChoice> { parentObject };
		}

		private static AutoCompleteChoice CreateKeywordChoice(string name, string description)
		{
			AutoCompleteChoice choice = new AutoCompleteChoice(name, AutoCompleteChoiceType.Keyword, 33, description, null);
			choice.SetBuiltIn(true);
			return choice;
		}

		/// <summary>
		/// The facility models of the other runners in this model's runtime model.
		/// </summary>
		public IEnumerable<FacilityModel> EnumerateChildModels()
		{
			ContainingFacilityEnumerator models = new ContainingFacilityEnumerator(-2);
			models.source = this;
			return models;
		}

		/// <summary>
		/// Yields the facility models of the other runners in the owner's runtime model. The list
		/// enumerator is live in state -3 (stepping) and state 1 (suspended after a yield).
		/// </summary>
		private sealed class ContainingFacilityEnumerator : IEnumerable<FacilityModel>, IEnumerable, IEnumerator<FacilityModel>, IDisposable, IEnumerator
		{
			private int state;

			private FacilityModel current;

			private int initialThreadId;

			public FacilityModel source;

			private List<ExperimentRunner>.Enumerator enumerator;

			[DebuggerHidden]
			public ContainingFacilityEnumerator(int initialState)
			{
				this.state = initialState;
				this.initialThreadId = System.Environment.CurrentManagedThreadId;
			}

			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				int num = this.state;
				// Only states -3 and 1 hold a live list enumerator that needs disposing; every
				// path ends in state -2.
				if (num == -3 || num == 1)
				{
					try
					{
					}
					finally
					{
						this.DisposeEnumerator();
					}
				}
				this.enumerator = default(List<ExperimentRunner>.Enumerator);
				this.state = -2;
			}

			bool IEnumerator.MoveNext()
			{
				// When MoveNext leaves through an exception, completed stays false and the finally
				// block disposes the enumerator.
				bool completed = false;
				try
				{
					FacilityModel owner = this.source;
					switch (this.state)
					{
					case 0:
						this.state = -1;
						// With no runtime or no runtime model, the sequence is empty rather than
						// throwing.
						if (owner.Runtime == null || owner.Runtime.Model == null)
						{
							completed = true;
							return false;
						}
						this.enumerator = owner.Runtime.Model.Runners.GetEnumerator();
						this.state = -3;
						break;
					case 1:
						this.state = -3;
						break;
					default:
						completed = true;
						return false;
					}
					// List enumeration throws if Runners is changed between yields, so the runner
					// list must not be edited while this sequence is consumed.
					while (this.enumerator.MoveNext())
					{
						ExperimentRunner runner = this.enumerator.Current;
						// Skips the owner's own runner while it still holds this owner, and any
						// runner without a facility model.
						if ((runner == owner.Runtime && owner.Runtime.GetFacilityModel() == owner) || runner.GetFacilityModel() == null)
						{
							continue;
						}
						this.current = runner.GetFacilityModel();
						this.state = 1;
						completed = true;
						return true;
					}
					this.DisposeEnumerator();
					this.enumerator = default(List<ExperimentRunner>.Enumerator);
					completed = true;
					return false;
				}
				finally
				{
					if (!completed)
					{
						((IDisposable)this).Dispose();
					}
				}
			}

			private void DisposeEnumerator()
			{
				this.state = -1;
				this.enumerator.Dispose();
			}

			FacilityModel IEnumerator<FacilityModel>.Current
			{
				[DebuggerHidden]
				get
				{
					return this.current;
				}
			}

			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return this.current;
				}
			}

			[DebuggerHidden]
			IEnumerator<FacilityModel> IEnumerable<FacilityModel>.GetEnumerator()
			{
				ContainingFacilityEnumerator result;
				if (this.state == -2 && this.initialThreadId == System.Environment.CurrentManagedThreadId)
				{
					this.state = 0;
					result = this;
				}
				else
				{
					// A fresh instance has to copy source, because MoveNext reads the owner only
					// from that field.
					result = new ContainingFacilityEnumerator(0);
					result.source = this.source;
				}
				return result;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<FacilityModel>)this).GetEnumerator();
			}
		}

		/// <summary>
		/// Flags can be combined with bitwise OR. Everything is 255, which sets the four named bits
		/// and the four bits above them.
		/// </summary>
		[Flags]
		public enum ChangeKind
		{
			None = 0,
			Primary = 1,
			Secondary = 2,
			Tertiary = 4,
			Quaternary = 8,
			Everything = 255,
			// The four named bits under the names ApplyUpdate tests them by. No caller names
			// Primary..Quaternary, so only their being four distinct bits counts, each bumping its
			// own pending count.
			Definitions = Primary,
			Objects = Secondary,
			Properties = Tertiary,
			Tables = Quaternary,
			// What the model holds: its definitions and its objects (inserted, removed, moved,
			// renamed). Callers send Modified and glt at the same points (an owned item added or
			// removed, a parameter or matrix changed) as Structure.
			Structure = Definitions | Objects,
			Modified = Structure,
			glt = Structure,
			// The model's own name, description and settings: callers send glR where the same
			// setters elsewhere send Properties.
			glR = Properties,
			Renamed = Properties,
			Settings = Properties,
			// Frozen, visibility, locked and enabled report more than Modified: what others see of
			// the library, and the library's own properties.
			LibraryChanged = Modified | Properties,
			// Content of a work schedule, a function table or a resource's dependency list.
			WorkSchedules = Definitions,
			FunctionTables = Definitions,
			UsedReferences = Definitions,
			AnyReferences = Definitions,
			// A cleared run changes nothing the model holds; a full rebuild counts every kind.
			RunCleared = None,
			FullRebuild = Everything,
			// New data the recorders of a planning run report at its end (SimulationRun): the
			// first of the bits above the four named ones, so it aliases none of them.
			gls = 16
		}

		public delegate TItem ItemSelector<TItem, TList>(TList list, int index);

		public delegate void ItemRemover<TList>(TList list, int startIndex, int count);

		public struct MatchResult<TItem, TValue>
		{
			public TValue Value;

			public IList<TItem> Items;

			// The nested pair of lists under the matched items that are to be aligned next; a
			// null Left means there is nothing nested.
			public TValue Left;

			public TValue Right;
		}

		public delegate bool ItemFilter<T>(T item);

		private enum ValueCaptureMode
		{
			// Values are recorded for restoring a removed element.
			Removal = 1
		}

		public enum ElementAddMode
		{
			Disabled,
			Enabled,
			// Mode 0 under the name AddElement passes.
			gMD = Disabled
		}

		public interface ElementHandle
		{
			void DoneWithObjects();
		}

		private enum ListenerScope
		{
			// Every listener, whether this model owns the item or takes it from its base.
			IncludingInherited,
			// Only the items this model owns.
			OwnedOnly,
			// The same default scope under the names the other pieces call it.
			All = IncludingInherited,
			Derived = IncludingInherited,
			Generic = IncludingInherited
		}

		public enum ReadContext
		{
			Hidden,
			Visible
		}

		private static class UpdateFilters
		{
			public static Func<PropertyDefinitionSet, bool> Filter;
		}

		public struct ResolvedInterfaceProcess
		{
			public ProcessElement Process;

			// True when the process was made as an override for this call.
			public bool CreatedOverride;

			public bool IsNew => CreatedOverride;
		}

		private enum UpdateState
		{
			// No update pass is running.
			Idle,
			// An update pass is running.
			Running,
			// Another pass was asked for while one was running.
			Pending,
			// A forced pass was asked for while one was running.
			PendingForced
		}

		public delegate int CountSelector<TList>(TList list);

		public delegate void ItemInserter<TItem, TList>(TList list, int index, TItem item);

		public delegate void ItemTruncator<TList>(TList list, int length);

		/// <summary>
		/// Compares a source item with a target item, each with its own state object. It returns a
		/// value together with a list of items.
		/// </summary>
		public delegate MatchResult<TItem, TValue> ItemMatcher<TItem, TValue>(TItem source, object sourceState, TItem target, object targetState);

		public enum Toggle
		{
			Off,
			On
		}

		public interface ProcessUndo
		{
			void DoneWithObjects();
		}

		public struct NodeLink
		{
			public AttachedObjectType Owner;

			public string Name;

			public string Label;

			public int Priority;

			public RemovalRecord Handler;

			// The element the link was taken from, and the name of its connector node.
			public AttachedObjectType Element => Owner;

			public string NodeName => Name;

			// The names a node insert reads the saved link under: the record that brings the
			// connector back (gMc), else the connector's name to look it up by (gMb) and the name it
			// is given (gMB); the element it is attached to (gMa) and its place among the element's
			// connectors (gMC).
			public RemovalRecord gMc => Handler;

			public string gMb => Name;

			public string gMB => Label;

			public AttachedObjectType gMa => Owner;

			public int gMC => Priority;
		}

		private delegate void ConnectorHandler(NetworkLink link, FacilityNode node);

		public interface RemovalRecord
		{
			void DoneWithObjects();
		}

		public enum Door
		{
			Closed,
			Open
		}

		private enum ListenerFilter
		{
			// The model's own listeners are told as well.
			IncludeOwn,
			// The model's own listeners are left out.
			ExcludeOwn,
			// The same default filter under the names the other pieces call it.
			None = IncludeOwn,
			All = IncludeOwn,
			Any = IncludeOwn,
			Default = IncludeOwn
		}

		public enum FacilityRelation
		{
			// The same class (same id and update count), or a class that is implicitly
			// subclassed from it.
			Exact,
			// The same id with a different update count.
			SameClassOnlyByImplication,
			// No match anywhere along the parent chain.
			Incompatible,
			// The same outcomes under the names other callers use.
			gMZ = Exact,
			Same = Exact,
			Related = Exact,
			Simulation = Exact,
			Derived = SameClassOnlyByImplication,
			Unrelated = Incompatible
		}
	}
}

namespace App.Facility
{
	/// <summary>
	/// The Color namespace of expressions (PropertyNames.ColorName): the FromRGB function and the
	/// known colour names, each of which the expression compiler turns into a colour constant
	/// (Color.Red). Neither has members of its own.
	/// </summary>
	internal sealed class ModelObjectReference : IAutoCompleteSource
	{
		/// <summary>
		/// Made for the model whose expression is completed; the colours are the same in every
		/// model, so nothing of it is kept.
		/// </summary>
		public ModelObjectReference(FacilityModel model)
		{
		}

		public static string GetName()
		{
			return Engine.PropertyNames.ColorName;
		}

		public static string GetDescription()
		{
			return AddInContexts.ResourceStrings.ColorNamespaceDescription();
		}

		public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, FacilityModel ctx)
		{
			if (!flags.HasFlag(AutoCompleteOptions.Member10))
			{
				AutoCompleteChoice fromRgb = new AutoCompleteChoice("FromRGB( red, green, blue )", AutoCompleteChoiceType.Function, 2, AddInContexts.ResourceStrings.ColorFromRgbDescription());
				fromRgb.A(true);
				choices.Add(fromRgb);
				// The names are those ColorConverter.FromName knows; they carry no description.
				foreach (string name in Enum.GetNames(typeof(Dorvetec.Utils.DorvetecKnownColor)))
				{
					AutoCompleteChoice color = new AutoCompleteChoice(name, AutoCompleteChoiceType.Color, -1, null);
					color.A(true);
					choices.Add(color);
				}
			}
		}

		public IAutoCompleteSource GetAutoCompleteObject(string identifier, AutoCompleteOptions flags, FacilityModel ctx)
		{
			return null;
		}
	}
}
