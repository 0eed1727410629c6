/*
 * Builds, for a given unit type, a wrapper that exposes one integer unit code kept on some owner
 * object as typed unit properties. The caller passes the owner plus a getter and a setter
 * delegate. UnitAccessor stores those three and routes every read and write through them, so a
 * wrapper holds no unit value of its own and always reflects the owner's current code. Single-unit
 * types cast the code to their enum. Rate types split it with UnitConverter into numerator and
 * denominator parts. Currency types convert it to and from names.
 */
using global::Csv;
using Dorvetec;
using GalteZa;
using Dorvetec.DorvetecEnums;
using System;
namespace App.Expressions2
{
  internal static class UnitFactory<T0>
  {
    /// <summary>
    /// Picks the wrapper class that matches the unit type; Weight and WeightFlowRate get the Mass
    /// wrappers. Unspecified, and any UnitType value not listed in the switch, leaves the result
    /// null, so callers must be ready for a null unit.
    /// </summary>
    public static IUnitBase Create(UnitType aa, T0 ab, Func<T0, int> ac, Action<T0, int> ad)
    {
      IUnitBase ae = null;
      switch (aa)
      {
        case UnitType.Time:
        ae = new TimeUnitWrapper(ab, ac, ad);
        break;

        case UnitType.TravelRate:
        ae = new TravelRateUnitWrapper(ab, ac, ad);
        break;

        case UnitType.TravelAcceleration:
        ae = new TravelAccelerationUnitWrapper(ab, ac, ad);
        break;

        case UnitType.Length:
        ae = new LengthUnitWrapper(ab, ac, ad);
        break;

        case UnitType.Currency:
        ae = new CurrencyUnitWrapper(ab, ac, ad);
        break;

        case UnitType.CurrencyPerTimeUnit:
        ae = new CurrencyPerTimeUnitWrapper(ab, ac, ad);
        break;

        case UnitType.Volume:
        ae = new VolumeUnitWrapper(ab, ac, ad);
        break;

        case UnitType.VolumeFlowRate:
        ae = new VolumeFlowRateUnitWrapper(ab, ac, ad);
        break;

        case UnitType.Weight:
        ae = new MassUnitWrapper(ab, ac, ad);
        break;

        case UnitType.WeightFlowRate:
        ae = new MassFlowRateUnitWrapper(ab, ac, ad);
        break;

        case UnitType.Unspecified:
        break;
      }

      return ae;
    }

    /// <summary>
    /// Shared base of every wrapper. GetValue and SetValue are protected, so only the wrapper
    /// classes touch the raw code, and each access calls the owner's delegate again rather than
    /// caching the code.
    /// </summary>
    private class UnitAccessor
    {
      private readonly T0 owner;

      private readonly Func<T0, int> getter;

      private readonly Action<T0, int> setter;

      public UnitAccessor(T0 aa, Func<T0, int> ab, Action<T0, int> ac)
      {
        this.owner = aa;
        this.getter = ab;
        this.setter = ac;
      }

      protected int GetValue()
      {
        return this.getter(this.owner);
      }

      protected void SetValue(int aa)
      {
        this.setter(this.owner, aa);
      }
    }

    private class TimeUnitWrapper : UnitAccessor, ITimeUnit, IUnitBase
    {
      internal TimeUnitWrapper(T0 aa, Func<T0, int> ab, Action<T0, int> ac)
      : base (aa, ab, ac)
      {
      }

      /// <summary>
      /// A plain cast in both directions with no range check, so any int the getter yields becomes
      /// a TimeUnit value even if it names no member.
      /// </summary>
      public TimeUnit Time
      {
        get
        {
          return (TimeUnit)this.GetValue();
        }

        set
        {
          this.SetValue((int)value);
        }
      }
    }

    private class LengthUnitWrapper : UnitAccessor, ILengthUnit, IUnitBase
    {
      internal LengthUnitWrapper(T0 aa, Func<T0, int> ab, Action<T0, int> ac)
      : base (aa, ab, ac)
      {
      }

      public LengthUnit Length
      {
        get
        {
          return (LengthUnit)this.GetValue();
        }

        set
        {
          this.SetValue((int)value);
        }
      }
    }

    private class TravelRateUnitWrapper : UnitAccessor, ITravelRateUnit, IUnitBase
    {
      internal TravelRateUnitWrapper(T0 aa, Func<T0, int> ab, Action<T0, int> ac)
      : base (aa, ab, ac)
      {
      }

      public TravelRateUnit TravelRate
      {
        get
        {
          return (TravelRateUnit)this.GetValue();
        }

        set
        {
          this.SetValue((int)value);
        }
      }
    }

    private class TravelAccelerationUnitWrapper : UnitAccessor, ITravelAccelerationUnit, IUnitBase
    {
      internal TravelAccelerationUnitWrapper(T0 aa, Func<T0, int> ab, Action<T0, int> ac)
      : base (aa, ab, ac)
      {
      }

      /// <summary>
      /// The numerator part of the stored code is the length unit. The setter re-reads the current
      /// code to keep its denominator part and recombines, so setting Length leaves Time as it was.
      /// </summary>
      public LengthUnit Length
      {
        get
        {
          return (LengthUnit)UnitConverter.GetNumerator(this.GetValue());
        }

        set
        {
          this.SetValue(UnitConverter.Combine((int)value, UnitConverter.GetDenominator(this.GetValue())));
        }
      }

