/*
 * Defines the storage bin element type and the expression functions that read a bin's state during
 * a run. The constructor registers three capacity expression properties and three current-capacity
 * state variables on the definition. Every function casts the ElementRunSpace it receives to
 * StorageRunSpaceBase, then reads one of its figures or calls one of its queries, so the run space
 * passed in must be of that type. CreateInstance and Create build StorageBinInstance objects, and
 * those objects create the StorageRunSpaceBase that the functions later read. Two collection
 * sources let expressions enumerate a run space's quants and allocations.
 */
using System;
using System.Collections.Generic;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using AddInContexts;
using AgentStatistics;
using App.Collections;
using App.Elements;
using App.FunctionBases;
using App.Inventory;
using App.Model;
using App.Properties;
using AutoCompleteProviders;
using Constraints;
using Csv;
using Engine;

namespace App.Storage
{
    // Begin StorageBin.cs
    internal class StorageBinElement : ElementDefinitionBase
    {
        #region DefinitionContents
        /// <summary>
        /// The constructor registers the properties and states on this definition. The order in
        /// which the three capacity properties are added matters, because StorageBinInstance binds
        /// them back by position.
        /// </summary>
        public StorageBinElement(ModelContext container)
            : base("StorageBin", container)
        {
            Image = ResourceStrings.StorageBinIcon();

            // Add Capacity properties
            ExpressionPropertyDefinition volume = new ExpressionPropertyDefinition("InitialVolumeCapacity")
            {
                DisplayName = ResourceStrings.InitialVolumeCapacityDisplayName(),
                Description = ResourceStrings.InitialVolumeCapacityDescription(),
                CategoryName = ResourceStrings.DefaultCategoryName(),
                DefaultString = "Infinity"
            };
            // The volume capacity's default text is Infinity. Its unit type marks the value as a
            // volume, as the weight and total properties below are marked as weight and
            // unspecified.
            volume.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Volume);

            ExpressionPropertyDefinition weight = new ExpressionPropertyDefinition("InitialWeightCapacity")
            {
                DisplayName = ResourceStrings.InitialWeightCapacityDisplayName(),
                Description = ResourceStrings.InitialWeightCapacityDescription(),
                CategoryName = ResourceStrings.DefaultCategoryName(),
                DefaultString = "Infinity"
            };
            weight.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Weight);

