/*
 * Recycles StockQuant2 and PooledSample run objects through stacks, so repeated use reuses objects
 * instead of building new ones. Acquire pops a pooled object or constructs one, then binds it to
 * the given storage; Release resets it and pushes it back. The StockQuant element definition
 * declares which element and run space classes the type uses. It also exposes a quant's ID, bin,
 * material and quantities as element functions, each of which casts the run space to StockQuant2
 * and delegates to it. A released object can come back from a later Acquire, so callers must stop
 * using it once they release it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;

using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Storage;
using AutoCompleteProviders;
using Engine;

namespace App.Collections
{
	#region StockQuantPool

	/// <summary>
	/// The stack is LIFO, so the most recently released quant is the next one handed out.
	/// </summary>
	internal class StockQuantPool
	{
		private readonly SimulationRun _run;
		/// <summary>
		/// Built once per pool and passed as the element of every quant this pool constructs.
		/// </summary>
		private readonly StockQuantElement _Ctrl;
		private readonly Stack<StockQuant2> _Pool = new Stack<StockQuant2>();

		internal StockQuantPool(SimulationRun run, ModelContext model)
		{
			_run = run;
			// Looks up the model's library StockQuant definition and asks it for an instance; the
			// cast holds because CreateInstance returns a StockQuantElement.
			_Ctrl = (StockQuantElement)StockQuantDefinition.Resolve(model).CreateInstance("StockQuantCreatorInstance");
		}

		internal StockQuant2 Acquire(StorageRunSpaceBase storage, InventoryElementRunSpace element)
		{
			StockQuant2 sQ;

			// An empty pool yields a new quant under the run's root run space; otherwise a
			// released quant is reused.
			if (_Pool.Count == 0)
			{
				sQ = new StockQuant2(_run.GetRootRunSpace(), _run, _Ctrl);
			}
			else 
                sQ = _Pool.Pop();

			// Runs for both fresh and reused quants, so every returned quant is bound to the
			// requested storage and element.
			sQ.Initialize(storage, element);

            return sQ;
        }

		internal void Release(StockQuant2 sQ)
		{
			// Reset happens at release rather than at acquire, so a quant waiting in the pool has
			// already been reset.
			sQ.Reset();
			// The stack keeps no record of what it holds, so releasing the same quant twice lets
			// two later Acquire calls return the same object.
			_Pool.Push(sQ);
		}
	}
	#endregion
}

namespace App.Inventory
{
	#region StockQuantDefinition
    class StockQuantDefinition : ElementDefinitionBase
    {
        public static readonly string TypeName = "StockQuant";

        public static readonly Guid TypeId = new Guid("96a62f0f-8146-4e8f-b1c0-1684aa6d18d2");

        /// <summary>
        /// Factory handed to GetLibraryElements together with the StockQuant model key; it builds
        /// the definition from a ModelContext through TurnIntoInstance.
        /// </summary>
        static readonly Func<ModelContext, StockQuantDefinition> ConstMdlToSpec = ElementDefinitionBase.TurnIntoInstance<StockQuantDefinition>;

        public static StockQuantDefinition Resolve(ModelContext model)
        {
            return model.GetLibraryElements<StockQuantDefinition>(ModelContext.ModelKeys.StockQuant, ConstMdlToSpec);
        }

        public StockQuantDefinition(ModelContext model) : base(TypeName, model)
        {
            this.SetDescription(ResourceStrings.StockQuantDescription());
        }

        /// <summary>
        /// Resolves through this definition's own context, so the default is the library definition
        /// registered in that model.
        /// </summary>
        public override ElementDefinitionBase DefaultDefinition { get { return Resolve(Context); } }

        public override Type ElementType { get { return typeof(StockQuantElement); } }

        public override Type RunSpaceType { get { return typeof(StockQuant2); } }

        public override ObjectInstance CreateInstance(string InstanceName)
        {
            // Instances made here always get private scope.
            return new StockQuantElement(this, InstanceName, ElementScope.Private);
        }

        /// <summary>
        /// Each element function casts refSpace to StockQuant2, so passing any other run space
        /// throws InvalidCastException.
        /// </summary>
        [ElementFunction("IDNumber")]
        public static double GetIdNumber(ElementRunSpace refSpace, IRunSpaceContext context)
        {
            return ((StockQuant2)refSpace).GetIdNumber();
        }

        /// <summary>
        /// Reference-returning functions wrap the run space in an ExpressionValue; the attribute
        /// declares which element type the reference has.
        /// </summary>
        [ElementFunction("StorageBin", ElementReferenceReturnType = typeof(StorageBinElement))]
        public static ExpressionValue GetStorageBin(ElementRunSpace refSpace, IRunSpaceContext context)
        {
            return new ExpressionValue((ElementRunSpace)((StockQuant2)refSpace).GetStorageBin());
        }

        [ElementFunction("Material", ElementReferenceReturnType = typeof(MaterialElement))]
        public static ExpressionValue GetMaterial(ElementRunSpace refSpace, IRunSpaceContext context)
        {
            return new ExpressionValue((ElementRunSpace)((StockQuant2)refSpace).GetAssociatedMaterial());
        }

        [ElementFunction("QuantityInStock")]
        public static double GetQuantityInStock(ElementRunSpace refSpace, IRunSpaceContext context)
        {
            return ((StockQuant2)refSpace).GetQuantityInStock();
        }

        [ElementFunction("QuantityReserved")]
        public static double GetQuantityReserved(ElementRunSpace refSpace, IRunSpaceContext context)
        {
            return ((StockQuant2)refSpace).GetQuantityReserved();
        }

        [ElementFunction("QuantityAvailable")]
        public static double GetQuantityAvailable(ElementRunSpace refSpace, IRunSpaceContext context)
        {
            return ((StockQuant2)refSpace).GetQuantityAvailable();
        }

        [ElementFunction("IncomingQuantity")]
        public static double GetIncomingQuantity(ElementRunSpace refSpace, IRunSpaceContext context)
        {
            return ((StockQuant2)refSpace).GetIncomingQuantity();
        }
    }

    class StockQuantElement : Element
    {
        public StockQuantElement(StockQuantDefinition definition, string name, ElementScope scope) :
                       base(definition, name, scope)
        {
        }

        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, SimulationRun run)
        {
            // Builds a fresh quant directly, outside StockQuantPool.
            return new StockQuant2(parent, run, this);

        }
        protected override int BindPropertyInstanceReferences(int start)
        {
            return base.BindPropertyInstanceReferences(start);
        }
        public override int IconIndex
        {
            get { return 32; }
        }
    }
    #endregion
}

namespace App.Collections
{
    #region SamplePool
    /// <summary>
    /// Works the same way as StockQuantPool, but a PooledSample needs no run or element to be
    /// constructed.
    /// </summary>
    internal class SamplePool
    {
        internal PooledSample Acquire(StorageRunSpaceBase storage)
        {
            PooledSample aI;

            if (_Pool.Count == 0)
            {
                aI = new PooledSample();
            }
            else
                aI = _Pool.Pop();

            // Called on every acquire, so a reused sample is rebound to the new storage.
            aI.Initialize(storage);

            return aI;
        }

        internal void Release(PooledSample aI)
        {
            aI.Reset();
            _Pool.Push(aI);
        }

        private readonly Stack<PooledSample> _Pool = new Stack<PooledSample>();
    }

    #endregion

}
