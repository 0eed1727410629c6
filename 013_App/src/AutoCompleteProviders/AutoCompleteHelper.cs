/*
 * Supplies autocomplete entries for an expression editor. Each IAutoCompleteSource appends choices
 * to a list the caller owns, and maps a typed identifier to the next source to query for the names
 * that may follow it. The location, date-time and enum providers are singletons that offer fixed
 * function signatures or reflected enum types, and EnumProvider turns an enum type name into an
 * EnumConstantProvider for that type's constants. ExpressionProvider and IsProvider list facility
 * members, tokens, element definitions, tables, elements and properties. AutoCompleteHelper is the
 * shared entry for a definition context, and ParentObjectProvider goes through it using the
 * facility found from ctx.HXo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using AddInContexts;
using AgentModel;
using App.Elements;
using App.Facility;
using App.Memory;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Engine;
using Resources;
using Dorvetec;

namespace AutoCompleteProviders
{
	/// <summary>
	/// Offers the two coordinate constructors that can follow "LocationAt". It resolves nothing
	/// further, so no member list can be chained after them.
	/// </summary>
	internal sealed class LocationProvider : IAutoCompleteSource
	{
		
		/// <summary>
		/// Created once by the static constructor; the private constructor stops any other
		/// instance, so every caller shares this object.
		/// </summary>
		private static readonly LocationProvider Instance;
		
		static LocationProvider()
		{
			LocationProvider.Instance = new LocationProvider();
		}
		
		private LocationProvider()
		{
		}
		
		public static LocationProvider GetInstance()
		{
			return LocationProvider.Instance;
		}
		
		public string GetName()
		{
			return "LocationAt";
		}
		
		public string GetDescription()
		{
			return ResourceStrings.gX();
		}
		
		/// <summary>
		/// Adds nothing when Member10 is set. Otherwise it appends both function templates with
		/// their parameter names written into the inserted text; ctx is not read.
		/// </summary>
		public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, FacilityModel ctx)
		{
			if (!flags.HasFlag(AutoCompleteOptions.Member10))
			{
				AutoCompleteChoice geographic = new AutoCompleteChoice("Geographic( latitude, longitude )", AutoCompleteChoiceType.Function, 2, ResourceStrings.gw());
				geographic.A(true);
				choices.Add(geographic);
				AutoCompleteChoice cartesian = new AutoCompleteChoice("Cartesian( x, y, z )", AutoCompleteChoiceType.Function, 2, ResourceStrings.gW());
				cartesian.A(true);
				choices.Add(cartesian);
			}
		}
		
		/// <summary>
		/// Always null, so the editor offers nothing after a location function.
		/// </summary>
		public IAutoCompleteSource GetAutoCompleteObject(string identifier, AutoCompleteOptions flags, FacilityModel ctx)
		{
			return null;
		}
	}
}
namespace AutoCompleteProviders
{
	/// <summary>
	/// Lists the enum types in DorvetecDefaultEnums.AllEnumTypes, and resolves one of them by name
	/// to a provider for its constants.
	/// </summary>
	internal sealed class EnumProvider : IAutoCompleteSource
	{
		
		private static readonly EnumProvider Instance;
		
		private static readonly Assembly EnumsAssembly;
		
		static EnumProvider()
		{
			EnumProvider.Instance = new EnumProvider();
			EnumProvider.EnumsAssembly = Assembly.Load("Dorvetec.Enums");
		}
		
		private EnumProvider()
		{
		}
		
		public static EnumProvider GetInstance()
		{
			return EnumProvider.Instance;
		}
		
		public string GetName()
		{
			return "Enum";
		}
		
		public string GetDescription()
		{
			return ResourceStrings.gp();
		}
		
		/// <summary>
		/// Only runs without Member10. Null entries in AllEnumTypes are skipped; the description
		/// comes from the type's DescriptionAttribute, or is empty when it has none.
		/// </summary>
		public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, FacilityModel ctx)
		{
			if (!flags.HasFlag(AutoCompleteOptions.Member10))
			{
				foreach (Type type in Dorvetec.DorvetecEnums.DorvetecDefaultEnums.AllEnumTypes)
				{
					if (!(type == null))
					{
						DescriptionAttribute descriptionAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(type, typeof(DescriptionAttribute));
						AutoCompleteChoice choice = new AutoCompleteChoice(type.Name, AutoCompleteChoiceType.Enum, 15, (descriptionAttribute == null) ? string.Empty : descriptionAttribute.Description);
						choice.a(true);
						choices.Add(choice);
					}
				}
			}
		}
		
		public IAutoCompleteSource GetAutoCompleteObject(string identifier, AutoCompleteOptions flags, FacilityModel ctx)
		{
			// Returns the first non-null type whose Name matches through NameComparer.A. If two
			// types share a name, the earlier one in AllEnumTypes wins. With no match the result
			// is null and nothing chains.
			Type type = Dorvetec.DorvetecEnums.DorvetecDefaultEnums.AllEnumTypes.FirstOrDefault((Type x) => x != null && NameComparer.A(identifier, x.Name));
			if (!(type != null))
			{
				return null;
			}
			return new EnumConstantProvider(type);
		}
	}
}
namespace AutoCompleteProviders
{
	/// <summary>
	/// Lists the named constants of one enum type given by EnumProvider.GetAutoCompleteObject, and
	/// ends the chain there.
	/// </summary>
	internal sealed class EnumConstantProvider : IAutoCompleteSource
	{
		
		private Type enumType;
		
		internal EnumConstantProvider(Type enumType)
		{
			this.enumType = enumType;
		}
		
		public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, FacilityModel ctx)
		{
			if (!flags.HasFlag(AutoCompleteOptions.Member10))
			{
				// The number shown after "=" is i, the position of the name in this array. For an
				// enum declared as { Red, Green } with default numbering, the details read "Red =
				// 0" and "Green = 1".
				string[] names = Enum.GetNames(this.enumType);
				for (int i = 0; i < names.Length; i++)
				{
					// The description is read from the DescriptionAttribute on the matching public
					// field, and is empty when that attribute is missing. The last argument is
					// markup with the constant name in bold.
					AutoCompleteChoice choice = new AutoCompleteChoice(names[i], AutoCompleteChoiceType.EnumConstant, 35, ((DescriptionAttribute)Attribute.GetCustomAttribute(this.enumType.GetField(names[i]), typeof(DescriptionAttribute)))?.Description ?? string.Empty, "<b>" + names[i] + "</b> = " + i.ToString());
					choice.A(true);
					choice.B(true);
					choices.Add(choice);
				}
			}
		}
		
		public IAutoCompleteSource GetAutoCompleteObject(string identifier, AutoCompleteOptions flags, FacilityModel ctx)
		{
			return null;
		}
	}
}
namespace AutoCompleteProviders
{
	/// <summary>
	/// Base for providers whose list is drawn from a fixed facility model, given at construction,
	/// plus the context passed in on each call. Subclasses only add a static name and description.
	/// </summary>
	internal abstract class ExpressionProvider : IAutoCompleteSource
	{
		
		/// <summary>
		/// Tables come from this model, while definitions and tokens used during resolution come
		/// from the ctx argument.
		/// </summary>
		private FacilityModel model;
		
		internal ExpressionProvider(FacilityModel model)
		{
			this.model = model;
		}
		
		public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, FacilityModel ctx)
		{
			if (!flags.HasFlag(AutoCompleteOptions.Member10))
			{
				// Drops the facility that is the same reference as the agent definition found from
				// ctx.HXo. ctx is dereferenced inside the filter, so it must not be null here;
				// IsProvider checks for that case and this method does not.
				Func<FacilityModel, bool> notOwnerFilter = (FacilityModel x) => (object)x != (object)AgentDefinition.GetFromContext(ctx.HXo);
				// The Is keyword goes in first, ahead of the members, tokens, element definitions
				// and tables that follow in that order.
				AutoCompleteChoice keyword = new AutoCompleteChoice(IsProvider.GetName(), AutoCompleteChoiceType.Keyword, 33, IsProvider.GetDescription());
				keyword.a(true);
				choices.Add(keyword);
				foreach (FacilityModel facilityModel in this.model.A(notOwnerFilter))
				{
					AutoCompleteChoice choice = new AutoCompleteChoice(facilityModel.ExpressionIdentifier, facilityModel.AutoCompleteChoiceType, (int)facilityModel.AutoCompleteChoiceIconIndex, facilityModel.Description(), null);
					choice.a(true);
					choice.A(true);
					choices.Add(choice);
				}
				foreach (TokenDefinition token in this.model.GetTokenBindings())
				{
					AutoCompleteChoice choice = new AutoCompleteChoice(token.Name, AutoCompleteChoiceType.TokenReference, 16, token.Description);
					choice.a(true);
					choices.Add(choice);
				}
				// Element definitions are added only when ctx.HXo exists; otherwise the list holds
				// just the keyword, members, tokens and tables.
				if (ctx.HXo != null)
				{
					foreach (ElementDefinitionBase definition in ElementDefinitionBase.GetAllDefinitions(ctx.HXo))
					{
						AutoCompleteChoice choice = new AutoCompleteChoice(definition.Name, AutoCompleteChoiceType.ElementReference, 5, definition.Description);
						choice.A(true);
						choice.a(true);
						choices.Add(choice);
					}
				}
				foreach (Table2 table in this.model.GetTables())
				{
					AutoCompleteChoice choice = new AutoCompleteChoice(table.Name, AutoCompleteChoiceType.Table, 12, table.Description);
					choice.a(true);
					choices.Add(choice);
				}
			}
		}
		
		/// <summary>
		/// Tries each kind of name in turn and returns the first hit: the Is keyword, ctx's
		/// definition registry, ctx's token definitions, element definitions under ctx.HXo, then
		/// this.model's tables. A facility and a table with the same name therefore resolve to the
		/// facility. The result is null when nothing matches.
		/// </summary>
		public IAutoCompleteSource GetAutoCompleteObject(string identifier, AutoCompleteOptions flags, FacilityModel ctx)
		{
			if (NameComparer.A(identifier, IsProvider.GetName()))
			{
				return new IsProvider();
			}
			FacilityModel definitionByName = ctx.GetDefinitionRegistry().GetDefinitionByName(identifier);
			if (definitionByName != null)
			{
				return definitionByName;
			}
			ElementDefinitionBase definition = ctx.GetTokenDefinitions().FindByName(identifier);
			if (definition != null)
			{
				return definition;
			}
			if (ctx.HXo != null)
			{
				definition = ElementDefinitionBase.FindDefinition(identifier, ctx.HXo);
				if (definition != null)
				{
					return definition;
				}
			}
			Table2 table = this.model.GetTables().FindTable(identifier);
			if (table != null)
			{
				return table;
			}
			return null;
		}
	}
}
namespace App.Experimentation
{
	/// <summary>
	/// Uses the member listing and resolution inherited from ExpressionProvider, under the name
	/// "Candidate".
	/// </summary>
	internal sealed class CandidateProvider : ExpressionProvider
	{
		
		internal CandidateProvider(FacilityModel model) : base(model)
		{
		}
		
		public static string GetName()
		{
			return "Candidate";
		}
		
		public static string GetDescription()
		{
			return ResourceStrings.gf();
		}
	}
}
namespace App.Experimentation
{
	/// <summary>
	/// Uses the member listing and resolution inherited from ExpressionProvider, under the name
	/// "Owner".
	/// </summary>
	internal sealed class OwnerProvider : ExpressionProvider
	{
		
		internal OwnerProvider(FacilityModel model) : base(model)
		{
		}
		
		public static string GetName()
		{
			return "Owner";
		}
		
		public static string GetDescription()
		{
			return ResourceStrings.HP();
		}
	}
}
namespace AutoCompleteProviders
{
	/// <summary>
	/// Source for the names that may follow the Is keyword. A new instance is created on each
	/// resolution because it holds no state.
	/// </summary>
	internal sealed class IsProvider : IAutoCompleteSource
	{
		
		internal IsProvider()
		{
		}
		
		public static string GetName()
		{
			return "Is";
		}
		
		public static string GetDescription()
		{
			return ResourceStrings.gS();
		}
		
		public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, FacilityModel ctx)
		{
			// With a null ctx, or with Member10 set, nothing is added.
			if (!flags.HasFlag(AutoCompleteOptions.Member10) && ctx != null)
			{
				Func<FacilityModel, bool> notOwnerFilter = (FacilityModel x) => (object)x != (object)AgentDefinition.GetFromContext(ctx.HXo);
				// Uses the same owner-excluding filter as ExpressionProvider, but walks ctx rather
				// than a stored model.
				foreach (FacilityModel facilityModel in ctx.A(notOwnerFilter))
				{
					AutoCompleteChoice choice = new AutoCompleteChoice(facilityModel.ExpressionIdentifier, facilityModel.AutoCompleteChoiceType, (int)facilityModel.AutoCompleteChoiceIconIndex, facilityModel.Description());
					choice.A(true);
					choices.Add(choice);
				}
				foreach (ElementDefinitionBase definition in ElementDefinitionBase.GetAllDefinitions(ctx.HXo))
				{
					AutoCompleteChoice choice = new AutoCompleteChoice(definition.Name, AutoCompleteChoiceType.ElementReference, 5, definition.Description);
					choice.A(true);
					choices.Add(choice);
				}
				// An element is offered when it is public; non-public elements are added only when
				// Member11 is also set.
				ctx.A(delegate(Element element)
				{
					if (element.IsPublic() || flags.HasFlag(AutoCompleteOptions.Member11))
					{
						AutoCompleteChoice choice = new AutoCompleteChoice(element.Name, element.AutoCompleteChoiceType, (int)element.AutoCompleteChoiceIconIndex, element.Description);
						choice.A(true);
						choices.Add(choice);
					}
				});
				// Only properties of type ObjectReferenceProperty are offered, all with icon index
				// 0.
				foreach (PropertyDefinition property in ctx.Bw().OfType<ObjectReferenceProperty>())
				{
					AutoCompleteChoice choice = new AutoCompleteChoice(property.Name, AutoCompleteChoiceType.Property, 0, property.Description);
					choice.A(true);
					choices.Add(choice);
				}
			}
		}
		
		/// <summary>
		/// Looks names up in this order and returns the first hit: ctx's definition registry,
		/// element definitions under ctx.HXo compared with NameComparer.a, then ctx.FindElement. A
		/// null ctx, or no match, gives null.
		/// </summary>
		public IAutoCompleteSource GetAutoCompleteObject(string identifier, AutoCompleteOptions flags, FacilityModel ctx)
		{
			if (ctx != null)
			{
				FacilityModel definitionByName = ctx.GetDefinitionRegistry().GetDefinitionByName(identifier);
				if (definitionByName != null)
				{
					return definitionByName;
				}
				ElementDefinitionBase definition = ElementDefinitionBase.GetAllDefinitions(ctx.HXo).Find((ElementDefinitionBase x) => NameComparer.a(x.Name, identifier));
				if (definition != null)
				{
					return definition;
				}
				Element element = ctx.FindElement(identifier, null);
				if (element != null)
				{
					return element;
				}
			}
			return null;
		}
	}
}
namespace AutoCompleteProviders
{
	/// <summary>
	/// Lists and resolves names against the facility obtained from ctx.HXo, with
	/// showChildrenAttributes set to true. ctx must be non-null because both methods read ctx.HXo.
	/// </summary>
	internal sealed class ParentObjectProvider : IAutoCompleteSource
	{
		
		internal ParentObjectProvider()
		{
		}
		
		public static string GetName()
		{
			return "ParentObject";
		}
		
		public static string GetDescription()
		{
			return ResourceStrings.Hp();
		}
		
		public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, FacilityModel ctx)
		{
			AutoCompleteHelper.AddAutoCompleteChoices(FacilityModel.Get(ctx.HXo), choices, flags, ctx, true);
		}
		
		public IAutoCompleteSource GetAutoCompleteObject(string identifier, AutoCompleteOptions flags, FacilityModel ctx)
		{
			return AutoCompleteHelper.FindAutoCompleteObject(FacilityModel.Get(ctx.HXo), identifier, flags, ctx, true);
		}
	}
}
namespace App.Memory
{
	/// <summary>
	/// Shared logic for listing and resolving names inside a definition context, which is either
	/// null for the top level or a specific definition.
	/// </summary>
	internal sealed class AutoCompleteHelper
	{
		
		/// <summary>
		/// Works through four cases: Member10 set or not, and context null or not. A null context
		/// lists the element definitions that are not obsolete, plus, when showChildrenAttributes
		/// is true, ctx's facilities other than the owner, and returns without delegating. A
		/// non-null context may first add member facilities or tokens, then appends the context's
		/// own choices after them.
		/// </summary>
		public static void AddAutoCompleteChoices(ElementDefinitionBase context, List<AutoCompleteChoice> choices, AutoCompleteOptions flags, FacilityModel ctx, bool showChildrenAttributes = false)
		{
			Func<FacilityModel, bool> notOwnerFilter = (FacilityModel x) => (object)x != (object)AgentDefinition.GetFromContext(ctx.HXo);
			if (flags.HasFlag(AutoCompleteOptions.Member10))
			{
				if (context == null)
				{
					// Definitions are filtered on their runtime type, so an obsolete subclass is
					// hidden even if its base type is not.
					foreach (ElementDefinitionBase definition in from x in ElementDefinitionBase.GetAllDefinitions(ctx.HXo)
					where !FactoryBuilder.IsObsolete(x.GetType())
					select x)
					{
						// With Member10 set, only definitions that report statistics or functions
						// are listed.
						if (definition.HasStatisticsOrFunctions())
						{
							AutoCompleteChoice choice = new AutoCompleteChoice(definition.Name, definition.AutoCompleteChoiceType, (int)definition.AutoCompleteChoiceIconIndex, definition.Description);
							choice.a(true);
							choices.Add(choice);
						}
					}
					if (showChildrenAttributes)
					{
						foreach (FacilityModel facilityModel in ctx.A(notOwnerFilter))
						{
							AutoCompleteChoice choice = new AutoCompleteChoice(facilityModel.ExpressionIdentifier, facilityModel.AutoCompleteChoiceType, (int)facilityModel.AutoCompleteChoiceIconIndex, facilityModel.Description(), null);
							choice.a(true);
							choices.Add(choice);
						}
					}
					return;
				}
				if (showChildrenAttributes)
				{
					// The branch depends on the context's runtime type. A context that is neither
					// a FacilityModel nor a TokenDefinition adds nothing here, and goes straight
					// to its own GetAutoCompleteChoices.
					if (context is FacilityModel)
					{
						foreach (FacilityModel facilityModel in ctx.CollectMembersExcluding(context as FacilityModel, notOwnerFilter))
						{
							AutoCompleteChoice choice = new AutoCompleteChoice(facilityModel.ExpressionIdentifier, facilityModel.AutoCompleteChoiceType, (int)facilityModel.AutoCompleteChoiceIconIndex, facilityModel.Description(), null);
							choice.a(true);
							choices.Add(choice);
						}
					}
					else if (context is TokenDefinition)
					{
						// Lists every token definition of ctx, not only those related to the
						// context token.
						foreach (TokenDefinition token in ctx.GetTokenDefinitions())
						{
							AutoCompleteChoice choice = new AutoCompleteChoice(token.Name, AutoCompleteChoiceType.TokenReference, 16, token.Description);
							choice.a(true);
							choices.Add(choice);
						}
					}
				}
				// The context's own choices are appended last, after any child entries added
				// above.
				context.GetAutoCompleteChoices(choices, flags, ctx);
				return;
			}
			// Without Member10 the same structure repeats, except that every non-obsolete
			// definition is listed whether or not it has statistics or functions.
			if (context == null)
			{
				foreach (ElementDefinitionBase definition in from x in ElementDefinitionBase.GetAllDefinitions(ctx.HXo)
				where !FactoryBuilder.IsObsolete(x.GetType())
				select x)
				{
					AutoCompleteChoice choice = new AutoCompleteChoice(definition.Name, definition.AutoCompleteChoiceType, (int)definition.AutoCompleteChoiceIconIndex, definition.Description);
					choice.a(true);
					choice.A(true);
					choices.Add(choice);
				}
				if (showChildrenAttributes)
				{
					foreach (FacilityModel facilityModel in ctx.A(notOwnerFilter))
					{
						AutoCompleteChoice choice = new AutoCompleteChoice(facilityModel.ExpressionIdentifier, facilityModel.AutoCompleteChoiceType, (int)facilityModel.AutoCompleteChoiceIconIndex, facilityModel.Description(), null);
						choice.a(true);
						choice.A(true);
						choices.Add(choice);
					}
				}
				return;
			}
			if (showChildrenAttributes)
			{
				if (context is FacilityModel)
				{
					foreach (FacilityModel facilityModel in ctx.CollectMembersExcluding(context as FacilityModel, notOwnerFilter))
					{
						AutoCompleteChoice choice = new AutoCompleteChoice(facilityModel.ExpressionIdentifier, facilityModel.AutoCompleteChoiceType, (int)facilityModel.AutoCompleteChoiceIconIndex, facilityModel.Description(), null);
						choice.a(true);
						choice.A(true);
						choices.Add(choice);
					}
				}
				else if (context is TokenDefinition)
				{
					foreach (TokenDefinition token in ctx.GetTokenDefinitions())
					{
						AutoCompleteChoice choice = new AutoCompleteChoice(token.Name, AutoCompleteChoiceType.TokenReference, 16, token.Description);
						choice.a(true);
						choice.A(true);
						choices.Add(choice);
					}
				}
			}
			// Reached only with a non-null context; the null case has already returned.
			context.GetAutoCompleteChoices(choices, flags, ctx);
		}
		
		/// <summary>
		/// Resolves an identifier under the same cases as AddAutoCompleteChoices and returns the
		/// first match, or null. flags are only passed on to context.GetAutoCompleteObject and do
		/// not filter the built-in lookups.
		/// </summary>
		public static IAutoCompleteSource FindAutoCompleteObject(ElementDefinitionBase context, string identifier, AutoCompleteOptions flags, FacilityModel ctx, bool showChildrenAttributes = false)
		{
			if (context == null)
			{
				// At the top level, element definition names take priority over facility member
				// names.
				ElementDefinitionBase definition = ElementDefinitionBase.GetAllDefinitions(ctx.HXo).FirstOrDefault((ElementDefinitionBase x) => NameComparer.a(x.Name, identifier));
				if (definition != null)
				{
					return definition;
				}
				if (showChildrenAttributes)
				{
					// Passes null where the listing passes notOwnerFilter, and searches the
					// members of the facility from ctx.HXo by ExpressionIdentifier.
					FacilityModel facilityModel = ctx.CollectMembersExcluding(FacilityModel.Get(ctx.HXo), null).FirstOrDefault((FacilityModel x) => NameComparer.a(x.ExpressionIdentifier, identifier));
					if (facilityModel != null)
					{
						return facilityModel;
					}
				}
			}
			else
			{
				if (showChildrenAttributes)
				{
					if (context is FacilityModel)
					{
						FacilityModel facilityModel = ctx.CollectMembersExcluding(context as FacilityModel, null).FirstOrDefault((FacilityModel x) => NameComparer.a(x.ExpressionIdentifier, identifier));
						if (facilityModel != null)
						{
							return facilityModel;
						}
					}
					else if (context is TokenDefinition)
					{
						// Narrows tokens matched by name to those owned by ctx, or to the one
						// given by TokenDefinition.Resolve(ctx.HXo), and keeps the first of them.
						TokenDefinition token = ctx.GetTokenDefinitions().a(identifier).Where((TokenDefinition x) => (object)x.GetOwner() == (object)ctx || (object)x == (object)TokenDefinition.Resolve(ctx.HXo)).FirstOrDefault();
						if (token != null)
						{
							return token;
						}
					}
				}
				// The context is asked only after the child lookup above fails, so a child with
				// the same name hides the context's own member.
				IAutoCompleteSource autoCompleteObject = context.GetAutoCompleteObject(identifier, flags, ctx);
				if (autoCompleteObject != null)
				{
					return autoCompleteObject;
				}
			}
			return null;
		}
	}
}
namespace AutoCompleteProviders
{
	/// <summary>
	/// Offers the fixed set of schedule functions under the name from PropertyNames.ScheduleName,
	/// and resolves nothing further.
	/// </summary>
	internal sealed class DateTimeFunctionsProvider : IAutoCompleteSource
	{
		
		private static readonly DateTimeFunctionsProvider Instance;
		
		static DateTimeFunctionsProvider()
		{
			DateTimeFunctionsProvider.Instance = new DateTimeFunctionsProvider();
		}
		
		private DateTimeFunctionsProvider()
		{
		}
		
		public static DateTimeFunctionsProvider GetInstance()
		{
			return DateTimeFunctionsProvider.Instance;
		}
		
		public string GetName()
		{
			return PropertyNames.ScheduleName;
		}
		
		public string GetDescription()
		{
			return ResourceStrings.hp();
		}
		
		/// <summary>
		/// With Member10 unset, appends eight function templates in a fixed order. The first is a
		/// bare name; the others carry parameter placeholders, either one dateTime or a
		/// fromDateTime and toDateTime range.
		/// </summary>
		public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, FacilityModel ctx)
		{
			if (!flags.HasFlag(AutoCompleteOptions.Member10))
			{
				AutoCompleteChoice nameChoice = new AutoCompleteChoice(PropertyNames.NameName, AutoCompleteChoiceType.Function, 2, ResourceStrings.hN());
				nameChoice.A(true);
				choices.Add(nameChoice);
				AutoCompleteChoice valueChoice = new AutoCompleteChoice(PropertyNames.ValueName + "( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.hP());
				valueChoice.A(true);
				choices.Add(valueChoice);
				AutoCompleteChoice nextValueChoice = new AutoCompleteChoice(PropertyNames.NextValueName + "( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.hn());
				nextValueChoice.A(true);
				choices.Add(nextValueChoice);
				AutoCompleteChoice timeOfNextValueChoice = new AutoCompleteChoice(PropertyNames.TimeOfNextValueName + "( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.hO());
				timeOfNextValueChoice.A(true);
				choices.Add(timeOfNextValueChoice);
				AutoCompleteChoice timeUntilNextValueChoice = new AutoCompleteChoice(PropertyNames.TimeUntilNextValueName + "( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.ho());
				timeUntilNextValueChoice.A(true);
				choices.Add(timeUntilNextValueChoice);
				AutoCompleteChoice averageValueChoice = new AutoCompleteChoice(PropertyNames.AverageValueName + "( fromDateTime, toDateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.hl());
				averageValueChoice.A(true);
				choices.Add(averageValueChoice);
				AutoCompleteChoice minimumValueChoice = new AutoCompleteChoice(PropertyNames.MinimumValueName + "( fromDateTime, toDateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.hm());
				minimumValueChoice.A(true);
				choices.Add(minimumValueChoice);
				AutoCompleteChoice maximumValueChoice = new AutoCompleteChoice(PropertyNames.MaximumValueName + "( fromDateTime, toDateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.hM());
				maximumValueChoice.A(true);
				choices.Add(maximumValueChoice);
			}
		}
		
		/// <summary>
		/// Always null, so nothing chains after a schedule function.
		/// </summary>
		public IAutoCompleteSource GetAutoCompleteObject(string identifier, AutoCompleteOptions flags, FacilityModel ctx)
		{
			return null;
		}
	}
}
