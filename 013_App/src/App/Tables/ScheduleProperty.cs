using System.Collections.Generic;
using System.Xml;

using AddInContexts;

using App.Expressions2;
using App.Facility;
using App.Memory;
using App.Model;

using AutoCompleteProviders;

using Csv;

using Parsing;

using DataFormat = Dorvetec.DataFormat;
using ScheduleType = Dorvetec.ScheduleType;

namespace App.Tables
{
  /// <summary>
  /// A reference to a schedule object
  /// </summary>
  [Dorvetec.Containers.PropertyDefinitionName("ScheduleProperty")]
  internal class ScheduleProperty : PropertyDefinition, GalteZa.IScheduleReferencePropertyDefinition, GalteZa.IScheduleReferenceTableColumn
  {
    /// <summary>
    /// Type of schedule this references (defaults to capacity schedule)
    /// </summary>
    private ScheduleType scheduleType;

    #region Contructors

    /// <summary>
    /// Construct the object given a name
    /// </summary>
    /// <param name="name">The name of the property</param>
    public ScheduleProperty(string name)
        : this(name, ScheduleType.CapacitySchedule)
    {
    }

    /// <summary>
    /// Construct the object given a name
    /// </summary>
    /// <param name="name">The name of the property</param>
    /// <param name="scheduleType">The type of schedule this references</param>
    public ScheduleProperty(string name, ScheduleType scheduleType)
        : base(name)
    {
      DataFormat = DataFormat.List;
      // Keeps the null string given for this definition, which the value provider puts first in
      // its list.
      duQ = NullString;
      this.scheduleType = scheduleType;
    }

    #endregion

    #region Category Properties

    /// <summary>
    /// Type to ScheduleType
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public ScheduleType TypeOfSchedule
    {
      get
      {
        return scheduleType;
      }
      // After a type change, the dependent location data and the null string are refreshed so they
      // match the new schedule type.
      set
      {
        scheduleType = value;

        duy.a(this);

        this.A("TypeOfSchedule", (PropertyDefinitionSet)null);
      }
    }

    #endregion

    #region Other Methods

    /// <summary>
    /// Get the Name of the Schedule grid type editor control to use
    /// </summary>
    public override string GetGridObjectClassName()
    {
      return ResourceStrings.aHW();
    }

    /// <summary>
    /// Create a property instance of for the definition of this sort
    /// </summary>
    /// <param name="owningObject">The object that owns this property instance (i.e. most commonly is the element instance)</param>
    public override PropertyInstance CreateInstance(TableRow owningObject)
    {
      return new PropertyAccessor(this, owningObject);
    }

    /// <summary>
    /// Get the provider of valid string values for this property, if this is a choice property.  For a choice property, this should return each string that could be used to describe an acceptable value.  The keys of this dictionary are the strings, the values can optionally be description of the string value.
    /// </summary>
    internal override IValueSource ValueProvider
    {
      get
      {
        return new ScheduleValueProvider(this);
      }
    }

    /// <summary>
    /// Get the description of the data type
    /// </summary>
    public override string GetGridObjectDescription()
    {
      return ResourceStrings.aHw();
    }

    /// <summary>
    /// Write out the schedule specific attributes to the xml
    /// </summary>
    protected override void WriteXmlAttributes(XmlWriter writer, XmlWriteContext xmlSerializationHelper, PropertyDefinitionSet projectSaveInfo)
    {
      base.WriteXmlAttributes(writer, xmlSerializationHelper, projectSaveInfo);

      // Capacity is the default and is not written. The reader leaves the constructor default when
      // the attribute is absent, so the written form loads back the same.
      if (TypeOfSchedule != ScheduleType.CapacitySchedule)
      {
        XmlHelper.a(writer, "ScheduleType", TypeOfSchedule.ToString());
      }
    }

    /// <summary>
    /// Read in the schedule specific attributes from the xml
    /// </summary>
    protected override void ReadXmlAttributes(XmlReader reader, LoadContext readerArgs, PropertyDefinitionSet projectLoadInfo)
    {
      base.ReadXmlAttributes(reader, readerArgs, projectLoadInfo);

      // SetTypeOfSchedule goes through the TypeOfSchedule setter, so loading also refreshes the
      // location factory and the null string.
      XmlHelper.A<ScheduleType>(reader, "ScheduleType", SetTypeOfSchedule);
    }

    /// <summary>
    /// Gets auto complete choices specified by this object
    /// </summary>
    /// <param name="autoCompleteChoices">The list of auto-complete choices to be added to</param>
    /// <param name="flags">flags describing the auto-complete request</param>
    /// <param name="definitionSpecifyingTheObject">the definition specifying the object that contains this (i.e. the element definition)</param>
    public override void GetAutoCompleteChoices(List<AutoCompleteChoice> autoCompleteChoices, AutoCompleteOptions flags, FacilityModel definitionSpecifyingTheObject)
    {
      // Choices to be had if context-specific behavior (i.e. this method) is not overridden go here.
      // Only add if the "if" condition is correct, since for a partial option, the user is required to know the full keyword.
      if (!flags.HasFlag(AutoCompleteOptions.Member10))
      {
        AutoCompleteChoice choice = new AutoCompleteChoice(DateTimeFunctionsProvider.GetInstance().GetName(), Dorvetec.AutoCompleteChoiceType.Keyword, 22, DateTimeFunctionsProvider.GetInstance().GetDescription(), null);
        choice.a(true);
        autoCompleteChoices.Add(choice);
      }

      // IMPORTANT:  If you overrode this method to get a context-specific behavior, you will also need to update the GetAutoCompleteObject method to handle those cases.

      base.GetAutoCompleteChoices(autoCompleteChoices, flags, definitionSpecifyingTheObject);
    }

    /// <summary>
    /// If not null, checks to see whether while setting the property to this string, an object should also be introduced to the model.  If so, this object is returned.
    /// </summary>
    /// <param name="value">the string value being set</param>
    /// <param name="flags">flags describing the type of automatic object insertion we want</param>
    /// <param name="definitionSpecifyingTheObject">the definition specifying the object that contains this (i.e. the element definition)</param>
    /// <returns>an object if one should be introduced for the given value; otherwise null</returns>
    public override IAutoCompleteSource GetAutoCompleteObject(string value, AutoCompleteOptions flags, FacilityModel definitionSpecifyingTheObject)
    {
      // The name is compared with NameComparer instead of ordinary string equality, and any other
      // value introduces no object.
      if (NameComparer.A(DateTimeFunctionsProvider.GetInstance().GetName(), value))
      {
        return DateTimeFunctionsProvider.GetInstance();
      }

      return null;
    }

    /// <summary>
    /// Set the type of schedule this references
    /// </summary>
    /// <param name="typeOfSchedule">the new value</param>
    private void SetTypeOfSchedule(ScheduleType typeOfSchedule)
    {
      TypeOfSchedule = typeOfSchedule;
    }

    #endregion
  }
}
