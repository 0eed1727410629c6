/*
 * Builds a sorted array of the state names that can be referenced from a facility model, filtered
 * by read-only status and by state kind. GetValuesUnder adds names to one HashSet from the model's
 * own states, public elements, nested facility objects and connectors, and tables. Unless
 * onlyModelStates is set, it also adds agent definitions that have instances, facilities of other
 * experiment runners, and token definitions. A process element replaces all of this with its token
 * definition's states alone. Names are sorted with ValueNameComparer, the StateReferenceProperty
 * element names follow as a separately sorted block, and baseStatisticsInstanceName, when set,
 * goes first.
 */
using AddInRegistry;
using AgentModel;
using App.Containers;
using App.Elements;
using App.Experimentation;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.Inventory;
using App.Properties;
using App.Tables;
using App.Tokens;
using App.Transporters;
using Parsing;
using System;
using System.Collections.Generic;
using System.Linq;
using ValueProviders;
using Dorvetec.DorvetecEnums;

namespace App.Model
{
  internal class ValueNameCollector : IValueSource
  {
    private readonly bool onlyReadWriteStates;
    private readonly bool onlyModelStates;
    private readonly StateReferenceType stateReferenceTypeFilter;
    private string baseStatisticsInstanceName;
    private readonly ProcessElement processElement;

    public ValueNameCollector(string baseStatisticsInstanceName, bool onlyReadWriteStates, bool onlyModelStates, StateReferenceType stateReferenceTypeFilter, ProcessElement processBehavior)
    {
      this.baseStatisticsInstanceName = baseStatisticsInstanceName;
      this.onlyReadWriteStates = onlyReadWriteStates;
      this.onlyModelStates = onlyModelStates;
      this.stateReferenceTypeFilter = stateReferenceTypeFilter;
      this.processElement = processBehavior;
    }

    private bool MatchesFilter(StateVariable2 state)
    {
      // AnyState and DiscreteState accept every state; the other filters accept only their
      // matching type, and any filter value not listed rejects everything.
      switch (this.stateReferenceTypeFilter)
      {
        case StateReferenceType.AnyState:
          return true;
        case StateReferenceType.DiscreteState:
          return true;
        case StateReferenceType.LevelState:
          if (state is RateProperties)
            return true;
          break;
        case StateReferenceType.ListState:
          if (state is ResourceVariable)
            return true;
          break;
        case StateReferenceType.MovementState:
          if (state is PoseElement)
            return true;
          break;
        case StateReferenceType.QueueState:
          if (state is QueueDefinitionBase)
            return true;
          break;
        case StateReferenceType.QueueStateModifyable:
          QueueDefinitionBase modifiableList = state as QueueDefinitionBase;
          if (modifiableList != null && modifiableList.CanInsert && modifiableList.CanRemove)
            return true;
          break;
        case StateReferenceType.QueueStateRemovable:
          QueueDefinitionBase removableList = state as QueueDefinitionBase;
          if (removableList != null && removableList.CanRemove)
            return true;
          break;
        case StateReferenceType.ObjectOrElementReferenceState:
          if (state is ElementReferenceProperty2)
            return true;
          break;
        case StateReferenceType.StockQuantReferenceState:
          ElementReferenceProperty2 storage = state as ElementReferenceProperty2;
          // Accepts an element reference only when its definition is the same object as the
          // resolved stock quant definition.
          if (storage != null && (object) storage.Definition() == StockQuantDefinition.Resolve(state.GetDefaultContext()))
            return true;
          break;
        case StateReferenceType.StockReservationReferenceState:
          if (state is ExpressionVariable)
            return true;
          break;
      }
      return false;
    }

