using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Configuration;
using Harvesting;
using Interop;
using Licensing;
using Numeric;
using Packaging;
using s;
using Shapes;
using GalteZa;
using Statistics;
using EvaluationResult = App.Elements.ElementRunSpace;

namespace CollectionWrappers;

/// <summary>
/// Exposes the state variables of one evaluation result as IState wrappers. Each lookup builds a
/// new wrapper around the underlying variable, so callers get a fresh object every time. Reference
/// equality between two reads therefore never holds.
/// </summary>
internal class StateCollection : IStates, INamedDorvetecCollection<IState>, IDorvetecCollection<IState>, IEnumerable<IState>, IEnumerable
{
	/// <summary>
	/// Wraps the state list's own enumerator. Each item is converted into a wrapper only when
	/// Current is read, so repeated reads of Current allocate repeatedly.
	/// </summary>
	private sealed class StateEnumerator : IEnumerator<IState>, IEnumerator, IDisposable
	{
		private StateCollection owner;

		private EvaluationResult model;

		private IEnumerator<ModelItem> items;

		public IState Current
		{
			get
			{
				ModelItem current = items.Current;
				return owner.WrapState(current.a(model));
			}
		}

		//
		// 摘要:
		//     Performs application-defined tasks associated with freeing, releasing, or resetting
		//     unmanaged resources.
		public void Dispose()
		{
			items.Dispose();
		}

		//
		// 摘要:
		//     Gets the current element in the collection.
		object IEnumerator.Current
		{
			get
			{
				ModelItem current = items.Current;
				return owner.WrapState(current.a(model));
			}
		}

		//
		// 摘要:
		//     Advances the enumerator to the next element of the collection.
		//
		// 返回结果:
		//     true if the enumerator was successfully advanced to the next element; false if
		//     the enumerator has passed the end of the collection.
		public bool MoveNext()
		{
			return items.MoveNext();
		}

		//
		// 摘要:
		//     Sets the enumerator to its initial position, which is before the first element
		//     in the collection.
		public void Reset()
		{
			items.Reset();
		}

		/// <summary>
		/// The enumerator is created after the caller's attachment check. It does not check again,
		/// so a row detached during enumeration is not detected here.
		/// </summary>
		internal StateEnumerator(StateCollection A_1, EvaluationResult A_2)
		{
			owner = A_1;
			model = A_2;
			items = model.DFj.DFc.GetEnumerator();
		}
	}

	/// <summary>
	/// The fallback wrapper for any state variable that is not a string or date-time state. Value
	/// and StateValue read the same underlying ExpressionValue. Only StateValue runs the thread
	/// check.
	/// </summary>
	private class RealState : IRealState, IState
	{
		private ModelValue state;

		public double Value
		{
			get
			{
				return state.ExpressionValue.G();
			}
			set
			{
				state.ExpressionValue = (ExpressionNumber)value;
			}
		}

		[Obsolete("Use SetTimeValue")]
		public void SetValue(double value, global::GalteZa.TimeUnit units)
		{
			SetTimeValue(value, units);
		}

		public void SetTimeValue(double value, TimeUnit units)
		{
			// Each unit setter first requires that the state's unit type match the setter, and
			// throws otherwise. This keeps, for example, a length from being written into a time
			// state.
			if (state.p().u() != global::Dorvetec.DorvetecEnums.UnitType.Time)
			{
				throw new InvalidOperationException();
			}
			// The incoming value is converted from the given unit using the model's unit filter
			// provider before it is stored.
			Value = UnitConverter.A(global::Dorvetec.DorvetecEnums.UnitType.Time, (int)units, (IUnitFilterProvider)state.Q().aS().p(), value);
		}

		[Obsolete("Use SetLengthValue")]
		public void SetValue(double value, global::GalteZa.LengthUnit units)
		{
			SetLengthValue(value, units);
		}

		public void SetLengthValue(double value, LengthUnit units)
		{
			if (state.p().u() != global::Dorvetec.DorvetecEnums.UnitType.Length)
			{
				throw new InvalidOperationException();
			}
			Value = UnitConverter.A(global::Dorvetec.DorvetecEnums.UnitType.Length, (int)units, (IUnitFilterProvider)state.Q().aS().p(), value);
		}

		[Obsolete("Use SetTravelRateValue")]
		public void SetValue(double value, global::GalteZa.TravelRateUnit units)
		{
			// Unlike the other obsolete overloads, this one checks and converts directly instead
			// of forwarding to SetTravelRateValue.
			if (state.p().u() != global::Dorvetec.DorvetecEnums.UnitType.TravelRate)
			{
				throw new InvalidOperationException();
			}
			Value = UnitConverter.A(global::Dorvetec.DorvetecEnums.UnitType.TravelRate, (int)units, (IUnitFilterProvider)state.Q().aS().p(), value);
		}

