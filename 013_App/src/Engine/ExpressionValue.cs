/*
 * Holds one value produced while evaluating an expression, tagged by ResultType. A double serves
 * numbers, a Location2 serves locations, and one object reference serves strings and every
 * reference kind, with list references wrapped in the private ListHolder class. Constructors and
 * inbound implicit conversions set the tag and the matching field. The Get methods and outbound
 * conversions read that field only when the tag matches, give per-kind defaults for Nothing and
 * Any, and otherwise throw an ExpressionException through ThrowConversionError. Equality, hashing,
 * the ordering operators and ToString all dispatch on the tag, and IsUnresolved decides which
 * values count as empty references.
 */
using System;
using System.Globalization;
using Dorvetec;
using App.Elements;
using App.Facility;
using Parsing;
using AddInContexts;
using StepDefinitions;
using App.Collections;
using Logs;
using App.Expressions2;
using App.Bindings;
using App.ResourceLocations;
using AutoCompleteProviders;
using StockRequirement = App.Collections.StockRequirement;

namespace Engine
{
	/// <summary>
	/// Every field is readonly and set once by a constructor, so a value never changes after it is
	/// built. The typed Equals overload lets equality checks and the operators below compare
	/// without boxing the struct.
	/// </summary>
	internal struct ExpressionValue:IEquatable<ExpressionValue>
	{
		/// <summary>
		/// Wraps a ListReference2 in a class so a list can sit in the shared object field beside
		/// the other kinds. AsListHolder and GetList unwrap it again, and Equals and GetHashCode
		/// look through the holder to the list itself.
		/// </summary>
		class ListHolder
		{ 
			
			public ListHolder(ListReference2 value) 
			{
				list=value;
			}
			
			[global::System.Runtime.CompilerServices.SpecialName]
			public ListReference2 GetList() 
			{
				return list;
			}

			/// <summary>
			/// Treats two missing holders as equal and one missing holder as unequal. Otherwise the
			/// wrapped lists decide through their own Equals, so two distinct holders around equal
			/// lists compare equal.
			/// </summary>
			static public bool AreEqual(ExpressionValue.ListHolder first, ExpressionValue.ListHolder second)
			{
				if (first==null && second==null)
				{
					return true;
				}

				if (first!=null && second!=null)
				{
					if (first.GetList().Equals(second.GetList()))
					{
						return true;
					}
				}
				return false;
			}
			
			
			readonly ListReference2 list;
		}
		
		#region Initialization

		/// <summary>
		/// Meaningful only for the Number kind; every other constructor stores 0 here.
		/// </summary>
		readonly double number;
		/// <summary>
		/// Holds the payload of every kind except Number and Location: a string, a run space, a
		/// ListHolder, a schedule and so on. Which type it holds is known only through ResultType.
		/// </summary>
		readonly object reference;
		/// <summary>
		/// Meaningful only for the Location kind; every other constructor stores Location2.Zero
		/// here.
		/// </summary>
		readonly Location2 location;
		
		/// <summary>
		/// Tags which field carries the value, and every Get method, comparison and ToString
		/// branches on it.
		/// </summary>
		readonly public ExpressionResultType ResultType;

		/// <summary>
		/// Builds a value that carries only a tag, with no number, location or reference. For any
		/// reference kind such a value has a null reference, so IsUnresolved reports it as
		/// unresolved. The static constants at the end of the struct are built this way.
		/// </summary>
		public ExpressionValue(ExpressionResultType resultType)
		{
			number=0;
			reference=null;
			location=Location2.Zero;
			ResultType=resultType;
		}

		public ExpressionValue(double value)
		{
			number=value;
			reference=null;
			location=Location2.Zero;
			ResultType=ExpressionResultType.Number;
		}

		public ExpressionValue(string value)
		{
			number=0;
			// A null string is stored as empty, so a String value built here never yields null
			// from GetString or ToString.
			reference=value ?? string.Empty;
			location=Location2.Zero;
			ResultType=ExpressionResultType.String;
		}

		public ExpressionValue(ElementRunSpace value)
		{
			number=0;
			reference=value;
			location=Location2.Zero;
			ResultType=ExpressionResultType.ElementReference;
		}

		public ExpressionValue(Location2 value)
		{
			number=0;
			reference=null;
			location=value;
			ResultType=ExpressionResultType.Location;
		}

		/// <summary>
		/// Chains to the Location2 constructor, so the three coordinates become a Location-kind
		/// value.
		/// </summary>
		public ExpressionValue(double x, double y, double z):this(new Location2(x, y, z))
		{
		}

		public ExpressionValue(ListReference2 value)
		{
			number=0;
			// Lists are wrapped rather than stored directly, so GetList and the equality code
			// reach them through AsListHolder.
			reference=new ListHolder(value);
			location=Location2.Zero;
			ResultType=ExpressionResultType.ListReference;
		}

