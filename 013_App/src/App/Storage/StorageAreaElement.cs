/*
 * Defines the StorageArea element and the expression functions it offers. The constructor builds a
 * ChildStorageLocations repeating property whose rows carry a location type plus an area reference
 * and a bin reference. CreateInstance, ElementType and RunSpaceType tie the definition to
 * ChildStorageLocation instances that run as StorageGroup. GetPropertyForLoad redirects older
 * property names into the repeating group while loading. Each static function casts the run space
 * it receives to StorageGroup and reads totals, availability, stock, reservations or per-material
 * amounts from it, and BuildExpressionResultCollectionProviders exposes its transfers and markers
 * as collections.
 */
namespace App.Storage
{
   internal class StorageAreaElement : global::App.Elements.ElementDefinitionBase
   {
      public StorageAreaElement(global::AgentStatistics.ModelContext context)
         : base("StorageArea", context)
      {
         this.n(global::AddInContexts.ResourceStrings.iz());
         global::App.Properties.RepeatingPropertyDefinition childLocations;
         global::ValueProviders.PropertyGroup newGroup;
         global::ValueProviders.PropertyGroup locationGroup;
         EnumPropertyDefinition locationTypeProperty;
         global::App.Elements.ElementReferenceProperty newAreaName;
         global::App.Elements.ElementReferenceProperty areaNameProperty;
         global::App.Elements.ElementReferenceProperty newBinName;
         global::App.Elements.ElementReferenceProperty binNameProperty;
         // The repeating property is optional, so an area may list no child locations at all.
         childLocations = new global::App.Properties.RepeatingPropertyDefinition("ChildStorageLocations", this)
         {
            DisplayName = global::AddInContexts.ResourceStrings.aMX(),
            Description = global::AddInContexts.ResourceStrings.aMw(),
            CategoryName = global::AddInContexts.ResourceStrings.cs(),
            RequiredValue = false
         };
         // Name and Description get the same resource string; each row property below uses this
         // Name as its CategoryName, which places all three under one group.
         newGroup = new global::ValueProviders.PropertyGroup();
         newGroup.Name = global::AddInContexts.ResourceStrings.cT();
         newGroup.Description = global::AddInContexts.ResourceStrings.cT();
         newGroup.InitiallyExpanded = true;
         locationGroup = newGroup;
         childLocations.ChildDefinitions.A(locationGroup);
         // The type selector is built from the StorageLocationType enum and defaults to the text
         // of its Area member.
         locationTypeProperty = new EnumPropertyDefinition("ChildStorageLocationType", typeof(Dorvetec.DorvetecEnums.StorageLocationType))
         {
            DisplayName = global::AddInContexts.ResourceStrings.aMY(),
            Description = global::AddInContexts.ResourceStrings.aMx(),
            CategoryName = locationGroup.Name,
            DefaultString = Dorvetec.DorvetecEnums.StorageLocationType.Area.ToString()
         };
         // Reference to a ChildStorageLocation with an empty default and no required value; it
         // shares the location type group's category.
         newAreaName = new global::App.Elements.ElementReferenceProperty("ChildStorageAreaName", typeof(ChildStorageLocation))
         {
            DisplayName = global::AddInContexts.ResourceStrings.aMV(),
            Description = global::AddInContexts.ResourceStrings.aMu(),
            CategoryName = locationGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false
         };
         ((global::App.Model.PropertyDefinition)newAreaName).HXa = (global::App.Properties.NumericPropertyDefinition)locationTypeProperty;
         newAreaName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
         newAreaName.d(0d);
         areaNameProperty = newAreaName;
         // Reference to a StorageBinInstance, otherwise built like the area reference.
         newBinName = new global::App.Elements.ElementReferenceProperty("ChildStorageBinName", typeof(StorageBinInstance))
         {
            DisplayName = global::AddInContexts.ResourceStrings.aMW(),
            Description = global::AddInContexts.ResourceStrings.aMv(),
            CategoryName = locationGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false
         };
         ((global::App.Model.PropertyDefinition)newBinName).HXa = (global::App.Properties.NumericPropertyDefinition)locationTypeProperty;
         newBinName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
         newBinName.d(1d);
         binNameProperty = newBinName;
         // The three row properties are added in type, area, bin order, after which the repeating
         // property is registered on the element.
         childLocations.ChildDefinitions.Add((global::App.Model.PropertyDefinition)locationTypeProperty);
         childLocations.ChildDefinitions.Add((global::App.Model.PropertyDefinition)areaNameProperty);
         childLocations.ChildDefinitions.Add((global::App.Model.PropertyDefinition)binNameProperty);
         Bw().Add((global::App.Model.PropertyDefinition)childLocations);
      }
      