		public void SetTravelRateValue(double value, LengthUnit lengthUnits, TimeUnit timeUnits)
		{
			if (state.p().u() != global::Dorvetec.DorvetecEnums.UnitType.TravelRate)
			{
				throw new InvalidOperationException();
			}
			// Only some pairs of length and time units map to a travel-rate unit. An unsupported
			// pair is rejected before anything is written.
			if (!UnitConverter.A(lengthUnits, timeUnits, out TravelRateUnit travelRateUnits))
			{
				throw new InvalidOperationException("Not a supported combination of LengthUnit and TimeUnit");
			}
			Value = UnitConverter.A(global::Dorvetec.DorvetecEnums.UnitType.TravelRate, (int)travelRateUnits, (IUnitFilterProvider)state.Q().aS().p(), value);
		}

		public void SetTravelAccelerationValue(double value, LengthUnit lengthUnits, TimeUnit timeUnits)
		{
			if (state.p().u() != global::Dorvetec.DorvetecEnums.UnitType.TravelAcceleration)
			{
				throw new InvalidOperationException();
			}
			// The length and time units are combined into one unit code before conversion. No
			// supported-combination check is made here.
			Value = UnitConverter.A(global::Dorvetec.DorvetecEnums.UnitType.TravelAcceleration, UnitConverter.A((int)lengthUnits, (int)timeUnits), (IUnitFilterProvider)state.Q().aS().p(), value);
		}

		[Obsolete("Use SetVolumeValue")]
		public void SetValue(double value, global::GalteZa.VolumeUnit units)
		{
			SetVolumeValue(value, units);
		}

		public void SetVolumeValue(double value, VolumeUnit units)
		{
			if (state.p().u() != global::Dorvetec.DorvetecEnums.UnitType.Volume)
			{
				throw new InvalidOperationException();
			}
			Value = UnitConverter.A(global::Dorvetec.DorvetecEnums.UnitType.Volume, (int)units, (IUnitFilterProvider)state.Q().aS().p(), value);
		}

		[Obsolete("Use SetVolumeRateValue")]
		public void SetValue(double value, global::GalteZa.VolumeUnit volumeUnits, global::GalteZa.TimeUnit timeUnits)
		{
			SetVolumeRateValue(value, volumeUnits, timeUnits);
		}

		public void SetVolumeRateValue(double value, VolumeUnit volumeUnits, TimeUnit timeUnits)
		{
			if (state.p().u() != global::Dorvetec.DorvetecEnums.UnitType.VolumeRate)
			{
				throw new InvalidOperationException();
			}
			Value = UnitConverter.A(global::Dorvetec.DorvetecEnums.UnitType.VolumeRate, UnitConverter.A((int)volumeUnits, (int)timeUnits), (IUnitFilterProvider)state.Q().aS().p(), value);
		}

		[Obsolete("Use SetMassValue")]
		public void SetValue(double value, global::GalteZa.MassUnit units)
		{
			SetMassValue(value, units);
		}

		public void SetMassValue(double value, MassUnit units)
		{
			if (state.p().u() != global::Dorvetec.DorvetecEnums.UnitType.Mass)
			{
				throw new InvalidOperationException();
			}
			Value = UnitConverter.A(global::Dorvetec.DorvetecEnums.UnitType.Mass, (int)units, (IUnitFilterProvider)state.Q().aS().p(), value);
		}

		[Obsolete("Use SetMassRateValue")]
		public void SetValue(double value, global::GalteZa.MassUnit massUnits, global::GalteZa.TimeUnit timeUnits)
		{
			SetMassRateValue(value, massUnits, timeUnits);
		}

		public void SetMassRateValue(double value, MassUnit massUnits, TimeUnit timeUnits)
		{
			if (state.p().u() != global::Dorvetec.DorvetecEnums.UnitType.MassRate)
			{
				throw new InvalidOperationException();
			}
			Value = UnitConverter.A(global::Dorvetec.DorvetecEnums.UnitType.MassRate, UnitConverter.A((int)massUnits, (int)timeUnits), (IUnitFilterProvider)state.Q().aS().p(), value);
		}

		//
		// 摘要:
		//     Gets the name of a state variable
		public string Name => state.Name;

