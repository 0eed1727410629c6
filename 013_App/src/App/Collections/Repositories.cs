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
	#region ##### Local Class #####

	internal readonly struct SampleRecord
	{
		private readonly DateTime _timestamp;
		private readonly float[] _values;
		private readonly float _value;

		public SampleRecord(DateTime timestamp, double[] values, double value)
		{
			_timestamp = timestamp;
			// Each double is narrowed to float, keeping about seven significant digits, so
			// 0.1234567891 becomes 0.12345679; the input array itself is not kept.
			_values = Array.ConvertAll(values, d => (float)d);
			_value = (float)value;
		}

		/// <summary>
		/// A sample with no recorded time (the saved training data keeps only inputs and value).
		/// </summary>
		public SampleRecord(float[] values, float value)
			: this(default(DateTime), values, value)
		{
		}

		public SampleRecord(DateTime timestamp, float[] values, float value)
		{
			_timestamp = timestamp;
			// This overload keeps the caller's array by reference, so later changes to it show in
			// Values and InputValues.
			_values = values;
			_value = value;
		}

        [Display(Name = "Time Stamp (UTC)")]
        public DateTime Timestamp
            => _timestamp;

        /// <summary>
        /// Hidden from property grids; InputValues shows the same data as text.
        /// </summary>
        [Browsable(false)]
        public float[] Values
            => _values;

        [Display(Name = "Actual Value"), DisplayFormat(DataFormatString = "F4")]
        public float Value
            => _value;


        /// <summary>
        /// Formats with the current culture; values 1.5 and 2 display as "1.5000, 2.0000" where the
        /// decimal separator is a period.
        /// </summary>
        [Display(Name = "Input Values")]
        public string InputValues
			=> string.Join(", ", Values.Select(f => f.ToString("F4")));
    }

	#endregion

	#region StockQuantPool

	/// <summary>
	/// Reuses released StockQuant2 records and creates one only when the stack is empty; the Stack
	/// is not synchronized, so calls must not overlap across threads.
	/// </summary>
	internal class StockQuantPool
	{
		private readonly SimulationRun _run;
		private readonly StockQuantElement _Ctrl;
		private readonly Stack<StockQuant2> _Pool = new Stack<StockQuant2>();

		internal StockQuantPool(SimulationRun run, ModelContext model)
		{
			_run = run;
			// One private element instance is created per pool and shared by every record it
			// builds.
			_Ctrl = (StockQuantElement)StockQuantDefinition.Resolve(model).CreateInstance("StockQuantCreatorInstance");
		}

		internal StockQuant2 Acquire(StorageRunSpaceBase storage, InventoryElementRunSpace element)
		{
			StockQuant2 sQ;

			if (_Pool.Count == 0)
			{
				sQ = new StockQuant2(_run.GetRootRunSpace(), _run, _Ctrl);
			}
			else 
                sQ = _Pool.Pop();

			// Runs for both new and reused records, so a record's state always comes from the
			// latest Acquire.
			sQ.Initialize(storage, element);

            return sQ;
        }

		internal void Release(StockQuant2 sQ)
		{
			// Reset runs before the record goes back on the stack; releasing one record twice
			// would hand it to two later Acquire calls.
			sQ.Reset();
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

        static readonly Func<ModelContext, StockQuantDefinition> ConstMdlToSpec = ElementDefinitionBase.TurnIntoInstance<StockQuantDefinition>;

        public static StockQuantDefinition Resolve(ModelContext model)
        {
            return model.GetLibraryElements<StockQuantDefinition>(ModelContext.ModelKeys.StockQuant, ConstMdlToSpec);
        }

        public StockQuantDefinition(ModelContext model) : base(TypeName, model)
        {
            this.SetDescription(ResourceStrings.StockQuantDescription());
        }

        public override ElementDefinitionBase DefaultDefinition { get { return Resolve(DefaultModel); } }

        public override Type ElementType { get { return typeof(StockQuantElement); } }

        /// <summary>
        /// The expression functions below cast their run space to this type.
        /// </summary>
        public override Type RunSpaceType { get { return typeof(StockQuant2); } }

        public override ObjectInstance CreateInstance(string InstanceName)
        {
            return new StockQuantElement(this, InstanceName, ElementScope.Private);
        }

        /// <summary>
        /// Each function casts refSpace to StockQuant2; any other run space type throws
        /// InvalidCastException.
        /// </summary>
        [ElementFunction("IDNumber")]
        public static double GetIdNumber(ElementRunSpace refSpace, IRunSpaceContext context)
        {
            return ((StockQuant2)refSpace).GetIdNumber();
        }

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

            // Initialize runs on both paths, so a reused sample is rebound to the given storage.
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