      /// <summary>
      /// The mirror of Length: the setter keeps the current numerator part and replaces only the
      /// denominator, so setting Time leaves Length as it was.
      /// </summary>
      public TimeUnit Time
      {
        get
        {
          return (TimeUnit)UnitConverter.GetDenominator(this.GetValue());
        }

        set
        {
          this.SetValue(UnitConverter.Combine(UnitConverter.GetNumerator(this.GetValue()), (int)value));
        }
      }
    }

    private class CurrencyUnitWrapper : UnitAccessor, ICurrencyUnit, IUnitBase
    {
      internal CurrencyUnitWrapper(T0 aa, Func<T0, int> ab, Action<T0, int> ac)
      : base (aa, ab, ac)
      {
      }

      /// <summary>
      /// Currency is exposed as a name rather than an enum: the getter turns the code into a name
      /// with ToName, and the setter parses a name back with FromName, passing false as the third
      /// argument, the same call NumericProperty makes for named units.
      /// </summary>
      public string Currency
      {
        get
        {
          return UnitConverter.ToName(UnitType.Currency, this.GetValue());
        }

        set
        {
          this.SetValue(UnitConverter.FromName(UnitType.Currency, value, false));
        }
      }
    }

    private class CurrencyPerTimeUnitWrapper : UnitAccessor, ICurrencyPerTimeUnit, IUnitBase
    {
      internal CurrencyPerTimeUnitWrapper(T0 aa, Func<T0, int> ab, Action<T0, int> ac)
      : base (aa, ab, ac)
      {
      }

      /// <summary>
      /// Handled as one named unit under the CurrencyPerTimeUnit type, not split into numerator and
      /// denominator parts like the other rate wrappers.
      /// </summary>
      public string CurrencyPerTimeUnit
      {
        get
        {
          return UnitConverter.ToName(UnitType.CurrencyPerTimeUnit, this.GetValue());
        }

        set
        {
          this.SetValue(UnitConverter.FromName(UnitType.CurrencyPerTimeUnit, value, false));
        }
      }
    }

    private class VolumeUnitWrapper : UnitAccessor, IVolumeUnit, IUnitBase
    {
      internal VolumeUnitWrapper(T0 aa, Func<T0, int> ab, Action<T0, int> ac)
      : base (aa, ab, ac)
      {
      }

      public VolumeUnit Volume
      {
        get
        {
          return (VolumeUnit)this.GetValue();
        }

        set
        {
          this.SetValue((int)value);
        }
      }
    }

    private class VolumeFlowRateUnitWrapper : UnitAccessor, IVolumeFlowRateUnit, IUnitBase
    {
      internal VolumeFlowRateUnitWrapper(T0 aa, Func<T0, int> ab, Action<T0, int> ac)
      : base (aa, ab, ac)
      {
      }

      /// <summary>
      /// Same split as TravelAccelerationUnitWrapper: volume sits in the numerator part and time in
      /// the denominator, and each setter keeps the other part.
      /// </summary>
      public VolumeUnit Volume
      {
        get
        {
          return (VolumeUnit)UnitConverter.GetNumerator(this.GetValue());
        }

        set
        {
          this.SetValue(UnitConverter.Combine((int)value, UnitConverter.GetDenominator(this.GetValue())));
        }
      }

      public TimeUnit Time
      {
        get
        {
          return (TimeUnit)UnitConverter.GetDenominator(this.GetValue());
        }

        set
        {
          this.SetValue(UnitConverter.Combine(UnitConverter.GetNumerator(this.GetValue()), (int)value));
        }
      }
    }

    private class MassUnitWrapper : UnitAccessor, IMassUnit, IUnitBase
    {
      internal MassUnitWrapper(T0 aa, Func<T0, int> ab, Action<T0, int> ac)
      : base (aa, ab, ac)
      {
      }

      public MassUnit Mass
      {
        get
        {
          return (MassUnit)this.GetValue();
        }

        set
        {
          this.SetValue((int)value);
        }
      }
    }

    private class MassFlowRateUnitWrapper : UnitAccessor, IMassFlowRateUnit, IUnitBase
    {
      internal MassFlowRateUnitWrapper(T0 aa, Func<T0, int> ab, Action<T0, int> ac)
      : base (aa, ab, ac)
      {
      }

      /// <summary>
      /// Same split again: mass sits in the numerator part, time in the denominator.
      /// </summary>
      public MassUnit Mass
      {
        get
        {
          return (MassUnit)UnitConverter.GetNumerator(this.GetValue());
        }

        set
        {
          this.SetValue(UnitConverter.Combine((int)value, UnitConverter.GetDenominator(this.GetValue())));
        }
      }

      public TimeUnit Time
      {
        get
        {
          return (TimeUnit)UnitConverter.GetDenominator(this.GetValue());
        }

        set
        {
          this.SetValue(UnitConverter.Combine(UnitConverter.GetNumerator(this.GetValue()), (int)value));
        }
      }
    }
  }
}