		public ExpressionValue(Schedule2 value)
		{
			number=0;
			reference=value;
			location=Location2.Zero;
			ResultType=ExpressionResultType.ScheduleReference;
		}

		public ExpressionValue(Entity2 value)
		{
			number=0;
			reference=value;
			location=Location2.Zero;
			ResultType=ExpressionResultType.TaskReference;
		}

		public ExpressionValue(LotAllocation value)
		{
			number=0;
			reference=value;
			location=Location2.Zero;
			ResultType=ExpressionResultType.StockReplenishmentOrderReference;
		}

		public ExpressionValue(RowReferenceInfo value)
		{
			number=0;
			reference=value;
			location=Location2.Zero;
			ResultType=ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference;
		}

		public ExpressionValue(ExplicitRow value)
		{
			number=0;
			reference=value;
			location=Location2.Zero;
			ResultType=ExpressionResultType.ExplicitRowReference;
		}

		public ExpressionValue(StockRequirement value)
		{
			number=0;
			reference=value;
			location=Location2.Zero;
			ResultType=ExpressionResultType.StockRequirementReference;
		}

		public ExpressionValue(StockReservation value)
		{
			number=0;
			reference=value;
			location=Location2.Zero;
			ResultType=ExpressionResultType.InventoryStockReservationReference;
		}

