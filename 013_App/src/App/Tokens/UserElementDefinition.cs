/*
 * Builds the definition side of user elements from an IElementDefinition, either passed in
 * directly or looked up by Guid in a registry stored on the model context. The direct constructor
 * gives the external definition an ElementSchema. Through that schema it reads properties, states
 * and events and registers functions via FunctionRegistry. At run time each registered function
 * receives the element of the calling UserRunSpace, and its errors are reported unless that run
 * space asks for a rethrow. DefaultDefinition keeps one shared instance per Guid in a locked
 * per-model cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dorvetec;
using GalteZa;
using GalteZa.Extensions;
using App.Definitions;
using App.Elements;
using App.Model;
using App.Support;
using AgentStatistics;
using AutoCompleteProviders;
using Engine;
using App.Bindings;

namespace App.Tokens
{
	internal class UserElementDefinition : ElementDefinitionBase
	{
		public UserElementDefinition(ElementDefinitionInfo csOwner, ModelContext iModel) : base(csOwner.Definition.Name, iModel)
		{
			this.elementInfo = csOwner;
			this.uniqueId = this.elementInfo.Definition.UniqueID;
			// elementInfo and uniqueId are set before the schema is passed out, so anything the
			// external definition reads through it sees a filled-in instance.
			this.elementInfo.Definition.DefineSchema(new UserElementDefinition.ElementSchema(this));
		}

		/// <summary>
		/// If no registry is stored, or the registry holds no definition for the id, Definition
		/// stays null and the name stays "UserDefined".
		/// </summary>
		public UserElementDefinition(Guid elementUniqueID, ModelContext iModel) : base("UserDefined", iModel)
		{
			this.uniqueId = elementUniqueID;
			this.LoadDefinition();
		}

		private void LoadDefinition()
		{
			IDefinitionRegistry registry = UserElementDefinition.GetStoredDefinition(this.HXo);
			if (registry != null)
			{
				this.elementInfo = registry.GetDefinitionFor(this.uniqueId);
				if (this.elementInfo.Definition != null)
				{
					this.Name = this.elementInfo.Definition.Name;
				}
			}
		}

		public Guid GetDefinitionId()
		{
			return this.uniqueId;
		}

		internal IElementDefinition GetElementDefinition()
		{
			return this.elementInfo.Definition;
		}

		internal bool IsBuiltIn()
		{
			return this.elementInfo.IsBuiltIn;
		}

		public override ElementDefinitionBase DefaultDefinition
		{
			get
			{
				// A per-model dictionary maps each Guid to one instance, and the lock makes the
				// lookup and insert a single step for concurrent callers.
				Dictionary<Guid, UserElementDefinition> cache = this.HXo.A<Dictionary<Guid, UserElementDefinition>>(ModelContext.ModelKeys.dQj, UserElementDefinition.cacheFactory);
				lock (cache)
				{
					UserElementDefinition definition = null;
					if (!cache.TryGetValue(this.uniqueId, out definition))
					{
						// With no loaded definition there is nothing to rebuild from, so this
						// instance becomes the cached default. Otherwise a new instance is built
						// through the schema-registering constructor.
						if (this.elementInfo.Definition == null)
						{
							definition = this;
						}
						else
						{
							definition = new UserElementDefinition(this.elementInfo, this.HXo);
						}
						// Later calls with the same Guid return this entry, even when they come
						// from other instances.
						cache[this.uniqueId] = definition;
					}
					return definition;
				}
			}
		}

		/// <summary>
		/// Passes null under dQj, the key DefaultDefinition uses for its cache.
		/// </summary>
		public static void ClearCache(ModelContext act)
		{
			act.A(ModelContext.ModelKeys.dQj, null);
		}

		/// <summary>
		/// LoadDefinition reads the registry stored under dQJ, so StoreDefinition must run before
		/// the Guid constructor for lookups to succeed.
		/// </summary>
		public static IDefinitionRegistry GetStoredDefinition(ModelContext model)
		{
			return model.A<IDefinitionRegistry>(ModelContext.ModelKeys.dQJ);
		}

		public static void StoreDefinition(ModelContext act, IDefinitionRegistry structureLoader)
		{
			act.A(ModelContext.ModelKeys.dQJ, structureLoader);
		}

		public override Type ElementType
		{
			get
			{
				return typeof(UserElement);
			}
		}

		public override Type RunSpaceType
		{
			get
			{
				return typeof(UserRunSpace);
			}
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new UserElement(this, name, Dorvetec.DorvetecEnums.ElementScope.Public);
		}

		public override ReadOnlyDictionary<string, FunctionInfo> NameToFunctionHashmap
		{
			get
			{
				return this.functions;
			}
		}

		/// <summary>
		/// Copy-on-write: a new dictionary is built and swapped in, so a dictionary already
		/// returned by NameToFunctionHashmap never changes. A repeated name replaces the earlier
		/// function.
		/// </summary>
		private void RegisterFunction(string functionName, FunctionInfo function)
		{
			Dictionary<string, FunctionInfo> dictionary = new Dictionary<string, FunctionInfo>(this.functions);
			dictionary[functionName] = function;
			this.functions = new ReadOnlyDictionary<string, FunctionInfo>(dictionary);
		}

		private ElementDefinitionInfo elementInfo;

		private Guid uniqueId;

		private ReadOnlyDictionary<string, FunctionInfo> functions = new ReadOnlyDictionary<string, FunctionInfo>(new Dictionary<string, FunctionInfo>());

		private static readonly Func<ModelContext, Dictionary<Guid, UserElementDefinition>> cacheFactory = new Func<ModelContext, Dictionary<Guid, UserElementDefinition>>(UserElementDefinition.DefinitionCacheFactory.Instance.CreateCache);

		private class FunctionRegistry : IElementFunctions
		{
			public FunctionRegistry(UserElementDefinition parent)
			{
				this.parent = parent;
			}

			public void AddSimpleRealNumberFunction(string name, string documentationString, DorvetecSimpleRealNumberFunc func)
			{
				UserElementDefinition.FunctionRegistry.RealNumberFunctionAdapter adapter = new UserElementDefinition.FunctionRegistry.RealNumberFunctionAdapter();
				adapter.Function = func;
				this.AddFunction(name, documentationString, new Func<object, ExpressionValue>(adapter.Invoke));
			}

			public void AddSimpleStringFunction(string name, string documentationString, DorvetecSimpleStringFunc func)
			{
				UserElementDefinition.FunctionRegistry.StringFunctionAdapter adapter = new UserElementDefinition.FunctionRegistry.StringFunctionAdapter();
				adapter.Function = func;
				this.AddFunction(name, documentationString, new Func<object, ExpressionValue>(adapter.Invoke));
			}

			/// <summary>
			/// FunctionInvoker becomes the ReturnBinding and calls the adapter, which calls the
			/// user delegate. The FunctionInfo starts from FunctionInfo.Empty with description,
			/// full name and binding filled in.
			/// </summary>
			private void AddFunction(string name, string documentation, Func<object, ExpressionValue> function)
			{
				UserElementDefinition.FunctionRegistry.FunctionInvoker b = new UserElementDefinition.FunctionRegistry.FunctionInvoker();
				b.Invoker = function;
				b.FunctionName = name;
				FunctionInfo d = FunctionInfo.Empty;
				d.Description = documentation;
				d.FullName = b.FunctionName;
				d.ReturnBinding = new ExpressionGetter(b.InvokeWithContext);
				this.parent.RegisterFunction(b.FunctionName, d);
			}

			private readonly UserElementDefinition parent;

			private sealed class RealNumberFunctionAdapter
			{
				internal ExpressionValue Invoke(object argument)
				{
					return (ExpressionValue)this.Function(argument);
				}

				public DorvetecSimpleRealNumberFunc Function;
			}

			private sealed class StringFunctionAdapter
			{
				internal ExpressionValue Invoke(object argument)
				{
					return (ExpressionValue)this.Function(argument);
				}

				public DorvetecSimpleStringFunc Function;
			}

			private sealed class FunctionInvoker
			{
				/// <summary>
				/// The user function receives the run space's element, not the run space itself.
				/// </summary>
				internal ExpressionValue InvokeWithContext(ElementRunSpace elementRunSpace, IRunSpaceContext specificRunSpaceContext)
				{
					UserRunSpace runSpace = elementRunSpace as UserRunSpace;
					try
					{
						return this.Invoker(runSpace.GetElement());
					}
					catch (Exception ex)
					{
						// With rethrow off, take function 'Rate' failing on 'Plant.Tank1' with
						// 'Bad input'. It reports "Exception in 'Rate' function of 'Plant.Tank1',
						// exception message: Bad input" and returns ExpressionValue.AnyValue.
						if (runSpace.GetRethrowErrors())
						{
							throw;
						}
						ErrorReporter.Report(runSpace, string.Format("Exception in '{0}' function of '{1}', exception message: {2}", new object[]
						{
							this.FunctionName,
							runSpace.HierarchicalName,
							ex.Message
						}));
					}
					return ExpressionValue.AnyValue;
				}

				public Func<object, ExpressionValue> Invoker;

				public string FunctionName;
			}
		}

		/// <summary>
		/// Properties come from dVV, states and events are fetched again on each access, and each
		/// ElementFunctions access creates a new FunctionRegistry that writes into the same parent.
		/// </summary>
		private class ElementSchema : IElementSchema
		{
			public ElementSchema(UserElementDefinition element)
			{
				this.element = element;
			}

			public IPropertyDefinitions PropertyDefinitions
			{
				get
				{
					return this.element.dVV;
				}
			}

			public IStateDefinitions StateDefinitions
			{
				get
				{
					return this.element.GetStates();
				}
			}

			public IEventDefinitions EventDefinitions
			{
				get
				{
					return this.element.GetEvents();
				}
			}

			public IElementFunctions ElementFunctions
			{
				get
				{
					return new UserElementDefinition.FunctionRegistry(this.element);
				}
			}

			private UserElementDefinition element;
		}

		[Serializable]
		private sealed class DefinitionCacheFactory
		{
			/// <summary>
			/// Ignores its model argument and returns a new empty dictionary on each call;
			/// DefaultDefinition uses it as cacheFactory.
			/// </summary>
			internal Dictionary<Guid, UserElementDefinition> CreateCache(ModelContext _)
			{
				return new Dictionary<Guid, UserElementDefinition>();
			}

			public static readonly UserElementDefinition.DefinitionCacheFactory Instance = new UserElementDefinition.DefinitionCacheFactory();
		}
	}
}