    private void AddQualifiedStateNames(HashSet<string> names, string prefix, StateVariable2 state)
    {
      // Read-only states are skipped only when onlyReadWriteStates is set; parameters are then
      // checked one by one below.
      if (this.onlyReadWriteStates && state.GetIsReadOnly() || !this.MatchesFilter(state))
        return;
      string str;
      if (prefix.Length > 0)
      {
        // The prefix is quoted once here, and that quoted form is reused for the parameter names.
        prefix = this.QuoteName(prefix);
        str = prefix + "." + state.StateName;
      }
      else
        str = state.StateName;
      if (!names.Contains(str))
        names.Add(str);
      if (state.Parameters == null)
        return;
      // index follows each parameter's position so that ParameterIsReadOnly checks the right one.
      int index = 0;
      foreach (TextPair parameter in state.Parameters)
      {
        if (!this.onlyReadWriteStates || !state.ParameterIsReadOnly(index))
        {
          // Parameter names take the form prefix.State.Parameter, or State.Parameter without a
          // prefix.
          str = prefix.Length <= 0 ? state.StateName + "." + parameter.Name : prefix + "." + state.StateName + "." + parameter.Name;
          if (!names.Contains(str))
            names.Add(str);
        }
        ++index;
      }
    }

    private string QuoteName(string name)
    {
      string str = null;
      // A name that validates as an identifier, or two validating halves around a single '@', is
      // kept as is; any other name is wrapped in backquotes.
      if (NameValidator.TryValidateIdentifier(name, false, ref str, false))
        return name;
      string[] strArray = name.Split('@');
      if (strArray.Length == 2 && NameValidator.TryValidateIdentifier(strArray[0], false, ref str, false) && NameValidator.TryValidateIdentifier(strArray[1], false, ref str, false))
        return name;
      return "`" + name + "`";
    }

    private void AddStateNames(HashSet<string> names, string prefix, StateVariable2 state)
    {
      // Unlike AddQualifiedStateNames, this does not quote the prefix, because callers pass one
      // already built by CombineName.
      if (this.onlyReadWriteStates && state.GetIsReadOnly() || !this.MatchesFilter(state))
        return;
      string str = prefix.Length <= 0 ? state.StateName : prefix + "." + state.StateName;
      if (!names.Contains(str))
        names.Add(str);
      if (state.Parameters == null)
        return;
      int index = 0;
      foreach (TextPair parameter in state.Parameters)
      {
        if (!this.onlyReadWriteStates || !state.ParameterIsReadOnly(index))
        {
          str = prefix.Length <= 0 ? state.StateName + "." + parameter.Name : prefix + "." + state.StateName + "." + parameter.Name;
          if (!names.Contains(str))
            names.Add(str);
        }
        ++index;
      }
    }

    private string CombineName(string prefix, string name)
    {
      string str = this.QuoteName(name);
      if (prefix.Length > 0)
        return prefix + "." + str;
      return str;
    }

    private void CollectElementStates(HashSet<string> names, Element element, string prefix = "")
    {
      // Agent instances, volumetric entities and transporters are skipped together with everything
      // under them.
      if (element is AgentInstance || element is VolumetricEntityElement || element is TransporterInstance)
        return;
      string elementPrefix = this.CombineName(prefix, element.InstanceName);
      foreach (StateValueProperty value in element.States)
      {
        // Private states are left out.
        if (!value.Element.GetIsPrivate())
          this.AddStateNames(names, elementPrefix, value.Element);
      }
    }

    private void CollectFacility(HashSet<string> names, FacilityModel facility, string prefix)
    {
      facility.ForEachElement(element =>
      {
        // Only public elements, objects and connectors are descended into.
        if (!element.IsPublic())
          return;
        this.CollectElementStates(names, element, prefix);
      });
      foreach (AttachedObjectType obj in facility.Elements2)
      {
        if (obj.IsPublic())
          this.CollectObject(names, obj, prefix);
      }
      foreach (AttachedObjectType obj in facility.Connectors)
      {
        if (obj.IsPublic())
          this.CollectObject(names, obj, prefix);
      }
    }

    private void CollectObject(HashSet<string> names, AttachedObjectType obj, string prefix = "")
    {
      if (obj is AgentInstance || obj is VolumetricEntityElement || obj is TransporterInstance)
        return;
      // Recurses into the object's definition as a facility, extending the prefix with the quoted
      // instance name, so nested states read as Outer.Inner.Element.State.
      this.CollectFacility(names, (FacilityModel) obj.definition, this.CombineName(prefix, obj.InstanceName));
    }