		public ExpressionValue(Marker value)
		{
			number=0;
			reference=value;
			location=Location2.Zero;
			ResultType=ExpressionResultType.StorageStockReservationReference;
		}
		/// <summary>
		/// These accessors use "as", so each returns null when the reference holds another kind or
		/// nothing at all. Callers must check ResultType, or accept null, before trusting the
		/// result.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		string AsString()
		{
			return reference as string;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		ElementRunSpace AsElement()
		{
			return reference as ElementRunSpace;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		Schedule2 AsSchedule()
		{
			return reference as Schedule2;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		Entity2 AsTask()
		{
			return reference as Entity2;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		LotAllocation AsStockOrder()
		{
			return reference as LotAllocation;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		RowReferenceInfo AsTableRow()
		{
			return reference as RowReferenceInfo;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		ExplicitRow AsExplicitRow()
		{
			return reference as ExplicitRow;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		readonly StockRequirement AsStockRequirement()
		{
			return reference as StockRequirement;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		readonly StockReservation AsInventoryReservation()
		{
			return reference as StockReservation;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		readonly Marker AsStorageReservation()
		{
			return reference as Marker;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		ListHolder AsListHolder()
		{
			return reference as ListHolder;
		}

		#endregion
		#region Explicit Conversions

		/// <summary>
		/// Renders the current value as text for the error message and then always throws. A
		/// missing reference prints NothingText. Any has no case in the switch, so its text stays
		/// empty. Numbers here use the current culture because ToString gets no format provider.
		/// </summary>
		void ThrowConversionError(ExpressionResultType targetType, ExpressionResultType actualType)
		{
			string text=string.Empty;
			switch (actualType)
			{
				case ExpressionResultType.Number:
					text=number.ToString();
					break;
				case ExpressionResultType.String:
					text=AsString();
					break;
				case ExpressionResultType.ElementReference:
					text=AsElement()!=null?AsElement().HierarchicalName:NothingText;
					break;
				case ExpressionResultType.Location:
					text=location.ToString();
					break;
				case ExpressionResultType.ListReference:
					text=AsListHolder()!=null?AsListHolder().GetList().QualifiedName():NothingText;
					break;
				case ExpressionResultType.ScheduleReference:
					text=AsSchedule()!=null?AsSchedule().Name():NothingText;
					break;
				case ExpressionResultType.TaskReference:
					text=AsTask()!=null?AsTask().GetName():NothingText;
					break;
				case ExpressionResultType.StockReplenishmentOrderReference:
					text=AsStockOrder()!=null?AsStockOrder().ToString():NothingText;
					break;
				case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference:
					// Prefers the name from a(), falls back to the repeating property's name, and
					// yields null if both are missing.
					text=AsTableRow()!=null?(AsTableRow().a()?.Name??AsTableRow().GetRepeatingProperty()?.Name):NothingText;
					break;
				case ExpressionResultType.ExplicitRowReference:
					text=(AsExplicitRow()!=null)?AsExplicitRow().Row().ToString():NothingText;
					break;
				case ExpressionResultType.StockRequirementReference:
					text=AsStockRequirement()!=null?AsStockRequirement().Name():NothingText;
					break;
				case ExpressionResultType.InventoryStockReservationReference:
					text=AsInventoryReservation()!=null?AsInventoryReservation().BuildKey():NothingText;
					break;
				case ExpressionResultType.StorageStockReservationReference:
					text=AsStorageReservation()!=null?AsStorageReservation().GetLabel():NothingText;
					break;
				case ExpressionResultType.Nothing:
					text=NothingText;
					break;
			}

			// Both type names are split into words before they are placed into the localized
			// message.
			throw new ExpressionException(string.Format(ResourceStrings.InvalidConversion(), text, CsvEscaping.SplitCamelCaseString(actualType.ToString()), CsvEscaping.SplitCamelCaseString(targetType.ToString())));
		}

		/// <summary>
		/// An Any value reads as an empty string rather than failing. Every other non-String kind
		/// throws.
		/// </summary>
		public string GetString()
		{
			if (ResultType!=ExpressionResultType.String)
			{
				if (ResultType==ExpressionResultType.Any)
				{
					return string.Empty;
				}
				ThrowConversionError(ExpressionResultType.String, ResultType);
			}
			return AsString();
		}

		/// <summary>
		/// An Any value returns its stored number, which is 0 for AnyValue, instead of throwing.
		/// </summary>
		public double GetNumber()
		{
			if (ResultType!=ExpressionResultType.Number)
			{
				if (ResultType==ExpressionResultType.Any)
				{
					return number;
				}
				ThrowConversionError(ExpressionResultType.Number, ResultType);
			}
			return number;
		}

		/// <summary>
		/// Same pattern as the other reference getters. Nothing gives null, Any gives whatever the
		/// reference casts to, and any other mismatched kind throws.
		/// </summary>
		public ElementRunSpace GetElement()
		{
			if (ResultType!=ExpressionResultType.ElementReference)
			{
				switch (ResultType)
				{
					case ExpressionResultType.Nothing:
						return null;
					case ExpressionResultType.Any:
						return AsElement();
				}

				ThrowConversionError(ExpressionResultType.ElementReference, ResultType);
			}
			return AsElement();
		}

		public Location2 GetLocation()
		{
			if (ResultType!=ExpressionResultType.Location)
			{
				if (ResultType==ExpressionResultType.Any)
				{
					return location;
				}
				ThrowConversionError(ExpressionResultType.Location, ResultType);
			}
			return location;
		}

		/// <summary>
		/// Alias of GetList with identical behaviour.
		/// </summary>
		public ListReference2 GetListReference() => GetList();

		/// <summary>
		/// Unlike the other reference getters, this never returns null. Nothing, Any and a missing
		/// holder all yield ListReference2.Empty, and only other mismatched kinds throw.
		/// </summary>
		public ListReference2 GetList()
		{
			if (ResultType!=ExpressionResultType.ListReference)
			{
				switch (ResultType)
				{
					case ExpressionResultType.Nothing:
						return ListReference2.Empty;
					case ExpressionResultType.Any:
						return ListReference2.Empty;
				}

				ThrowConversionError(ExpressionResultType.ListReference, ResultType);
			}
			return AsListHolder()?.GetList()??ListReference2.Empty;
		}

		public Schedule2 GetSchedule()
		{
			if (ResultType!=ExpressionResultType.ScheduleReference)
			{
				switch (ResultType)
				{
					case ExpressionResultType.Nothing:
						return null;
					case ExpressionResultType.Any:
						return AsSchedule();
				}

				ThrowConversionError(ExpressionResultType.ScheduleReference, ResultType);
			}
			return AsSchedule();
		}

		public Entity2 GetTask()
		{
			if (ResultType!=ExpressionResultType.TaskReference)
			{
				switch (ResultType)
				{
					case ExpressionResultType.Nothing:
						return null;
					case ExpressionResultType.Any:
						return AsTask();
				}

				ThrowConversionError(ExpressionResultType.TaskReference, ResultType);
			}
			return AsTask();
		}

		public LotAllocation GetStockOrder()
		{
			if (ResultType!=ExpressionResultType.StockReplenishmentOrderReference)
			{
				switch (ResultType)
				{
					case ExpressionResultType.Nothing:
						return null;
					case ExpressionResultType.Any:
						return AsStockOrder();
				}

				ThrowConversionError(ExpressionResultType.StockReplenishmentOrderReference, ResultType);
			}
			return AsStockOrder();
		}

		public RowReferenceInfo GetTableRef()
		{
			if (ResultType!=ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference)
			{
				switch (ResultType)
				{
					case ExpressionResultType.Nothing:
						return null;
					case ExpressionResultType.Any:
						return AsTableRow();
				}

				ThrowConversionError(ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference, ResultType);
			}
			return AsTableRow();
		}

		public ExplicitRow GetExplicitRow()
		{
			if (ResultType!=ExpressionResultType.ExplicitRowReference)
			{
				switch (ResultType)
				{
					case ExpressionResultType.Nothing:
						return null;
					case ExpressionResultType.Any:
						return AsExplicitRow();
				}

				ThrowConversionError(ExpressionResultType.ExplicitRowReference, ResultType);
			}
			return AsExplicitRow();
		}

		/// <summary>
		/// Here, and in the two reservation getters below, Any returns null outright instead of
		/// casting the reference as GetTask and GetSchedule do.
		/// </summary>
		public StockRequirement GetStockRequirement()
		{
			if (ResultType!=ExpressionResultType.StockRequirementReference)
			{
				switch (ResultType)
				{
					case ExpressionResultType.Nothing:
					case ExpressionResultType.Any:
						return null;
				}

				ThrowConversionError(ExpressionResultType.StockRequirementReference, ResultType);
			}
			return AsStockRequirement();
		}

		public StockReservation GetInventoryReservation()
		{
			if (ResultType!=ExpressionResultType.InventoryStockReservationReference)
			{
				switch (ResultType)
				{
					case ExpressionResultType.Nothing:
					case ExpressionResultType.Any:
						return null;
				}

				ThrowConversionError(ExpressionResultType.InventoryStockReservationReference, ResultType);
			}
			return AsInventoryReservation();
		}

		public Marker GetStorageReservation()
		{
			if (ResultType!=ExpressionResultType.StorageStockReservationReference)
			{
				switch (ResultType)
				{
					case ExpressionResultType.Nothing:
					case ExpressionResultType.Any:
						return null;
				}

				ThrowConversionError(ExpressionResultType.StorageStockReservationReference, ResultType);
			}
			return AsStorageReservation();
		}

		/// <summary>
		/// Checks whether a value of sourceType may stand where targetType is expected. Equal types
		/// always pass. Nothing may flow into the eight listed reference kinds, but not into the
		/// two row kinds or Location. Every reference kind, including both row kinds, may flow into
		/// Nothing. For example, IsCompatible(Nothing, ExplicitRowReference) is false, while
		/// IsCompatible(ExplicitRowReference, Nothing) is true.
		/// </summary>
		public static bool IsCompatible(ExpressionResultType sourceType, ExpressionResultType targetType)
		{
			if (sourceType==targetType)
			{
				return true;
			}

			switch (sourceType)
			{
				case ExpressionResultType.Nothing:
					switch (targetType)
					{
						case ExpressionResultType.ElementReference:
						case ExpressionResultType.ListReference:
						case ExpressionResultType.ScheduleReference:
						case ExpressionResultType.TaskReference:
						case ExpressionResultType.StockReplenishmentOrderReference:
						case ExpressionResultType.StockRequirementReference:
						case ExpressionResultType.InventoryStockReservationReference:
						case ExpressionResultType.StorageStockReservationReference:
							return true;
						default:
							return false;
					}
				case ExpressionResultType.ElementReference:
				case ExpressionResultType.ListReference:
				case ExpressionResultType.ScheduleReference:
				case ExpressionResultType.TaskReference:
				case ExpressionResultType.StockReplenishmentOrderReference:
				case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference:
				case ExpressionResultType.ExplicitRowReference:
				case ExpressionResultType.StockRequirementReference:
				case ExpressionResultType.StorageStockReservationReference:
				case ExpressionResultType.InventoryStockReservationReference:
					return targetType==ExpressionResultType.Nothing;
				default:
					return false;
			}
		}
#pragma warning disable CA2225 // Operator overloads have named alternates
		/// <summary>
		/// Each outbound conversion goes through the matching Get method, so an implicit cast can
		/// throw an ExpressionException on a kind mismatch. It can also silently yield null or a
		/// default for Nothing and Any.
		/// </summary>
		public static implicit operator double(ExpressionValue value)
		{
			return value.GetNumber();
		}

		public static implicit operator ExpressionValue(double value)
		{
			return new ExpressionValue(value);
		}

		public static implicit operator string(ExpressionValue value)
		{
			return value.GetString();
		}

		/// <summary>
		/// Goes through the string constructor, so a null string converts to an empty String value.
		/// </summary>
		public static implicit operator ExpressionValue(string value)
		{
			return new ExpressionValue(value);
		}

		public static implicit operator Location2(ExpressionValue value)
		{
			return value.GetLocation();
		}

		public static implicit operator ExpressionValue(Location2 value)
		{
			return new ExpressionValue(value);
		}

		public static implicit operator ElementRunSpace(ExpressionValue value)
		{
			return value.GetElement();
		}

		public static implicit operator ExpressionValue(ElementRunSpace value)
		{
			return new ExpressionValue(value);
		}

		public static implicit operator Schedule2(ExpressionValue value)
		{
			return value.GetSchedule();
		}

		public static implicit operator ExpressionValue(Schedule2 value)
		{
			return new ExpressionValue(value);
		}

		public static implicit operator Entity2(ExpressionValue value)
		{
			return value.GetTask();
		}

		public static implicit operator ExpressionValue(Entity2 value)
		{
			return new ExpressionValue(value);
		}

		public static implicit operator LotAllocation(ExpressionValue value)
		{
			return value.GetStockOrder();
		}

		public static implicit operator ExpressionValue(LotAllocation value)
		{
			return new ExpressionValue(value);
		}

		public static implicit operator RowReferenceInfo(ExpressionValue value)
		{
			return value.GetTableRef();
		}

		public static implicit operator ExpressionValue(RowReferenceInfo value)
		{
			return new ExpressionValue(value);
		}

		public static implicit operator ExplicitRow(ExpressionValue value)
		{
			return value.GetExplicitRow();
		}

		public static implicit operator ExpressionValue(ExplicitRow value)
		{
			return new ExpressionValue(value);
		}

		public static implicit operator StockRequirement(ExpressionValue value)
		{
			return value.GetStockRequirement();
		}

		public static implicit operator ExpressionValue(StockRequirement value)
		{
			return new ExpressionValue(value);
		}

		public static implicit operator StockReservation(ExpressionValue value)
		{
			return value.GetInventoryReservation();
		}

		public static implicit operator ExpressionValue(StockReservation value)
		{
			return new ExpressionValue(value);
		}

		public static implicit operator Marker(ExpressionValue value)
		{
			return value.GetStorageReservation();
		}

		public static implicit operator ExpressionValue(Marker value)
		{
			return new ExpressionValue(value);
		}
#pragma warning restore CA2225 // Operator overloads have named alternates
		#endregion
		#region Iterator Methods

		/// <summary>
		/// True for both row kinds; ResolveRow and ResolveElement delegate to the row object only
		/// for these two kinds.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		public bool IsRowReference()
		{
			return (ResultType==ExpressionResultType.ExplicitRowReference)||(ResultType==ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference);
		}

		/// <summary>
		/// Row kinds hand resolution to their row object, passing every argument through unchanged.
		/// Any other kind is treated as an element: its property group is paired with its parent
		/// object run space.
		/// </summary>
		public ElementResolver ResolveRow(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace tableElementRunSpace, int? rowIndex, IRuleReporter errorReporter)
		{
			if (ResultType==ExpressionResultType.ExplicitRowReference)
			{
				return GetExplicitRow().ResolveRow(tokenRunSpace, objectRunSpace, tableElementRunSpace, rowIndex, errorReporter);
			}

			if (ResultType==ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference)
			{
				return GetTableRef().ResolveRow(tokenRunSpace, objectRunSpace, tableElementRunSpace, rowIndex, errorReporter);
			}

			// Throws for kinds other than ElementReference, Nothing, Any and the two row kinds
			// handled above. Nothing yields null and falls through to the empty resolver.
			var element=GetElement();
			if (element!=null)
			{
				// "as" binds tighter than "??", so the element itself is used, cast to
				// ObjectRunSpace, only when it has no parent. If the cast fails, null is passed.
				return new ElementResolver(element.Definition.propertyGroup, element.ParentObjectRunSpace2??(object)element as ObjectRunSpace);
			}
			return new ElementResolver(null, null);
		}

		/// <summary>
		/// Mirrors ResolveRow. Row kinds resolve through their row object, and all other kinds go
		/// through GetElement with its throwing and null rules.
		/// </summary>
		public ElementRunSpace ResolveElement(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace tableElementRunSpace, IRuleReporter errorReporter)
		{
			if (ResultType==ExpressionResultType.ExplicitRowReference)
			{
				return GetExplicitRow().ResolveElement(tokenRunSpace, objectRunSpace, tableElementRunSpace, errorReporter);
			}

			if (ResultType==ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference)
			{
				return GetTableRef().ResolveElement(tokenRunSpace, objectRunSpace, tableElementRunSpace, errorReporter);
			}

			return GetElement();
		}
		#endregion
		#region Omnipresent Methods

		/// <summary>
		/// Compares by kind first, then by the field that kind uses. Kinds without a dedicated
		/// branch fall through to the final check, which compares the tag, reference identity,
		/// number and location.
		/// </summary>
		public bool Equals(ExpressionValue other)
		{
			// A Nothing value equals any unresolved value, so NothingValue ==
			// ElementReferenceValue is true. A Nothing compared with a resolved value falls
			// through and ends false because the tags differ.
			if (ResultType==ExpressionResultType.Nothing||other.ResultType==ExpressionResultType.Nothing)
			{
				if (IsUnresolved()&&other.IsUnresolved())
				{
					return true;
				}
			}

			if (ResultType==ExpressionResultType.String&&other.ResultType==ExpressionResultType.String)
			{
				// Strings compare by content with ordinal "==", not by reference.
				return ResultType==other.ResultType&&AsString()==other.AsString()&&number==other.number&&location==other.location;
			}

			if (ResultType==ExpressionResultType.ListReference&&other.ResultType==ExpressionResultType.ListReference)
			{
				return ResultType==other.ResultType&&ListHolder.AreEqual(AsListHolder(), other.AsListHolder())&&number==other.number&&location==other.location;
			}

			if (ResultType==ExpressionResultType.ScheduleReference&&other.ResultType==ExpressionResultType.ScheduleReference)
			{
				// Two schedule values are equal when their Target() objects are the same instance,
				// even if the Schedule2 wrappers differ. When both schedules are missing, the
				// comparison is null == null, which is true.
				return (((object)AsSchedule()?.Target())==((object)other.AsSchedule()?.Target()));
			}

			if (ResultType==ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference&&other.ResultType==ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference)
			{
				return object.Equals(AsTableRow(), other.AsTableRow());
			}

			if (ResultType==ExpressionResultType.ExplicitRowReference&&other.ResultType==ExpressionResultType.ExplicitRowReference)
			{
				return object.Equals(AsExplicitRow(), other.AsExplicitRow());
			}

			// For the remaining reference kinds this is reference identity. Two distinct objects
			// that are otherwise alike compare unequal.
			if (ResultType==other.ResultType&&reference==other.reference)
			{
				// NaN never equals itself under "==", so this extra test lets two NaN numbers
				// compare equal. For example, new ExpressionValue(double.NaN) equals another value
				// built the same way.
				if (number==other.number||(double.IsNaN(number)&&double.IsNaN(other.number)))
				{
					return location==other.location;
				}
			}
			return false;
		}
#pragma warning disable CA2225 // Operator overloads have named alternates
		public static bool operator ==(ExpressionValue left, ExpressionValue right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(ExpressionValue left, ExpressionValue right)
		{
			return !left.Equals(right);
		}
#pragma warning restore CA2225 // Operator overloads have named alternates
#pragma warning disable CA2225 // Operator overloads have named alternates
		/// <summary>
		/// Values of different kinds are never ordered. Only numbers and strings can be greater;
		/// every reference kind and Location returns false.
		/// </summary>
		public static bool operator >(ExpressionValue left, ExpressionValue right)
		{
			if (left.ResultType!=right.ResultType)
			{
				return false;
			}

			switch (left.ResultType)
			{
				case ExpressionResultType.Number:
					return left.number>right.number;
				case ExpressionResultType.String:
					// Strings order by invariant culture, whereas Equals compares them ordinally.
					// Two strings can therefore be neither greater nor less yet still be unequal.
					return string.Compare(left.AsString(), right.AsString(), StringComparison.InvariantCulture)>0;
				case ExpressionResultType.Location:
				case ExpressionResultType.ElementReference:
				case ExpressionResultType.ListReference:
				case ExpressionResultType.ScheduleReference:
				case ExpressionResultType.TaskReference:
				case ExpressionResultType.StockReplenishmentOrderReference:
				case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference:
				case ExpressionResultType.ExplicitRowReference:
				case ExpressionResultType.StockRequirementReference:
				case ExpressionResultType.StorageStockReservationReference:
				case ExpressionResultType.InventoryStockReservationReference:
					return false;
				default:
					return false;
			}
		}

		public static bool operator <(ExpressionValue left, ExpressionValue right)
		{
			if (left.ResultType!=right.ResultType)
			{
				return false;
			}

			switch (left.ResultType)
			{
				case ExpressionResultType.Number:
					return left.number<right.number;
				case ExpressionResultType.String:
					return string.Compare(left.AsString(), right.AsString(), StringComparison.InvariantCulture)<0;
				case ExpressionResultType.Location:
				case ExpressionResultType.ElementReference:
				case ExpressionResultType.ListReference:
				case ExpressionResultType.ScheduleReference:
				case ExpressionResultType.TaskReference:
				case ExpressionResultType.StockReplenishmentOrderReference:
				case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference:
				case ExpressionResultType.ExplicitRowReference:
				case ExpressionResultType.StockRequirementReference:
				case ExpressionResultType.StorageStockReservationReference:
				case ExpressionResultType.InventoryStockReservationReference:
					return false;
				default:
					return false;
			}
		}

		/// <summary>
		/// Numbers and strings order as in "&gt;". For every other kind, "&gt;=" and "&lt;=" reduce
		/// to an equality test on the kind's payload, so two identical references satisfy both
		/// while "&gt;" and "&lt;" stay false.
		/// </summary>
		public static bool operator >=(ExpressionValue left, ExpressionValue right)
		{
			if (left.ResultType!=right.ResultType)
			{
				return false;
			}

			switch (left.ResultType)
			{
				case ExpressionResultType.Number:
					return left.number>=right.number;
				case ExpressionResultType.String:
					return string.Compare(left.AsString(), right.AsString(), StringComparison.InvariantCulture)>=0;
				case ExpressionResultType.ElementReference:
					return (((object)left.AsElement())==((object)right.AsElement()));
				case ExpressionResultType.Location:
					return left.location==right.location;
				case ExpressionResultType.ListReference:
					return ListHolder.AreEqual(left.AsListHolder(), right.AsListHolder());
				case ExpressionResultType.ScheduleReference:
					return (((object)left.AsSchedule()?.Target())==((object)right.AsSchedule()?.Target()));
				case ExpressionResultType.TaskReference:
					return (((object)left.AsTask())==((object)right.AsTask()));
				case ExpressionResultType.StockReplenishmentOrderReference:
					return (((object)left.AsStockOrder())==((object)right.AsStockOrder()));
				case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference:
					// Row kinds use the row object's own Equals, through object.Equals so a missing row is allowed.
					return object.Equals(left.AsTableRow(), right.AsTableRow());
				case ExpressionResultType.ExplicitRowReference:
					return object.Equals(left.AsExplicitRow(), right.AsExplicitRow());
				case ExpressionResultType.StockRequirementReference:
					return (((object)left.AsStockRequirement())==((object)right.AsStockRequirement()));
				case ExpressionResultType.InventoryStockReservationReference:
					return (((object)left.AsInventoryReservation())==((object)right.AsInventoryReservation()));
				case ExpressionResultType.StorageStockReservationReference:
					return (((object)left.AsStorageReservation())==((object)right.AsStorageReservation()));
				default:
					return false;
			}
		}

		public static bool operator <=(ExpressionValue left, ExpressionValue right)
		{
			if (left.ResultType!=right.ResultType)
			{
				return false;
			}

			switch (left.ResultType)
			{
				case ExpressionResultType.Number:
					return left.number<=right.number;
				case ExpressionResultType.String:
					return string.Compare(left.AsString(), right.AsString(), StringComparison.InvariantCulture)<=0;
				case ExpressionResultType.ElementReference:
					return (((object)left.AsElement())==((object)right.AsElement()));
				case ExpressionResultType.Location:
					return left.location==right.location;
				case ExpressionResultType.ListReference:
					return ListHolder.AreEqual(left.AsListHolder(), right.AsListHolder());
				case ExpressionResultType.ScheduleReference:
					return (((object)left.AsSchedule()?.Target())==((object)right.AsSchedule()?.Target()));
				case ExpressionResultType.TaskReference:
					return (((object)left.AsTask())==((object)right.AsTask()));
				case ExpressionResultType.StockReplenishmentOrderReference:
					return (((object)left.AsStockOrder())==((object)right.AsStockOrder()));
				case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference:
					return object.Equals(left.AsTableRow(), right.AsTableRow());
				case ExpressionResultType.ExplicitRowReference:
					return object.Equals(left.AsExplicitRow(), right.AsExplicitRow());
				case ExpressionResultType.StockRequirementReference:
					return (((object)left.AsStockRequirement())==((object)right.AsStockRequirement()));
				case ExpressionResultType.InventoryStockReservationReference:
					return (((object)left.AsInventoryReservation())==((object)right.AsInventoryReservation()));
				case ExpressionResultType.StorageStockReservationReference:
					return (((object)left.AsStorageReservation())==((object)right.AsStorageReservation()));
				default:
					return false;
			}
		}
#pragma warning restore CA2225 // Operator overloads have named alternates
		/// <summary>
		/// Only numbers use the format string, and ToString(format) without a provider uses the
		/// current culture. Any other kind falls back to ToString and ignores the format.
		/// </summary>
		public string FormatNumber(string format)
		{
			if (ResultType==ExpressionResultType.Number)
			{
				return number.ToString(format);
			}
			return ToString();
		}

		/// <summary>
		/// A value is unresolved when it is Nothing, or when it is a reference kind whose payload
		/// is missing. Strings, numbers, locations and Any are never unresolved.
		/// </summary>
		public bool IsUnresolved()
		{
			if (ResultType==ExpressionResultType.Nothing)
			{
				return true;
			}

			if (ResultType==ExpressionResultType.ElementReference&&AsElement()==null)
			{
				return true;
			}

			// A list counts as unresolved both when the holder is absent and when it wraps
			// ListReference2.Empty.
			if (ResultType==ExpressionResultType.ListReference&&(AsListHolder()==null||AsListHolder().GetList().Equals(ListReference2.Empty)))
			{
				return true;
			}

			if (ResultType==ExpressionResultType.ScheduleReference&&AsSchedule()==null)
			{
				return true;
			}

			if (ResultType==ExpressionResultType.TaskReference&&AsTask()==null)
			{
				return true;
			}

			if (ResultType==ExpressionResultType.StockReplenishmentOrderReference&&AsStockOrder()==null)
			{
				return true;
			}

			if (ResultType==ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference&&AsTableRow()==null)
			{
				return true;
			}

			if (ResultType==ExpressionResultType.ExplicitRowReference&&AsExplicitRow()==null)
			{
				return true;
			}

			if (ResultType==ExpressionResultType.StockRequirementReference&&AsStockRequirement()==null)
			{
				return true;
			}

			if (ResultType==ExpressionResultType.InventoryStockReservationReference&&AsInventoryReservation()==null)
			{
				return true;
			}

			if (ResultType==ExpressionResultType.StorageStockReservationReference&&AsStorageReservation()==null)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Every unresolved value hashes to 0, so the values that Equals pairs through its Nothing
		/// rule share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			if (IsUnresolved())
			{
				return 0;
			}

			var hash=17;
			// "*" binds tighter than "^", so each step computes (hash*23) XOR the next part. For
			// example, with the seed 17, the first step gives 391 XOR the tag's hash.
			hash=hash*23^ResultType.GetHashCode();
			hash=hash*23^number.GetHashCode();
			if (reference!=null)
			{
				// A list is hashed by the wrapped list rather than by the holder, matching how
				// Equals compares lists through ListHolder.AreEqual.
				hash=hash*23^(AsListHolder()!=null?(object)AsListHolder().GetList():reference).GetHashCode();
			}

			// The location is mixed in only when it differs from Location2.Unset.
			if (location!=Location2.Unset)
			{
				hash=hash*23^location.GetHashCode();
			}

			return hash;
		}

		public override bool Equals(object obj)
		{
			return obj is ExpressionValue other&&Equals(other);
		}
		/// <summary>
		/// Produces display text per kind. A missing reference shows PropertyNames.NothingName, not
		/// the NothingText used in conversion errors.
		/// </summary>
		public override string ToString()
		{
			switch (ResultType)
			{
				// Any breaks out of the switch and reaches the final line, so it renders as an
				// empty string.
				case ExpressionResultType.Any:
					break;
				case ExpressionResultType.Number:
					// Numbers render with the invariant culture here, unlike FormatNumber and the
					// conversion error text.
					return number.ToString(CultureInfo.InvariantCulture);
				case ExpressionResultType.String:
					return AsString();
				case ExpressionResultType.ElementReference:
					return AsElement()?.HierarchicalName??PropertyNames.NothingName;
				case ExpressionResultType.Location:
					return location.ToString();
				case ExpressionResultType.ListReference:
					return AsListHolder()?.GetList().QualifiedName()??PropertyNames.NothingName;
				case ExpressionResultType.ScheduleReference:
					return AsSchedule()?.Name()??PropertyNames.NothingName;
				case ExpressionResultType.TaskReference:
					return AsTask()?.ToString()??PropertyNames.NothingName;
				case ExpressionResultType.StockReplenishmentOrderReference:
					return AsStockOrder()?.ToString()??PropertyNames.NothingName;
				case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference:
					return AsTableRow()?.a()?.Name??AsTableRow()?.GetRepeatingProperty()?.Name??PropertyNames.NothingName;
				case ExpressionResultType.ExplicitRowReference:
					return AsExplicitRow()?.Row().ToString()??PropertyNames.NothingName;
				case ExpressionResultType.StockRequirementReference:
					return AsStockRequirement()?.Name()??PropertyNames.NothingName;
				case ExpressionResultType.InventoryStockReservationReference:
					return AsInventoryReservation()?.BuildKey()??PropertyNames.NothingName;
				case ExpressionResultType.StorageStockReservationReference:
					return AsStorageReservation()?.GetLabel()??PropertyNames.NothingName;
				case ExpressionResultType.Nothing:
					return PropertyNames.NothingName;
			}

			return string.Empty;
		}
		#endregion
		#region Constants

		/// <summary>
		/// Tag-only sentinel values. The reference-kind sentinels carry a null reference, so
		/// IsUnresolved treats each of them as unresolved and they equal NothingValue. AnyValue
		/// reads as 0 and as an empty string.
		/// </summary>
		public static readonly ExpressionValue NothingValue=new ExpressionValue(ExpressionResultType.Nothing);
		public static readonly ExpressionValue AnyValue=new ExpressionValue(ExpressionResultType.Any);
		public static readonly ExpressionValue ElementReferenceValue=new ExpressionValue(ExpressionResultType.ElementReference);
		public static readonly ExpressionValue ScheduleReferenceValue=new ExpressionValue(ExpressionResultType.ScheduleReference);
		public static readonly ExpressionValue TaskReferenceValue=new ExpressionValue(ExpressionResultType.TaskReference);
		public static readonly ExpressionValue TableReferenceValue=new ExpressionValue(ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference);
		public static readonly ExpressionValue ExplicitRowValue=new ExpressionValue(ExpressionResultType.ExplicitRowReference);
		/// <summary>
		/// Used only in ThrowConversionError to show a missing reference or a Nothing value in the
		/// error message.
		/// </summary>
		const string NothingText="[Nothing]";

		#endregion
	}
}