      /// <summary>
      /// Looks up the cached StorageAreaElement for the context and asks it for a new instance; the
      /// cast throws if the cached definition returns something other than a ChildStorageLocation.
      /// </summary>
      public static ChildStorageLocation Create(string name, global::AgentStatistics.ModelContext context)
      {
         return (ChildStorageLocation)(object)global::App.Elements.ElementDefinitionBase.GetCachedDefinition(typeof(StorageAreaElement), context).CreateInstance(name);
      }
      
      public override System.Type ElementType
      {
         get
         {
            return typeof(ChildStorageLocation);
         }
      }
      
      public override System.Type RunSpaceType
      {
         get
         {
            return typeof(StorageGroup);
         }
      }
      
      /// <summary>
      /// Each new instance gets Private scope; the result matches ElementType, and the instance in
      /// turn creates the StorageGroup named by RunSpaceType.
      /// </summary>
      public override global::App.Model.ObjectInstance CreateInstance(string name)
      {
         return new ChildStorageLocation(this, name, Dorvetec.DorvetecEnums.ElementScope.Private);
      }
      
      public override global::App.Model.PropertyDefinition GetPropertyForLoad(string propertyName, global::AddInContexts.LoadContext loadContext)
      {
         // Only when loadContext.L() is below 254 are three older names, each in bare and in
         // ChildStorageLocations-prefixed form, redirected: StorageLocationType to
         // ChildStorageLocationType, StorageAreaName to ChildStorageAreaName and StorageBinName to
         // ChildStorageBinName.
         if (loadContext.L() < 254)
         {
            if (global::Csv.NameComparer.a(propertyName, "StorageLocationType") || global::Csv.NameComparer.a(propertyName, "ChildStorageLocations.StorageLocationType"))
            {
               // Each branch fetches the ChildStorageLocations property with RuleOrigin.Cod and
               // then its named child; the cast throws if that property is not a
               // RepeatingPropertyDefinition.
               return ((global::App.Properties.RepeatingPropertyDefinition)(object)Bw().A("ChildStorageLocations", global::App.Bindings.RuleOrigin.Cod)).ChildDefinitions.A("ChildStorageLocationType", global::App.Bindings.RuleOrigin.Cod);
            }
            
            if (global::Csv.NameComparer.a(propertyName, "StorageAreaName") || global::Csv.NameComparer.a(propertyName, "ChildStorageLocations.StorageAreaName"))
            {
               return ((global::App.Properties.RepeatingPropertyDefinition)(object)Bw().A("ChildStorageLocations", global::App.Bindings.RuleOrigin.Cod)).ChildDefinitions.A("ChildStorageAreaName", global::App.Bindings.RuleOrigin.Cod);
            }
            
            if (global::Csv.NameComparer.a(propertyName, "StorageBinName") || global::Csv.NameComparer.a(propertyName, "ChildStorageLocations.StorageBinName"))
            {
               return ((global::App.Properties.RepeatingPropertyDefinition)(object)Bw().A("ChildStorageLocations", global::App.Bindings.RuleOrigin.Cod)).ChildDefinitions.A("ChildStorageBinName", global::App.Bindings.RuleOrigin.Cod);
            }
         }
         
         // Any other name, and every name when the value is 254 or more, goes to the base lookup.
         return base.GetPropertyForLoad(propertyName, loadContext);
      }
      
      
      /// <summary>
      /// The capacity functions below differ only in the StorageGroup member they read:
      /// CurrentVolumeCapacity reads TotalQuantity, CurrentWeightCapacity reads TotalWeight and
      /// CurrentTotalCapacity reads TotalVolume. The cast throws InvalidCastException if the run
      /// space is not a StorageGroup.
      /// </summary>
      [Dorvetec.Containers.ElementFunction("CurrentVolumeCapacity")]
      public static double GetCurrentVolumeCapacity(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context)
      {
         return ((StorageGroup)(object)runSpace).TotalQuantity();
      }
      