    public string[] GetValuesUnder(FacilityModel model)
    {
      // A null model gives null rather than an empty array.
      if (model == null)
        return null;
      ValueNameComparer comparer = new ValueNameComparer();
      HashSet<string> names = new HashSet<string>();
      // With a process element, only its token states are returned, without the property names or
      // the base statistics name.
      if (this.processElement != null)
      {
        TokenDefinition tokenDefinition = this.processElement.DefinitionHolder();
        if (tokenDefinition != null)
          this.CollectTokenStates(tokenDefinition, names);
        return names.OrderBy<string, string>(name => name, comparer).ToArray<string>();
      }
      foreach (StateVariable2 state in model.GetStates())
        this.AddQualifiedStateNames(names, "", state);
      model.ForEachElement(element => this.CollectElementStates(names, element, ""));
      foreach (AttachedObjectType obj in model.Elements2)
        this.CollectObject(names, obj, "");
      foreach (AttachedObjectType obj in model.Connectors)
        this.CollectObject(names, obj, "");
      using (IEnumerator<Table2> enumerator = model.GetTables().GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          Table2 table = enumerator.Current;
          // Table states are prefixed with the table's name.
          table.GetScopeContext().ForEachState(state => this.AddQualifiedStateNames(names, table.Name, state));
        }
      }
      List<AgentDefinition> agents = new List<AgentDefinition>();
      if (!this.onlyModelStates)
      {
        foreach (ReferenceStore.ReferenceEntry entry in model.GetDefinitionRegistry().AllReferences.Where<ReferenceStore.ReferenceEntry>(reference => reference.Definition is AgentDefinition))
        {
          // Agent definitions without any instances contribute nothing.
          if (entry.Definition.GetAllAssociatedInstances().Count > 0)
          {
            foreach (StateVariable2 state in entry.Definition.GetStates())
            {
              if (!state.GetIsPrivate())
                this.AddQualifiedStateNames(names, entry.Name, state);
            }
            agents.Add(entry.Definition as AgentDefinition);
          }
        }
        AddInDataSource dataSource = model.Runtime.Model;
        if (dataSource != null)
        {
          for (int index = 0; index < dataSource.GetCount(); ++index)
          {
            ExperimentRunner runner = dataSource.GetAt(index);
            // Public states of another runner's facility are added under that facility's name when
            // its model id differs from this model's and the agent check finds no match.
            if (runner.GetFacility().GetModelId() != model.GetModelId() && agents.Find(agent => agent.GetModelId() == model.GetModelId()) == null)
            {
              foreach (StateVariable2 state in runner.GetFacility().GetStates())
              {
                if (!state.GetIsPrivate())
                  this.AddQualifiedStateNames(names, runner.GetFacility().Name, state);
              }
            }
          }
        }
        // The token definition resolved from the model's definition context is collected first,
        // then each of the model's own token definitions.
        this.CollectTokenStates(TokenDefinition.Resolve(model.DefinitionContext), names);
        foreach (TokenDefinition tokenDefinition in model.GetTokenDefinitions())
          this.CollectTokenStates(tokenDefinition, names);
      }
      // Sorting and appending leave the state names first and the StateReferenceProperty names
      // after them, each block in comparer order.
      List<string> list1 = names.OrderBy<string, string>(name => name, comparer).ToList<string>();
      List<string> list2 = new List<string>(model.GetElementNames(node => node.GetType() == typeof (StateReferenceProperty)));
      list2.Sort(comparer);
      list1.AddRange(list2);
      // The base statistics name goes at the very front, outside the sorted order.
      if (this.baseStatisticsInstanceName != null)
        list1.Insert(0, this.baseStatisticsInstanceName);
      return list1.ToArray();
    }

    private void CollectTokenStates(TokenDefinition tokenDefinition, HashSet<string> names)
    {
      foreach (StateVariable2 state in tokenDefinition.GetStates())
        this.AddQualifiedStateNames(names, tokenDefinition.Name, state);
    }
  }
}