            ExpressionPropertyDefinition total = new ExpressionPropertyDefinition("InitialTotalCapacity")
            {
                DisplayName = ResourceStrings.InitialTotalCapacityDisplayName(),
                Description = ResourceStrings.InitialTotalCapacityDescription(),
                CategoryName = ResourceStrings.DefaultCategoryName(),
                DefaultString = "Infinity"
            };
            total.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Unspecified);

            // These are appended after any properties the base definition already added.
            // StorageBinInstance.BindPropertyInstanceReferences reads them back in this volume,
            // weight, total order, starting from the index where the base class stops. Reordering
            // these calls without changing that method would bind the wrong property to each
            // field.
            GetPropertyDefinitions().Add(volume);
            GetPropertyDefinitions().Add(weight);
            GetPropertyDefinitions().Add(total);

            // Add states for the current free capacity
            StateVariable2 volumeRem = new StateVariable2("CurrentVolumeCapacity", false, false, NumericDataType.Real)
            {
                Description = ResourceStrings.CurrentVolumeCapacityDescription()
            };
            volumeRem.SetUnitType(UnitType.Volume);

            StateVariable2 weightRem = new StateVariable2("CurrentWeightCapacity", false, false, NumericDataType.Real)
            {
                Description = ResourceStrings.CurrentWeightCapacityDescription()
            };
            weightRem.SetUnitType(UnitType.Weight);

            StateVariable2 totalRem = new StateVariable2("CurrentTotalCapacity", false, false, NumericDataType.Real)
            {
                Description = ResourceStrings.CurrentTotalCapacityDescription()
            };
            totalRem.SetUnitType(UnitType.Unspecified);

            // The three state variables are stored separately from the properties, so their order
            // does not affect the property binding in StorageBinInstance.
            GetStates().Add(volumeRem);
            GetStates().Add(weightRem);
            GetStates().Add(totalRem);
        } // end StorageBinElement()
        #region IEnumerable
        /// <summary>
        /// The method yields two named sources that expressions can browse. Each source's lambda
        /// casts the run space to StorageRunSpaceBase when the collection is read, not when the
        /// source is built.
        /// </summary>
        protected override IEnumerable<IExpressionItem> BuildExpressionResultCollectionProviders()
        {

            yield return new CollectionItemSource<StockQuant2>("CurrentStockQuants",
                ElementIconIndex.StockQuant,
                e => ((StorageRunSpaceBase)e).Quants);

            // The filter accepts every Marker in Allocations, and each one is converted to an
            // ExpressionValue so that expressions receive reservation references.
            yield return new ListItemSource<Marker>("CurrentStockReservations",
                ExpressionResultType.StorageStockReservationReference,
                e => true,
                e => ((StorageRunSpaceBase)e).Allocations,
                m => (ExpressionValue)m);
        }
        #endregion
        #region Instances and Functions
        /// <summary>
        /// Looks up the cached StorageBinElement definition for the given context, then lets it
        /// create the named instance. The cast holds because CreateInstance below always returns a
        /// StorageBinInstance.
        /// </summary>
        public static StorageBinInstance Create(string n, ModelContext factory)
        {
            StorageBinInstance s = (StorageBinInstance)GetCachedDefinition(typeof(StorageBinElement),
                                                                           factory).CreateInstance(n);

            return s;
        }// end Create()
        public override System.Type ElementType
        {
            get
            { return typeof(StorageBinInstance); }
        }
        public override System.Type RunSpaceType
        {
            get
            { return typeof(StorageRunSpaceBase); }
        }

        /// <summary>
        /// Every instance created here gets private scope, whatever name is passed in.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new StorageBinInstance(this, name, ElementScope.Private);
        }


        // /IMPLEMENTED FUNCTIONS BEGIN /////////////////////////////////////////////// 
        // .............................................Section CapacityUsage  
        [ElementFunction("CurrentVolumeCapacityAvailable")]
        public static double CurrentVolumeCapacityAvailable(ElementRunSpace element, IRunSpaceContext run)
        {
            // The function returns the run space's AvailableOnHand figure. The cast throws
            // InvalidCastException when element is not a StorageRunSpaceBase, and the same holds
            // for every function below.
            return ((StorageRunSpaceBase)element).AvailableOnHand;
        }
        [ElementFunction("CurrentWeightCapacityAvailable")]
        public static double CurrentWeightCapacityAvailable(ElementRunSpace element, IRunSpaceContext run)
        {
            // The function returns the run space's AvailableOnOrder figure.
            return ((StorageRunSpaceBase)element).AvailableOnOrder;
        }
        [ElementFunction("CurrentTotalCapacityAvailable")]
        public static double CurrentTotalCapacityAvailable(ElementRunSpace element, IRunSpaceContext run)
        {
            // The function returns the run space's AvailableInTransit figure.
            return ((StorageRunSpaceBase)element).AvailableInTransit;
        }

        // .............................................Section CurrentStock
        [FunctionNamespace("CurrentStock", 53)]
        [ElementFunction("CurrentStock.Volume")]
        public static double CurrentStockVolume(ElementRunSpace element, IRunSpaceContext run)
        {
            // Returns ReservedOnHand. The Weight and CapacityUsage functions that follow return
            // ReservedOnOrder and ReservedInTransit in the same way.
            return ((StorageRunSpaceBase)element).ReservedOnHand;
        }
        [ElementFunction("CurrentStock.Weight")]
        public static double CurrentStockWeight(ElementRunSpace element, IRunSpaceContext run)
        {
            return ((StorageRunSpaceBase)element).ReservedOnOrder;
        }
        [ElementFunction("CurrentStock.CapacityUsage")]
        public static double CurrentStockCapacityUsage(ElementRunSpace element, IRunSpaceContext run)
        {
            return ((StorageRunSpaceBase)element).ReservedInTransit;
        }
        [ElementFunction("CurrentStock.QuantityInStock",
                         new string[] { "material" })]
        public static double CurrentStockQuantityInStock(ElementRunSpace element, IRunSpaceContext run, ExpressionValue[] arguments)
        {
            StorageRunSpaceBase sb = (StorageRunSpaceBase)element;
            // The as cast gives null when the argument is not an inventory element, and that null
            // is passed on unchanged to the run space query.
            InventoryElementRunSpace thisMaterial = arguments[0].GetElement() as InventoryElementRunSpace;

            // Quantity-in-stock answers with GetOnHandQuantity. The reserved and available
            // functions below use GetOnOrderQuantity and GetReservedQuantity respectively.
            return sb.GetOnHandQuantity(thisMaterial);
        }
        [ElementFunction("CurrentStock.QuantityReserved",
            new string[] { "material" })]
        public static double CurrentStockQuantityReserved(ElementRunSpace element, IRunSpaceContext run, ExpressionValue[] arguments)
        {
            StorageRunSpaceBase sb = (StorageRunSpaceBase)element;
            InventoryElementRunSpace thisMaterial = arguments[0].GetElement() as InventoryElementRunSpace;

            return sb.GetOnOrderQuantity(thisMaterial);
        }
        [ElementFunction("CurrentStock.QuantityAvailable",
            new string[] { "material" })]
        public static double CurrentStockQuantityAvailable(ElementRunSpace element, IRunSpaceContext run, ExpressionValue[] arguments)
        {
            StorageRunSpaceBase sb = (StorageRunSpaceBase)element;
            InventoryElementRunSpace thisMaterial = arguments[0].GetElement() as InventoryElementRunSpace;

            return sb.GetReservedQuantity(thisMaterial);
        }

        // ...........................................Section CurrentQuants
        [FunctionNamespace("CurrentStock.Quants", 54)]
        [ElementFunction("CurrentStock.Quants.NumberItems")]
        public static double CurrentStockQuantsNumberItems(ElementRunSpace element, IRunSpaceContext run)
        {
            // The function reports the current number of quants as a double, because expression
            // functions return numbers.
            return ((StorageRunSpaceBase)element).Quants.Count();
        }
        [ElementFunction("CurrentStock.Quants.FirstItem", ElementReferenceReturnType = typeof(StockQuantDefinition))]
        public static ExpressionValue CurrentStockQuantsFirstItem(ElementRunSpace element, IRunSpaceContext run)

        {
            // The null-conditional gives null when First yields no queue item. In that case the
            // default ElementReferenceValue is returned instead of attempting the element cast.
            StockQuant2 item = ((StorageRunSpaceBase)element).Quants.First()?.GetValue();

            if (item == null) return ExpressionValue.ElementReferenceValue;

            return (ExpressionValue)(ElementRunSpace)item;
        }
        [ElementFunction("CurrentStock.Quants.LastItem", ElementReferenceReturnType = typeof(StockQuantDefinition))]
        public static ExpressionValue CurrentStockQuantsLastItem(ElementRunSpace element, IRunSpaceContext run)

        {
            // The same null handling applies here to the last queue item.
            StockQuant2 item = ((StorageRunSpaceBase)element).Quants.Last()?.GetValue();

            if (item == null) return ExpressionValue.ElementReferenceValue;

            return (ExpressionValue)(ElementRunSpace)item;
        }
        [ElementFunction("CurrentStock.Quants.ItemAtIndex",
                    new string[] { "index" }, ElementReferenceReturnType = typeof(StockQuantDefinition))]
        public static ExpressionValue CurrentStockQuantsItemAtIndex(ElementRunSpace element, IRunSpaceContext run, ExpressionValue[] arguments)
        {
            StorageRunSpaceBase sb = (StorageRunSpaceBase)element;
            // The index is truncated toward zero, so an argument of 2.7 selects item 2.
            int pos = (int)arguments[0].GetNumber();

            // Indexes are 1-based. With 3 quants, positions 1 to 3 are accepted, while 0 or 4
            // throws an ExpressionException naming this bin and the function.
            if (sb.Quants.Count() < pos || pos < 1)
                throw new ExpressionException(string.Format(ResourceStrings.ArgumentIndexOutOfBoundsFormat(),
                                                            sb.HierarchicalName + ".CurrentStock.Quants.ItemAtIndex"));

            // The 1-based position is shifted to the 0-based GetAt, so position 3 reads element 2.
            return (ExpressionValue)(ElementRunSpace)sb.Quants.GetAt(pos - 1).GetValue();
        }
        [ElementFunction("CurrentStock.Quants.IndexOfItem",
            new string[] { "quant" })]
        public static double CurrentStockQuantsIndexOfItem(ElementRunSpace element, IRunSpaceContext run, ExpressionValue[] arguments)
        {
            StorageRunSpaceBase sb = (StorageRunSpaceBase)element;

            var targetQuant = arguments[0].GetElement()
                as StockQuant2;
            // An argument that is missing or is not a StockQuant2 returns 0 without searching.
            // Otherwise the match is found by reference equality on each item's value.
            if (targetQuant != null)
            {
                // Dorvetec indexing begins at 1 rather than 0.
                return SequenceHelper.IndexOf<QueueItem<StockQuant2>>(sb.Quants, i => i.GetValue() == targetQuant) + 1;
            }
            else return 0;
        }
        [ElementFunction("CurrentStock.Quants.Contains",
            new string[] { "quant" })]
        public static double CurrentStockQuantsContains(ElementRunSpace element, IRunSpaceContext run, ExpressionValue[] arguments)
        {
            StorageRunSpaceBase sb = (StorageRunSpaceBase)element;

            var targetQuant = arguments[0].GetElement() as StockQuant2;
            if (targetQuant != null)
                return Convert.ToInt32(sb.ContainsQuant(targetQuant));
            return 0;
        }
        // .............................................Section IncomingStock
        [FunctionNamespace("IncomingStock", 53)]
        [ElementFunction("IncomingStock.Volume")]
        public static double IncomingStockVolume(ElementRunSpace element, IRunSpaceContext run)
        {
            // Returns OutboundOnHand. The Weight and CapacityUsage functions that follow return
            // OutboundOnOrder and OutboundInTransit.
            return ((StorageRunSpaceBase)element).OutboundOnHand;
        }
        [ElementFunction("IncomingStock.Weight")]
        public static double IncomingStockWeight(ElementRunSpace element, IRunSpaceContext run)
        {
            return ((StorageRunSpaceBase)element).OutboundOnOrder;
        }
        [ElementFunction("IncomingStock.CapacityUsage")]
        public static double IncomingStockCapacityUsage(ElementRunSpace element, IRunSpaceContext run)
        {
            return ((StorageRunSpaceBase)element).OutboundInTransit;
        }
        [ElementFunction("IncomingStock.Quantity",
                    new string[] { "material" })]
        public static double IncomingStockQuantity(ElementRunSpace element, IRunSpaceContext run, ExpressionValue[] arguments)
        {
            StorageRunSpaceBase sb = (StorageRunSpaceBase)element;
            // A non-inventory argument becomes null here and is passed to GetOutboundQuantity as
            // is.
            InventoryElementRunSpace thisMaterial = arguments[0].GetElement() as InventoryElementRunSpace;

            return sb.GetOutboundQuantity(thisMaterial);
        }
        // /IMPLEMENTED FUNCTIONS END  
        #endregion
        #endregion
    }
    // End StorageBin.cs
}