      [Dorvetec.Containers.ElementFunction("CurrentWeightCapacity")]
      public static double GetCurrentWeightCapacity(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context)
      {
         return ((StorageGroup)(object)runSpace).TotalWeight();
      }
      
      [Dorvetec.Containers.ElementFunction("CurrentTotalCapacity")]
      public static double GetCurrentTotalCapacity(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context)
      {
         return ((StorageGroup)(object)runSpace).TotalVolume();
      }
      
      /// <summary>
      /// The Available functions pair up the same way: volume reads AvailableQuantity, weight reads
      /// AvailableWeight and total reads AvailableVolume.
      /// </summary>
      [Dorvetec.Containers.ElementFunction("CurrentVolumeCapacityAvailable")]
      public static double GetCurrentVolumeCapacityAvailable(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context)
      {
         return ((StorageGroup)(object)runSpace).AvailableQuantity();
      }
      
      [Dorvetec.Containers.ElementFunction("CurrentWeightCapacityAvailable")]
      public static double GetCurrentWeightCapacityAvailable(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context)
      {
         return ((StorageGroup)(object)runSpace).AvailableWeight();
      }
      
      [Dorvetec.Containers.ElementFunction("CurrentTotalCapacityAvailable")]
      public static double GetCurrentTotalCapacityAvailable(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context)
      {
         return ((StorageGroup)(object)runSpace).AvailableVolume();
      }
      
      /// <summary>
      /// Opens the CurrentStock function namespace; Volume reads UsedQuantity, Weight reads
      /// UsedWeight and CapacityUsage reads UsedVolume.
      /// </summary>
      [Dorvetec.Containers.FunctionNamespace("CurrentStock", 53)]
      [Dorvetec.Containers.ElementFunction("CurrentStock.Volume")]
      public static double GetCurrentStockVolume(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context)
      {
         return ((StorageGroup)(object)runSpace).UsedQuantity();
      }
      
      [Dorvetec.Containers.ElementFunction("CurrentStock.Weight")]
      public static double GetCurrentStockWeight(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context)
      {
         return ((StorageGroup)(object)runSpace).UsedWeight();
      }
      
      [Dorvetec.Containers.ElementFunction("CurrentStock.CapacityUsage")]
      public static double GetCurrentStockCapacityUsage(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context)
      {
         return ((StorageGroup)(object)runSpace).UsedVolume();
      }
      