		//
		// 摘要:
		//     Gets or sets the state value as a double
		public double StateValue
		{
			get
			{
				// Thread check before touching the state. It raises DorvetecCrossThreadException when
				// called from the wrong thread.
				state.Q().r().l<DorvetecCrossThreadException>();
				return (double)state.ExpressionValue;
			}
			set
			{
				state.Q().r().l<DorvetecCrossThreadException>();
				state.ExpressionValue = (ExpressionNumber)value;
			}
		}

		internal RealState(ModelValue A_1)
		{
			state = A_1;
		}
	}

	/// <summary>
	/// Exposes a string state. StateValue views the text as a number using invariant culture, so
	/// "1.5" means 1.5 whatever the machine's locale.
	/// </summary>
	private class StringState : IStringState, IState
	{
		private StringStateVariable state;

		public string Value
		{
			get
			{
				state.Q().r().l<DorvetecCrossThreadException>();
				return state.N();
			}
			set
			{
				state.Q().r().l<DorvetecCrossThreadException>();
				state.a(value);
			}
		}

		public string Name => state.Name;

		public double StateValue
		{
			get
			{
				state.Q().r().l<DorvetecCrossThreadException>();
				double result = double.NaN;
				// Any text that does not parse, including empty text, yields NaN rather than an
				// exception.
				if (double.TryParse(state.N(), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
				{
					return result;
				}
				return double.NaN;
			}
			set
			{
				state.Q().r().l<DorvetecCrossThreadException>();
				// Written in invariant culture so that the getter can parse it back. For example,
				// 2.5 is stored as "2.5".
				state.a(value.ToString(CultureInfo.InvariantCulture));
			}
		}

		internal StringState(StringStateVariable A_1)
		{
			state = A_1;
		}
	}

	/// <summary>
	/// Wraps a date-time state variable. An unset value appears as DateTime.MinValue through Value
	/// and as NaN through StateValue.
	/// </summary>
	private class DateTimeState : IDateTimeState, IState
	{
		private DateTimeStateVariable state;

		public DateTime Value
		{
			get
			{
				state.Q().r().l<DorvetecCrossThreadException>();
				DateTime? dateTime = state.N();
				if (dateTime.HasValue)
				{
					return dateTime.Value;
				}
				// An empty state reads as DateTime.MinValue, which cannot be told apart from a
				// stored MinValue. Use NullableValue to detect an empty state.
				return DateTime.MinValue;
			}
			set
			{
				state.Q().r().l<DorvetecCrossThreadException>();
				state.A(value);
			}
		}
		//
		// 摘要:
		//     If a Nullable(DateTime) value has no value, the state value is set to NaN.
		public DateTime? NullableValue
		{
			// Unlike Value and StateValue, this accessor runs no thread check.
			get
			{
				return state.N();
			}
			set
			{
				state.A(value);
			}
		}
		//
		// 摘要:
		//     Gets the name of a state variable
		public string Name => state.Name;
		//
		// 摘要:
		//     Gets or sets the state value as a double. For a full time table state, this is
		//     hours since model time 0 (when the table was initialized). For a time only table
		//     state, this is hours since midnight
		public double StateValue
		{
			get
			{
				state.Q().r().l<DorvetecCrossThreadException>();
				if (state.N().HasValue)
				{
					// Hours are measured from the model's reference time. For example, if the
					// reference is midnight and the state holds 06:30 the same day, this returns
					// 6.5.
					return (state.N().Value - state.Q().aS().o().f()).TotalHours;
				}
				return double.NaN;
			}
			set
			{
				state.Q().r().l<DorvetecCrossThreadException>();
				// NaN is the inverse of the empty case in the getter: setting NaN clears the
				// state.
				if (double.IsNaN(value))
				{
					state.A(null);
				}
				else
				{
					// The hours are converted back to a date-time relative to the same reference
					// used by the getter.
					state.A(state.Q().aS().o().A(value));
				}
			}
		}

		internal DateTimeState(DateTimeStateVariable A_1)
		{
			state = A_1;
		}
	}

	/// <summary>
	/// Same behaviour as DateTimeState, but it wraps a DateTimeValueVariable instead of a
	/// DateTimeStateVariable.
	/// </summary>
	private class NullableDateTimeState : IDateTimeState, IState
	{
		private DateTimeValueVariable state;

		public DateTime Value
		{
			get
			{
				state.Q().r().l<DorvetecCrossThreadException>();
				DateTime? dateTime = state.N();
				if (dateTime.HasValue)
				{
					return dateTime.Value;
				}
				return DateTime.MinValue;
			}
			set
			{
				state.Q().r().l<DorvetecCrossThreadException>();
				state.A(value);
			}
		}
		//
		// 摘要:
		//     If a Nullable(DateTime) value has no value, the state value is set to NaN.
		public DateTime? NullableValue
		{
			get
			{
				return state.N();
			}
			set
			{
				state.A(value);
			}
		}
		//
		// 摘要:
		//     Gets the name of a state variable
		public string Name => state.Name;

		//
		// 摘要:
		//     Gets or sets the state value as a double. For a full time table state, this is
		//     hours since model time 0 (when the table was initialized). For a time only table
		//     state, this is hours since midnight
		public double StateValue
		{
			get
			{
				state.Q().r().l<DorvetecCrossThreadException>();
				if (state.N().HasValue)
				{
					return (state.N().Value - state.Q().aS().o().f()).TotalHours;
				}
				return double.NaN;
			}
			set
			{
				state.Q().r().l<DorvetecCrossThreadException>();
				if (double.IsNaN(value))
				{
					state.A(null);
				}
				else
				{
					state.A(state.Q().aS().o().A(value));
				}
			}
		}

		internal NullableDateTimeState(DateTimeValueVariable A_1)
		{
			state = A_1;
		}
	}

	private EvaluationResult model;

	public StateCollection(EvaluationResult model)
	{
		this.model = model;
	}
	//
	// 摘要:
	//     Gets a state with the specified name.
	//
	// 参数:
	//   name:
	//     The name of the state.
	//
	// 返回结果:
	//     An IState. If no state with the specified name is found, then null is returned.
	//
	// 异常:
	//   T:System.ArgumentException:
	//     Name length is zero
	//
	//   T:System.ArgumentNullException:
	//     Name is null
	[IndexerName("Item")]
	public IState this[string name]
	{
		get
		{
			// A null or empty name throws. An unmatched name returns null rather than throwing.
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			if (name.Length == 0)
			{
				throw new ArgumentException(Messages.apS, "name");
			}
			EnsureAttachedToTable();
			foreach (ModelItem state in model.DFj.DFc)
			{
				// Returns the first matching state in list order. Matching is done by
				// ExtensionMatcher, not by plain string equality.
				if (ExtensionMatcher.a(state.CwO.Name, name))
				{
					return WrapState(state.a(model));
				}
			}
			return null;
		}
	}
	//
	// 摘要:
	//     Returns the number of states
	public int Count
	{
		get
		{
			// Count runs no attachment check, so it still answers for a detached row.
			return model.DFj.DFc.Count;
		}
	}
	//
	// 摘要:
	//     Gets the state at the specified index (there are Count states).
	//
	// 参数:
	//   index:
	//     Index into collection.
	//
	// 返回结果:
	//     An IState.
	//
	// 异常:
	//   T:System.ArgumentOutOfRangeException:
	//     Index is not within [0, Count - 1].
	[IndexerName("Item")]
	public IState this[int index]
	{
		get
		{
			EnsureAttachedToTable();
			// An out-of-range index is passed straight to the underlying list, which raises the
			// exception.
			ModelItem state = model.DFj.DFc[index];
			return WrapState(state.a(model));
		}
	}
	//
	// 摘要:
	//     Gets an enumerator used for enumeration.
	//
	// 返回结果:
	//     An IEnumerator(IState).
	public IEnumerator<IState> GetEnumerator()
	{
		EnsureAttachedToTable();
		return new StateEnumerator(this, model);
	}
	//
	// 摘要:
	//     Gets an enumerator used for enumeration.
	//
	// 返回结果:
	//     An IEnumerator.
	IEnumerator IEnumerable.GetEnumerator()
	{
		EnsureAttachedToTable();
		return new StateEnumerator(this, model);
	}

	internal EvaluationResult GetOwner()
	{
		return model;
	}

	/// <summary>
	/// The order of the type tests matters: a more specific variable type must be tested before the
	/// RealState fallback catches it.
	/// </summary>
	internal IState WrapState(ModelValue A_1)
	{
		if (A_1 is StringStateVariable stringState)
		{
			return new StringState(stringState);
		}
		if (A_1 is DateTimeStateVariable dateTimeState)
		{
			return new DateTimeState(dateTimeState);
		}
		if (A_1 is DateTimeValueVariable dateTimeValue)
		{
			return new NullableDateTimeState(dateTimeValue);
		}
		return new RealState(A_1);
	}

	private void EnsureAttachedToTable()
	{
		// The check only applies when the owner is a table row. A row whose table link is null has
		// been removed, so access to its states is refused.
		if (model is TableRowData && model.efe == null)
		{
			throw new InvalidOperationException("This row is no longer part of a table");
		}
	}
}
