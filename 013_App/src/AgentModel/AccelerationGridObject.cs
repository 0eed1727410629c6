/*
 * Defines an acceleration state whose editable values are an initial acceleration and an
 * acceleration duration. These two values are shown in the property grid, written to and read from
 * XML, and given unit types for display. At run time, CreateInstance wraps the definition in an
 * AccelerationStateInstance, which gives each running element a StateElement.
 * MotionStateComparer.GetInitialValue then casts the element's definition back to this class and
 * starts a KinematicState from Value, RateValue, AccelerationValue and DurationValue. That state's
 * phase end time is its start time plus DurationValue.
 */
using AgentStatistics;
using System.Reflection;
using System.Xml;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using App.Facility;
using App.Model;
using App.Expressions3;
using AddInContexts;
using PropertyGrid;
using ValueProviders;
using Parsing;

namespace AgentModel
{
   class AccelerationGridObject : RateProperties
   {
      static AccelerationGridObject(){
      }
      /// <summary>
      /// Both parameters start at 0.0. The accessors below read acceleration from numericValues[1]
      /// and duration from numericValues[2], and GetUnitTypeForParameter uses the same two indices,
      /// so these registrations must line up with those slots.
      /// </summary>
      public AccelerationGridObject(string name, bool defaultProperty, bool propertyStateProperty) : base(name, defaultProperty, propertyStateProperty)
      {
         AddParameter("Acceleration", 0.0, ResourceStrings.hT());
         AddParameter("AccelerationDuration", 0.0, ResourceStrings.ht());
      }
      #region property get/set overrides
      [Obfuscation(Exclude = true)]
      public double AccelerationValue
      {
         get { return numericValues[1]; }
         set
         {
            // The value is stored first and the change is announced second. The grid delegates and
            // the XML reader both assign through this setter, so editing a value and loading one
            // both raise the notification.
            numericValues[1] = value;
            NotifyPropertyChanged("AccelerationValue");
         }
      }

      [Obfuscation(Exclude = true)]
      public double DurationValue
      {
         get { return numericValues[2]; }
         set
         {
            numericValues[2] = value;
            NotifyPropertyChanged("DurationValue");
         }
      }
      #endregion

      public override StateValueProperty CreateInstance(StateValueList host)
      {
         return new AccelerationStateInstance(this, host);
      }

      #region IPropertyGridObject Members

      public override string GetGridObjectClassName()
      {
         return ResourceStrings.aId();
      }

      public override string GetGridObjectDescription()
      {
         return ResourceStrings.aID();
      }
      #endregion

      #region IPropertyGridDescribable Members

      protected override int LastPropertyNumber
      {
         get
         {
            return base.LastPropertyNumber - 2;
         }
      }

      public override GridItemList GetGridPropertyItemList(GridItemList propertyItems, PropertyGridContext instance)
      {
         // The base rows are added first, then a new category holding the two numeric rows.
         // MoveSpecialPropertiesLast runs only after every Add, so it reorders the complete list.
         base.GetGridPropertyItemList(propertyItems, instance);

         PropertyGridItem category = propertyItems.AddCategory(ResourceStrings.df());

         // The row's getter and setter delegates go through the properties rather than
         // numericValues, so a grid edit also raises NotifyPropertyChanged.
         propertyItems.Add(new PropertyGridItem(ResourceStrings.aIf(), category, AccelerationValue, 0.0, PropertyGridFeel.none, ResourceStrings.aIe(),
            new GridPropertyBase<double>(delegate { return AccelerationValue; }, delegate(double d) { AccelerationValue = d; }, null, null, null, null, null, null, null)));

         propertyItems.Add(new PropertyGridItem(ResourceStrings.aIF(), category, DurationValue, 0.0, PropertyGridFeel.none, ResourceStrings.aIE(),
            new GridPropertyBase<double>(delegate { return DurationValue; }, delegate(double d) { DurationValue = d; }, null, null, null, null, null, null, null)));

         MoveSpecialPropertiesLast(propertyItems, instance);

         return propertyItems;
      }

      #endregion

      #region IGraphic Members

      public override int IconIndex
      {
         get
         {
            return 2;
         }
      }
      #endregion

      /// <summary>
      /// Index 1 takes a unit derived from this state's own unit type, and index 2 is always time.
      /// Any other index falls back to the base mapping.
      /// </summary>
      public override UnitType GetUnitTypeForParameter(int index)
      {
         if (index == 1) //acceleration
         {
            return ValueFormatter.a(GetUnitType());
         }
         else if (index == 2) //time
            return UnitType.Time;
         else
            return base.GetUnitTypeForParameter(index);
      }

      #region XML Methods

      /// <summary>
      /// The two attributes are written after the base attributes. ReadXmlAttributes reads the same
      /// names, InitialAcceleration and InitialDuration, so renaming one side breaks the round
      /// trip.
      /// </summary>
      protected override void WriteXmlAttributes(XmlWriter writer, XmlWriteContext idMap)
      {
         base.WriteXmlAttributes(writer, idMap);
         XmlHelper.A(writer, "InitialAcceleration", AccelerationValue, 0.0);
         XmlHelper.A(writer, "InitialDuration", DurationValue, 0.0);
      }

      protected override void ReadXmlAttributes(XmlReader reader, LoadContext idMap)
      {
         base.ReadXmlAttributes(reader, idMap);
         // Loaded values go through the property setters, so loading also fires change
         // notifications.
         XmlHelper.A(reader, "InitialAcceleration", delegate(double d) { AccelerationValue = d; });
         XmlHelper.A(reader, "InitialDuration", delegate(double d) { DurationValue = d; });
      }
      #endregion
   }

   /// <summary>
   /// The instance of an acceleration state on an object, as PoseElementInstance is for a pose
   /// state: each running element gets the kinematic state (StateElement) whose comparer starts it
   /// from the state's value, rate, acceleration and duration.
   /// </summary>
   internal class AccelerationStateInstance : App.Facility.ObjectItem
   {
      public AccelerationStateInstance(AccelerationGridObject definition, StateValueList host) : base(definition, host)
      {
      }

      /// <summary>
      /// Every call returns a new StateElement bound to this instance and the given element, so
      /// elements never share run state.
      /// </summary>
      public override StateRunSpace CreateStateRunSpace(App.Elements.ElementRunSpace element)
      {
         return new App.Bindings.StateElement(this, element);
      }
   }
}