      /// <summary>
      /// The single material argument is taken with an as-cast, so an element that is not an
      /// InventoryElementRunSpace reaches GetReceived as null.
      /// </summary>
      [Dorvetec.Containers.ElementFunction("CurrentStock.QuantityInStock", new string[] {
      "material"})]
      public static double GetCurrentStockQuantityInStock(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
      {
         StorageGroup storage;
         global::App.Inventory.InventoryElementRunSpace material;
         storage = (StorageGroup)(object)runSpace;
         material = (object)arguments[0].GetElement() as global::App.Inventory.InventoryElementRunSpace;
         return storage.GetReceived(material);
      }
      
      /// <summary>
      /// QuantityReserved reads GetShipped for the material, with the same as-cast on the argument.
      /// </summary>
      [Dorvetec.Containers.ElementFunction("CurrentStock.QuantityReserved", new string[] {
      "material"})]
      public static double GetCurrentStockQuantityReserved(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
      {
         StorageGroup storage;
         global::App.Inventory.InventoryElementRunSpace material;
         storage = (StorageGroup)(object)runSpace;
         material = (object)arguments[0].GetElement() as global::App.Inventory.InventoryElementRunSpace;
         return storage.GetShipped(material);
      }
      
      /// <summary>
      /// QuantityAvailable reads GetPending for the material, with the same as-cast on the
      /// argument.
      /// </summary>
      [Dorvetec.Containers.ElementFunction("CurrentStock.QuantityAvailable", new string[] {
      "material"})]
      public static double GetCurrentStockQuantityAvailable(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
      {
         StorageGroup storage;
         global::App.Inventory.InventoryElementRunSpace material;
         storage = (StorageGroup)(object)runSpace;
         material = (object)arguments[0].GetElement() as global::App.Inventory.InventoryElementRunSpace;
         return storage.GetPending(material);
      }
      
      /// <summary>
      /// Opens the CurrentStock.Quants namespace; NumberItems is the count of the group's
      /// transfers.
      /// </summary>
      [Dorvetec.Containers.FunctionNamespace("CurrentStock.Quants", 54)]
      [Dorvetec.Containers.ElementFunction("CurrentStock.Quants.NumberItems")]
      public static double GetCurrentStockQuantsCount(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context)
      {
         return ((StorageGroup)(object)runSpace).Transfers().Count();
      }
      
      [Dorvetec.Containers.ElementFunction("CurrentStock.Quants.FirstItem", ElementReferenceReturnType = typeof(global::App.Inventory.StockQuantDefinition))]
      public static global::Engine.ExpressionValue GetCurrentStockFirstQuant(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context)
      {
         global::App.Inventory.StockQuant2 quant;
         // The null-conditional makes an empty result from First() yield a null quant, which
         // becomes the empty ElementReferenceValue instead of an element.
         quant = ((StorageGroup)(object)runSpace).Transfers().First()?.E();
         if (quant == null)
         {
            return global::Engine.ExpressionValue.ElementReferenceValue;
         }
         
         return (global::Engine.ExpressionValue)(global::App.Elements.ElementRunSpace)quant;
      }
      
      /// <summary>
      /// Same as FirstItem but taken from Last(); a null result also gives ElementReferenceValue.
      /// </summary>
      [Dorvetec.Containers.ElementFunction("CurrentStock.Quants.LastItem", ElementReferenceReturnType = typeof(global::App.Inventory.StockQuantDefinition))]
      public static global::Engine.ExpressionValue GetCurrentStockLastQuant(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context)
      {
         global::App.Inventory.StockQuant2 quant;
         quant = ((StorageGroup)(object)runSpace).Transfers().Last()?.E();
         if (quant == null)
         {
            return global::Engine.ExpressionValue.ElementReferenceValue;
         }
         
         return (global::Engine.ExpressionValue)(global::App.Elements.ElementRunSpace)quant;
      }
      
      /// <summary>
      /// The index is 1-based and checked against the transfer count before use.
      /// </summary>
      [Dorvetec.Containers.ElementFunction("CurrentStock.Quants.ItemAtIndex", new string[] {
      "index"}, ElementReferenceReturnType = typeof(global::App.Inventory.StockQuantDefinition))]
      public static global::Engine.ExpressionValue GetCurrentStockQuantAtIndex(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
      {
         StorageGroup storage;
         int index;
         storage = (StorageGroup)(object)runSpace;
         index = (int)arguments[0].GetNumber();
         // With three transfers, index 3 reads GetAt(2), while index 0 or 4 throws an
         // ExpressionException whose message carries the storage's hierarchical name and the
         // function name.
         if (storage.Transfers().Count() < index || index < 1)
         {
            throw new global::Engine.ExpressionException(string.Format(global::AddInContexts.ResourceStrings.MV(), (object)string.Concat(new object[] {
            storage.HierarchicalName,
            ".",
            "CurrentStock.Quants.ItemAtIndex"
            })));
         }
         
         return (global::Engine.ExpressionValue)(global::App.Elements.ElementRunSpace)storage.Transfers().GetAt(index - 1).E();
      }
      
      /// <summary>
      /// Gives 0 when the argument is not a StockQuant2.
      /// </summary>
      [Dorvetec.Containers.ElementFunction("CurrentStock.Quants.IndexOfItem", new string[] {
      "quant"})]
      public static double GetCurrentStockQuantIndex(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
      {
         StorageGroup storage;
         global::App.Elements.ElementRunSpace element;
         global::App.Inventory.StockQuant2 quant;
         storage = (StorageGroup)(object)runSpace;
         element = arguments[0].GetElement();
         quant = (object)element as global::App.Inventory.StockQuant2;
         if (quant != null)
         {
            // Transfers are matched by reference equality between each item's E() and the quant,
            // and one is added to the helper's result to turn it into the 1-based form used by
            // ItemAtIndex.
            return global::Csv.SequenceHelper.A<global::App.FunctionBases.QueueItem<global::App.Inventory.StockQuant2>>((System.Collections.Generic.IEnumerable<global::App.FunctionBases.QueueItem<global::App.Inventory.StockQuant2>>)storage.Transfers(), item => (object)item.E() == (object)quant) + 1;
         }
         
         return 0d;
      }
      
      /// <summary>
      /// Returns 1 or 0 from HasPlacement, not from a search of the transfers, and 0 when the
      /// argument is not a StockQuant2.
      /// </summary>
      [Dorvetec.Containers.ElementFunction("CurrentStock.Quants.Contains", new string[] {
      "quant"})]
      public static double CurrentStockContainsQuant(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
      {
         StorageGroup storage;
         global::App.Inventory.StockQuant2 quant;
         storage = (StorageGroup)(object)runSpace;
         quant = (object)arguments[0].GetElement() as global::App.Inventory.StockQuant2;
         if (quant != null)
         {
            // Convert.ToInt32 maps true to 1 and false to 0, which the method returns as a double.
            return System.Convert.ToInt32(storage.HasPlacement(quant));
         }
         
         return 0d;
      }
      
      /// <summary>
      /// Opens the IncomingStock namespace; Volume reads ReservedQuantity, Weight reads
      /// ReservedWeight and CapacityUsage reads ReservedVolume.
      /// </summary>
      [Dorvetec.Containers.FunctionNamespace("IncomingStock", 53)]
      [Dorvetec.Containers.ElementFunction("IncomingStock.Volume")]
      public static double GetIncomingStockVolume(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context)
      {
         return ((StorageGroup)(object)runSpace).ReservedQuantity();
      }
      
      [Dorvetec.Containers.ElementFunction("IncomingStock.Weight")]
      public static double GetIncomingStockWeight(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context)
      {
         return ((StorageGroup)(object)runSpace).ReservedWeight();
      }
      
      [Dorvetec.Containers.ElementFunction("IncomingStock.CapacityUsage")]
      public static double GetIncomingStockCapacityUsage(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context)
      {
         return ((StorageGroup)(object)runSpace).ReservedVolume();
      }
      
      /// <summary>
      /// Per-material incoming amount from GetAdjusted, with the material taken by the same as-cast
      /// as the CurrentStock functions.
      /// </summary>
      [Dorvetec.Containers.ElementFunction("IncomingStock.Quantity", new string[] {
      "material"})]
      public static double GetIncomingStockQuantity(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
      {
         StorageGroup storage;
         global::App.Inventory.InventoryElementRunSpace material;
         storage = (StorageGroup)(object)runSpace;
         material = (object)arguments[0].GetElement() as global::App.Inventory.InventoryElementRunSpace;
         return storage.GetAdjusted(material);
      }
      
      /// <summary>
      /// Yields two collection sources that expressions can iterate over, each casting the element
      /// it receives to StorageGroup.
      /// </summary>
      protected override System.Collections.Generic.IEnumerable<global::Constraints.IExpressionItem> BuildExpressionResultCollectionProviders()
      {
         // CurrentStockQuants lists the group's transfers with the StockQuant icon.
         yield return new global::App.FunctionBases.CollectionItemSource<global::App.Inventory.StockQuant2>("CurrentStockQuants", Dorvetec.ElementIconIndex.StockQuant, element => ((StorageGroup)(object)element).Transfers());
         // CurrentStockReservations lists the group's markers as storage reservation references;
         // its filter accepts every element, and each marker is turned into an ExpressionValue.
         yield return new global::App.FunctionBases.ListItemSource<global::App.Collections.Marker>("CurrentStockReservations", Dorvetec.ExpressionResultType.StorageStockReservationReference, element => true, element => ((StorageGroup)(object)element).Markers(), marker => (global::Engine.ExpressionValue)marker);
      }
   }
}
