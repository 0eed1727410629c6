/*
 * Holds one name/value pair that overrides the default of a sub property for a dynamic rule. The
 * pair is edited in the property grid and stored as a DefaultDynamicPropertyValue XML element. In
 * the grid, the Name row offers suggestions from GetSubPropertyNames, which gathers the visible
 * sub property names of the rules the owner reports. DynamicRuleBase builds these pairs when it
 * snapshots inner rule values. FromXml builds a pair only when the reader is positioned on the
 * matching element and a parent rule is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GalteZa;
using Dorvetec;
using App.Tables;
using ValueProviders;
using Parsing;
using PropertyGrid;
using AddInContexts;

namespace App.Model
{
   class DefaultSubPropertyValue : IGridObject, IUserRuleDynamicPropertyDefaultValue
   {
      /// <summary>
      /// The owning rule is used only to look up rule names and their property definitions when
      /// building name suggestions.
      /// </summary>
      private readonly DynamicRuleBase owner;
      private readonly PropertyDefinitionSet definitionContext;
      private string propertyName;
      private string propertyValue;
      private const string XmlElementName = "DefaultDynamicPropertyValue";

      public DefaultSubPropertyValue(DynamicRuleBase owner, PropertyDefinitionSet context)
      {
         this.owner = owner;
         definitionContext = context;
      }

      #region IUserRuleDynamicPropertyDefaultValue Members

      public string Name
      {
         get { return propertyName; }
         set { propertyName = value; }
      }

      public string Value
      {
         get { return propertyValue; }
         set { propertyValue = value; }
      }

      /// <summary>
      /// Returns the sorted names of the visible sub properties of the rules, offered as suggestions
      /// </summary>
      private string[] GetSubPropertyNames()
      {
         string[] ruleNames = owner.a(owner.HXD);

         // A null rule-name result yields an empty array rather than null, so the grid's
         // suggestion list always receives an array.
         if (ruleNames != null)
         {
            var uniqueList = new List<string>();
            foreach (string rulename in ruleNames)
            {
               PropertyGridContext prop = owner.FindPropBagDefByName(rulename);

               if (prop != null)
               {
                  foreach (PropertyDefinition innerProp in prop.Bw())
                  {
                     // Hidden definitions are skipped. The Contains check keeps a name shared by
                     // several rules to one entry, so rules with {Speed, Color} and {Color, Size}
                     // yield Color once.
                     if (innerProp.Visible == true && !uniqueList.Contains(innerProp.Name))
                        uniqueList.Add(innerProp.Name);
                  }
               }
            }

            // The default string ordering is applied, so the example above becomes Color, Size,
            // Speed.
            return uniqueList.OrderBy(s => s).ToArray();
         }
         return Array.Empty<string>();
      }

      #endregion IUserRuleDynamicPropertyDefaultValue Members

      /// <summary>
      /// Writes exactly one element holding Name and then Value. ReadElements looks for the same
      /// two names, so both sides must change together.
      /// </summary>
      public void WriteXml(XmlWriter writer, XmlWriteContext writeContext)
      {
         writer.WriteStartElement(XmlElementName);
         XmlHelper.B(writer, "Name", Name);
         XmlHelper.B(writer, "Value", Value);

         writer.WriteEndElement();
      }

      public bool ReadXml(XmlReader reader, LoadContext loadContext)
      {
         // ReadElements is passed as a callback, and SetName and SetValue assign through the
         // properties.
         return XmlHelper.A(reader, XmlElementName, ReadElements, null);
      }

      private void ReadElements(XmlReader reader)
      {
         XmlHelper.A(reader, "Name", SetName);
         XmlHelper.A(reader, "Value", SetValue);
      }

      private void SetName(string name)
      {
         Name = name;
      }

      private void SetValue(string value)
      {
         Value = value;
      }

      public override string ToString()
      {
         // A missing Name or Value is shown as resource text, so the display string is never built
         // from null.
         return (Name ?? ResourceStrings.GW()) + ": " + (Value ?? ResourceStrings.Gw());
      }

      #region IPropertyGridObject Members

      public string GetGridObjectClassName()
      {
         return "Default Sub Property Value";
      }

      public string GetGridObjectInstanceName()
      {
         return "Default Sub Property Value";
      }

      public string GetGridObjectDescription()
      {
         return "The default value override for a sub property of a possible user defined rule.";
      }

      #endregion IPropertyGridObject Members

      #region IPropertyGridDescribable Members

      public GridItemList GetGridPropertyItemList(GridItemList propertyItems, PropertyGridContext instance)
      {
         PropertyGridItem category = propertyItems.AddCategory(ResourceStrings.DE());

         // The Name row uses an edit-list feel and passes GetSubPropertyNames, which is called to
         // fill its suggestions. The Value row is plain text with no suggestion source.
         propertyItems.Add(new PropertyGridItem(ResourceStrings.aiT(), category, Name, Name, PropertyGridFeel.editlist, ResourceStrings.ais(),
                                  new GridPropertyBase<string>(delegate { return Name; }, delegate(string st) { Name = st; }, GetSubPropertyNames)));

         propertyItems.Add(new PropertyGridItem(ResourceStrings.aiR(), category, Value, Value, PropertyGridFeel.edit, ResourceStrings.aiq(),
                                  new GridPropertyBase<string>(delegate { return Value; }, delegate(string st) { Value = st; }, null, null, null, null, null, null, null)));
         return propertyItems;
      }

      public static DefaultSubPropertyValue FromXml(XmlReader reader, LoadContext loadContext, DynamicRuleBase parent, PropertyDefinitionSet context)
      {
         // Returns null when the element name differs or no parent is given, so callers must check
         // the result. A pair that is built keeps the passed context.
         if (reader.Name == XmlElementName && parent != null)
         {
            DefaultSubPropertyValue outProp = new DefaultSubPropertyValue(parent, context);
            outProp.ReadXml(reader, loadContext);
            return outProp;
         }

         return null;
      }

      #endregion IPropertyGridDescribable Members
   }
}
