/*
 * Base for rule property definitions that keep lists of default sub property values. There is one
 * list of the rule's own, plus per-context lists reached through BagNode lookups.
 * LoadDefaultValueFrom snapshots the inner rule's current property values into the list for a
 * context. It returns a tuple of the old entries, the new entries, the context and the base
 * default. RestoreDefaultValue puts the old entries back and returns the tuple with the two lists
 * swapped, so applying its result again reapplies the snapshot.
 */
using System;
using App.Bindings;
using App.Model;
using ValueProviders;

namespace App.Tables
{
   abstract class DynamicRuleBase : PropertyDefinition
   {
      private DynamicPropertyDefaultValueList defaultValues;

      internal abstract PropertyGridContext FindPropBagDefByName(string name);

      public DynamicRuleBase(string name) : base(name)
      {
         SetBag(new DynamicPropertyDefaultValueList(this, duy));
      }

      internal DynamicPropertyDefaultValueList GetBag()
      {
         return defaultValues;
      }

      internal void SetBag(DynamicPropertyDefaultValueList value)
      {
         defaultValues = value;
      }

      public DynamicPropertyDefaultValueList FindNearestBag(PropertyDefinitionSet relevantContext)
      {
         // Walks from the matching node up through its parents and returns the first list that is
         // non-null and non-empty. An empty list therefore inherits from its parent; if no node
         // qualifies, the rule's own list is used.
         for (BagNode activeBag = A(dup, relevantContext); activeBag !=null ; activeBag = activeBag.GetParent())
         {
            if (activeBag.GetDefaultValues() != null && activeBag.GetDefaultValues().Count > 0)
               return activeBag.GetDefaultValues();
         }

         return GetBag();
      }

      /// <summary>
      /// returns the backing location of the list of defaults for a relevant context
      /// </summary>
      public DynamicPropertyDefaultValueList GetBagFor(PropertyDefinitionSet relevantContext)
      {
         // The cast to object forces a reference comparison, bypassing any overloaded equality
         // operator.
         if ((object)relevantContext == duy)
            return GetBag();


         // Unlike FindNearestBag, this does not walk up the parents: the matching node's list is
         // returned as is, even when empty.
         BagNode defFound = A(dup, relevantContext);
         if (defFound != null)
            return defFound.GetDefaultValues();

         return GetBag();
      }

      public override object LoadDefaultValueFrom(PropertyInstance bag, PropertyDefinitionSet context)
      {
         object modDefault = base.LoadDefaultValueFrom(bag, context);

         IRulePropertySource ruleBagContext = bag as IRulePropertySource;
         if (ruleBagContext.InnerRulePropertyBag == null)
         {
            // With no inner bag, the null lists make RestoreDefaultValue leave every list
            // untouched while it still restores the base default.
            return Tuple.Create<DefaultSubPropertyValue[], DefaultSubPropertyValue[], PropertyDefinitionSet, object>(null, null, null, modDefault);
         }
         else
         {
            PendingOperation innerProps = new PendingOperation(null, false, null, null);

            foreach (PropertyInstance innerProp in ruleBagContext.InnerRulePropertyBag.dVz.BY())
            {
               innerProp.LoadInitialPropertyValue(innerProps, null, PropertyInstance.InitialValueSource.fbj);
            }

            DynamicPropertyDefaultValueList defaultVals = GetBagFor(context);
            // ToArray copies the references before Clear, so the old entries survive in the
            // snapshot.
            DefaultSubPropertyValue[] old = defaultVals.ToArray();
            defaultVals.Clear();

            foreach (NameValueProperty prop in innerProps.GetValues())
            {
               // Each new entry is bound to this rule and to the context it was loaded for.
               defaultVals.Add(new DefaultSubPropertyValue(this, context) { Name = prop.GetPropertyName(), Value = prop.PropertyValue });
            }

            DefaultSubPropertyValue[] now = defaultVals.ToArray();

            return Tuple.Create<DefaultSubPropertyValue[], DefaultSubPropertyValue[], PropertyDefinitionSet, object>(old, now, context, modDefault);
         }
      }

      public override object RestoreDefaultValue(object current)
      {
         Tuple<DefaultSubPropertyValue[], DefaultSubPropertyValue[], PropertyDefinitionSet, object> backup = current as Tuple<DefaultSubPropertyValue[], DefaultSubPropertyValue[], PropertyDefinitionSet, object>;
         if (backup != null)
         {
            DefaultSubPropertyValue[] old = backup.Item1;
            DefaultSubPropertyValue[] now = backup.Item2;
            PropertyDefinitionSet context = backup.Item3;
            object modDefault = backup.Item4;

            if (old != null)
            {
               DynamicPropertyDefaultValueList defaultVals = GetBagFor(context);
               defaultVals.Clear();
               foreach (DefaultSubPropertyValue val in old)
               {
                  defaultVals.Add(val);
               }
            }

            modDefault = base.RestoreDefaultValue(modDefault);

            // The lists are swapped. For example, with old [A] and now [B], this restore leaves
            // [A] and returns ([B], [A]), and restoring that tuple puts [B] back.
            return Tuple.Create<DefaultSubPropertyValue[], DefaultSubPropertyValue[], PropertyDefinitionSet, object>(now, old, context, modDefault);
         }

         // Any value that is not the tuple built by LoadDefaultValueFrom yields null without
         // touching any list.
         return null;

      }
   }
}
