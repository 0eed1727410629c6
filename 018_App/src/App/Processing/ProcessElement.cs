/*
 * Defines the "Process" element type. The constructor builds its property definitions: triggering
 * event and condition, token class, input-argument and return-value lists with their per-row
 * fields, token actions for the associated object, initial enablement, step tracing, plus three
 * more definitions passed to BJ(). GetPropertyForLoad maps property names from older saved files
 * onto the current ones. The static element functions answer token queries from expressions by
 * casting the run space to ProcessBlock, the type named by RunSpaceType. Every index these
 * functions take or return is 1-based and is shifted to 0-based before reaching the block.
 */
using AddInContexts;
using AgentStatistics;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using AddInDefinitions;
using Agents;
using App.Providers;
using App.Utilities;
using Extensibility;
using Native.Interop;
using o;
using Outflow;
using ParameterGrid;
using PooledBuffers;
using Properties;
using Q;
using ReplicationResolution;
using Rules;
using Dorvetec.Containers;
using Dorvetec.Packaging;
using Dorvetec.DorvetecEnums;
using U;
using ElementRunSpaceBase = App.Elements.ElementRunSpace;
using ElementDefinitionBase = App.Elements.ElementDefinitionBase;

namespace App.Processing;

public class ProcessElement : ElementDefinitionBase
{
    internal const string InputArgumentStateVariableName = "InputArgumentStateVariableName";

    /// <summary>
    /// Goes through the base class's generic A helper rather than calling the constructor directly.
    /// </summary>
    public static ProcessElement Create(ModelContext element)
    {
        return ElementDefinitionBase.A<ProcessElement>(element);
    }

    public ProcessElement(ModelContext element) : base("Process", element)
    {
        l(StringResources.iW());
        EventNameProperty value = new("TriggeringEventName");
        value.DisplayName = StringResources.abL();
        value.Description = StringResources.abk();
        value.CategoryName = StringResources.cs();
        value.RequiredValue = false;
        value.b(true);
        value.DefaultString = string.Empty;
        ConditionPropertyDefinition value2 = new("TriggeringEventCondition");
        value2.DisplayName = StringResources.abK();
        value2.Description = StringResources.abj();
        value2.CategoryName = StringResources.cs();
        value2.DefaultString = string.Empty;
        value2.RequiredValue = false;
        TokenClassProperty value3 = new("TokenClassName");
        value3.DisplayName = StringResources.abE();
        value3.Description = StringResources.abd();
        value3.CategoryName = StringResources.cP();
        value3.DefaultString = "Token";
        // Each row of this list holds the three column definitions added to czm below: name,
        // description and state variable name.
        ElementListProperty value4 = new("InputArguments", this);
        value4.DisplayName = StringResources.aBv();
        value4.Description = StringResources.aBV();
        value4.CategoryName = StringResources.cP();
        value4.RequiredValue = false;
        value4.b(false);
        NameProperty value5 = new("InputArgumentName");
        value5.DisplayName = StringResources.aBu();
        value5.Description = StringResources.aBU();
        value5.CategoryName = StringResources.cs();
        value5.DefaultString = string.Empty;
        value5.RequiredValue = true;
        value5.b(false);
        BaseProperty value6 = new("InputArgumentDescription");
        value6.DisplayName = StringResources.aBt();
        value6.Description = StringResources.aBT();
        value6.CategoryName = StringResources.cs();
        value6.DefaultString = string.Empty;
        value6.RequiredValue = false;
        value6.b(false);
        FlagDefinition value7 = new("InputArgumentStateVariableName");
        value7.DisplayName = StringResources.aBw();
        value7.Description = StringResources.aBW();
        value7.CategoryName = StringResources.cs();
        value7.DefaultString = string.Empty;
        value7.RequiredValue = false;
        value7.c(true);
        value7.b(false);
        value7.d(true);
        // Adding to czm makes these definitions the columns of each input-argument row instead of
        // top-level properties of the element.
        value4.czm.Add(value5);
        value4.czm.Add(value6);
        value4.czm.Add(value7);
        // Each return-value row gets a required name, an optional description and an expression
        // whose default text is "0.0".
        ElementListProperty value8 = new("ReturnValues", this);
        value8.DisplayName = StringResources.abB();
        value8.Description = StringResources.aba();
        value8.CategoryName = StringResources.cP();
        value8.RequiredValue = false;
        value8.b(false);
        NameProperty value9 = new("ReturnValueName");
        value9.DisplayName = StringResources.abA();
        value9.Description = StringResources.aBz();
        value9.CategoryName = StringResources.cs();
        value9.DefaultString = string.Empty;
        value9.RequiredValue = true;
        value9.b(false);
        BaseProperty value10 = new("ReturnValueDescription");
        value10.DisplayName = StringResources.aBY();
        value10.Description = StringResources.aBx();
        value10.CategoryName = StringResources.cs();
        value10.DefaultString = string.Empty;
        value10.RequiredValue = false;
        value10.b(false);
        ConditionPropertyDefinition value11 = new("ReturnValueExpression");
        value11.DisplayName = StringResources.aBZ();
        value11.Description = StringResources.aBy();
        value11.CategoryName = StringResources.cs();
        value11.DefaultString = "0.0";
        value11.RequiredValue = false;
        value10.b(false);
        value8.czm.Add(value9);
        value8.czm.Add(value10);
        value8.czm.Add(value11);
        EnumPropertyDefinition value12 = new("TokenActionOnAssociatedObjectDestroyed", typeof(TokenProcessingAction));
        value12.DisplayName = StringResources.abC();
        value12.Description = StringResources.abb();
        value12.CategoryName = StringResources.cP();
        // The default is the enum's zero value, stored as its member name so it reads back the
        // same way as a user-entered string.
        value12.DefaultString = default(TokenProcessingAction).ToString();
        EnumPropertyDefinition value13 = new("TokenActionOnAssociatedObjectTransferRequested", typeof(TokenProcessingAction));
        value13.DisplayName = StringResources.abD();
        value13.Description = StringResources.abc();
        value13.CategoryName = StringResources.cP();
        value13.DefaultString = default(TokenProcessingAction).ToString();
        EnumPropertyDefinition value14 = new("InitiallyEnabled", typeof(BooleanType));
        value14.DisplayName = StringResources.aBs();
        value14.Description = StringResources.aBS();
        value14.CategoryName = StringResources.cP();
        value14.DefaultString = "True";
        BooleanPropertyDefinition value15 = new("AllowStepTrace");
        value15.DisplayName = StringResources.aBR();
        value15.Description = StringResources.aBq();
        value15.CategoryName = StringResources.cP();
        value15.DefaultString = "True";
        // Only these nine definitions go into ay(); the row-level definitions are reachable only
        // through their parent lists.
        ay().Add(value);
        ay().Add(value2);
        ay().Add(value3);
        ay().Add(value4);
        ay().Add(value8);
        ay().Add(value12);
        ay().Add(value13);
        ay().Add(value14);
        ay().Add(value15);
        // These three are handed to BJ() rather than ay(), so they are kept apart from the
        // editable property list above.
        EnabledPropertyDefinition traceFlag = new("TraceFlag", false, true, Dorvetec.DorvetecEnums.NumericDataType.Boolean);
        traceFlag.CrB = 1.0;
        EnabledPropertyDefinition enabled = new("Enabled", false, false, Dorvetec.DorvetecEnums.NumericDataType.Boolean);
        enabled.Description = StringResources.aBr();
        EnabledPropertyDefinition returnValue = new("ReturnValue", false, false);
        returnValue.Description = StringResources.aBX();
        returnValue.CrB = 1.0;
        BJ().b(traceFlag);
        BJ().b(enabled);
        BJ().b(returnValue);
    }

    /// <summary>
    /// Each instance is private in scope and is built with this definition's dXl.
    /// </summary>
    public override BaseElement CreateInstance(string name)
    {
        return new ElementDefinition(name, ElementScope.Private, dXl);
    }

    /// <summary>
    /// Looks up the ProcessElement definition for the owner and asks it for an instance, so the
    /// cast holds because CreateInstance always returns an ElementDefinition.
    /// </summary>
    public static ElementDefinition CreateTokenElement(string name, ModelContext owner)
    {
        return (ElementDefinition)ElementDefinitionBase.A(typeof(ProcessElement), owner).CreateInstance(name);
    }

    public override Type ElementType => typeof(ElementDefinition);

    public override Type RunSpaceType => typeof(ProcessBlock);

    protected override Type AdditionalPropertiesForSpreadsheetInstanceType => typeof(ElementDefinition);

    /// <summary>
    /// Maps property names from older file versions onto current names; the checks run oldest
    /// first. For example, at version 10 "TokenAssociatedObjectDestroyedAction" maps to
    /// "TokenActionOnAssociatedObjectDestroyed", at version 50
    /// "OnAssociatedObjectTransferRequested" maps to
    /// "TokenActionOnAssociatedObjectTransferRequested", and at version 80 every name falls through
    /// to the base lookup.
    /// </summary>
    public override BaseProperty GetPropertyForLoad(string v, LoadContext version)
    {
        if (version.k() < 15 && StringUtil.a(v, "TokenAssociatedObjectDestroyedAction"))
        {
            return ay().A("TokenActionOnAssociatedObjectDestroyed", ModeFlag.Single);
        }
        // Files older than version 15 also pass this check, so the shorter "OnAssociated..." names
        // map for them too.
        if (version.k() < 77)
        {
            if (StringUtil.a(v, "OnAssociatedObjectDestroyed"))
            {
                return ay().A("TokenActionOnAssociatedObjectDestroyed", ModeFlag.Single);
            }
            if (StringUtil.a(v, "OnAssociatedObjectTransferRequested"))
            {
                return ay().A("TokenActionOnAssociatedObjectTransferRequested", ModeFlag.Single);
            }
        }
        if (version.k() < 79 && StringUtil.a(v, "TriggeringEvent"))
        {
            return ay().A("TriggeringEventName", ModeFlag.Single);
        }
        return base.GetPropertyForLoad(v, version);
    }

    /// <summary>
    /// This is the root of the TokensInProcess function group, and its value is the same token
    /// count NumberItems returns.
    /// </summary>
    [FunctionNamespace("TokensInProcess", 16)]
    [ElementFunction("TokensInProcess")]
    public static double TokensInProcess(ElementRunSpaceBase runSpace, IObjectRunContext context)
    {
        return NumberItems(runSpace, context);
    }

    [ElementFunction("TokensInProcess.NumberItems")]
    public static double NumberItems(ElementRunSpaceBase runSpace, IObjectRunContext context)
    {
        return ((ProcessBlock)runSpace).TokenCount();
    }

    [ElementFunction("TokensInProcess.FirstItem", ElementReferenceReturnType = typeof(TokenReferenceType))]
    public static ExpressionResult FirstItem(ElementRunSpaceBase runSpace, IObjectRunContext context)
    {
        return ((ProcessBlock)runSpace).FirstTokenNode();
    }

    [ElementFunction("TokensInProcess.LastItem", ElementReferenceReturnType = typeof(TokenReferenceType))]
    public static ExpressionResult LastItem(ElementRunSpaceBase runSpace, IObjectRunContext context)
    {
        return ((ProcessBlock)runSpace).LastTokenNode();
    }

    /// <summary>
    /// Takes a 1-based index. The double argument is truncated by the int cast, so 2.7 becomes 2.
    /// </summary>
    [ElementFunction("TokensInProcess.ItemAtIndex", new string[]
    {
        "index"
    }, ElementReferenceReturnType = typeof(TokenReferenceType))]
    public static ExpressionResult ItemAtIndex(ElementRunSpaceBase runSpace, IObjectRunContext context, ExpressionResult[] arguments)
    {
        ProcessBlock block = (ProcessBlock)runSpace;
        int index = (int)arguments[0].G();
        // Out of range means below 1 or above the count. With 3 tokens, index 3 reads TokenAt(2)
        // and index 4 is out of range.
        if (block.TokenCount() < index || index < 1)
        {
            // Depending on block.aS().bE(), a bad index either raises an expression error naming
            // the function or quietly yields ExpressionResult.alJ.
            if (block.aS().bE())
            {
                throw new ExpressionException(string.Format(StringResources.MV(), block.HierarchicalName + ".TokensInProcess.ItemAtIndex"));
            }
            return ExpressionResult.alJ;
        }
        return block.TokenAt(index - 1);
    }

    [ElementFunction("TokensInProcess.IndexOfItem", new string[]
    {
        "token"
    })]
    public static double IndexOfItem(ElementRunSpaceBase runSpace, IObjectRunContext context, ExpressionResult[] arguments)
    {
        ProcessBlock block = (ProcessBlock)runSpace;
        // A value that is not a Token gives null here and makes the result 0.
        Token token = arguments[0].g() as Token;
        if (token == null)
        {
            return 0.0;
        }
        // Turns the block's 0-based position into the 1-based index used by ItemAtIndex, so the
        // first token reports 1.
        return block.IndexOfToken(token) + 1;
    }

    [ElementFunction("TokensInProcess.Contains", new string[]
    {
        "token"
    })]
    public static double Contains(ElementRunSpaceBase runSpace, IObjectRunContext context, ExpressionResult[] arguments)
    {
        ProcessBlock block = (ProcessBlock)runSpace;
        Token token = arguments[0].g() as Token;
        // Membership is decided solely by IndexOfToken giving a non-negative position.
        if (token != null && block.IndexOfToken(token) >= 0)
        {
            return 1.0;
        }
        return 0.0;
    }

    /// <summary>
    /// Counts tokens whose daW collection holds at least one entry; the using block disposes the
    /// enumerator even if iteration throws.
    /// </summary>
    [ElementFunction("TokensInProcess.NumberBlocked")]
    public static double NumberBlocked(ElementRunSpaceBase runSpace, IObjectRunContext context)
    {
        ProcessBlock block = (ProcessBlock)runSpace;
        int num = 0;
        using (ProcessBlock.TokenEnumerator tokens = block.GetTokenEnumerator())
        {
            while (tokens.MoveNext())
            {
                if (tokens.Current.daW.Count > 0)
                {
                    num++;
                }
            }
        }
        return num;
    }

    /// <summary>
    /// Starts at the 1-based startIndex and follows at() links until it reaches a token whose dxr
    /// is the given object and whose ao() is the given task. If the chain ends first, the result is
    /// null.
    /// </summary>
    [ElementFunction("TokensInProcess.FirstItemFor", new string[]
    {
        "object",
        "task",
        "startIndex"
    }, ElementReferenceReturnType = typeof(TokenReferenceType))]
    public static ExpressionResult FirstItemFor(ElementRunSpaceBase runSpace, IObjectRunContext context, ExpressionResult[] arguments)
    {
        ProcessBlock block = (ProcessBlock)runSpace;
        AssociatedObject target = arguments[0].g() as AssociatedObject;
        ObjectReference task = arguments[1].i();
        int num = (int)arguments[2].G();
        // Unlike ItemAtIndex, a bad start index always raises an expression error here.
        if (block.TokenCount() < num || num < 1)
        {
            throw new ExpressionException(string.Format(StringResources.MV(), block.HierarchicalName + ".TokensInProcess.FirstItemFor"));
        }
        Token token = block.TokenAt(num - 1);
        while (token != null && (token.dxr != target || token.ao() != task))
        {
            token = token.at();
        }
        return token;
    }

    /// <summary>
    /// Works like FirstItemFor but follows aU() links from the start token instead of at().
    /// </summary>
    [ElementFunction("TokensInProcess.LastItemFor", new string[]
    {
        "object",
        "task",
        "startIndex"
    }, ElementReferenceReturnType = typeof(TokenReferenceType))]
    public static ExpressionResult LastItemFor(ElementRunSpaceBase runSpace, IObjectRunContext context, ExpressionResult[] arguments)
    {
        ProcessBlock block = (ProcessBlock)runSpace;
        AssociatedObject target = arguments[0].g() as AssociatedObject;
        ObjectReference task = arguments[1].i();
        int num = (int)arguments[2].G();
        if (block.TokenCount() < num || num < 1)
        {
            throw new ExpressionException(string.Format(StringResources.MV(), block.HierarchicalName + ".TokensInProcess.LastItemFor"));
        }
        Token token = block.TokenAt(num - 1);
        while (token != null && (token.dxr != target || token.ao() != task))
        {
            token = token.aU();
        }
        return token;
    }

    /// <summary>
    /// Supplies a DefaultTokenBuffer as the only collection provider for expression results.
    /// </summary>
    protected override IEnumerable<IListSource> BuildExpressionResultCollectionProviders()
    {
        yield return new DefaultTokenBuffer();
    }

    /// <summary>
    /// Kept for old expressions; it returns the same count as TokensInProcess.NumberItems.
    /// </summary>
    [DeprecatedElementFunction("NumberTokensInProcess")]
    public static double NumberTokensInProcess(ElementRunSpaceBase runSpace, IObjectRunContext context)
    {
        return ((ProcessBlock)runSpace).TokenCount();
    }

    /// <summary>
    /// Counts tokens whose ao() matches the task argument. Tokens with no task match a null task
    /// reference.
    /// </summary>
    [DeprecatedElementFunction("TokensInProcess.NumberLinkedToTask", new string[]
    {
        "task"
    })]
    public static double NumberLinkedToTask(ElementRunSpaceBase runSpace, IObjectRunContext context, ExpressionResult[] arguments)
    {
        ProcessBlock block = (ProcessBlock)runSpace;
        ObjectReference task = arguments[0].i();
        int num = 0;
        using (ProcessBlock.TokenEnumerator tokens = block.GetTokenEnumerator())
        {
            while (tokens.MoveNext())
            {
                if (tokens.Current.ao() == task)
                {
                    num++;
                }
            }
        }
        return num;
    }

    /// <summary>
    /// With includeTasks at 0 or below, only tokens for the object that carry no task are counted.
    /// For example, three tokens for the object, one with a task, give 2 with includeTasks 0 and 3
    /// with includeTasks 1.
    /// </summary>
    [DeprecatedElementFunction("TokensInProcess.NumberLinkedToObject", new string[]
    {
        "object",
        "includeTasks"
    })]
    public static double NumberLinkedToObject(ElementRunSpaceBase runSpace, IObjectRunContext context, ExpressionResult[] arguments)
    {
        ProcessBlock block = (ProcessBlock)runSpace;
        AssociatedObject target = arguments[0].g() as AssociatedObject;
        bool includeTasks = arguments[1].G() > 0.0;
        int num = 0;
        using (ProcessBlock.TokenEnumerator tokens = block.GetTokenEnumerator())
        {
            while (tokens.MoveNext())
            {
                Token current = tokens.Current;
                if (current.dxr == target && (includeTasks || current.ao() == null))
                {
                    num++;
                }
            }
        }
        return num;
    }

    /// <summary>
    /// Holds a single name string fixed at construction; Name() is a method marked with SpecialName
    /// rather than a property.
    /// </summary>
    public class ElementNameEventArgs : EventArgs
    {
        private readonly string name;

        public ElementNameEventArgs(string v)
        {
            name = v;
        }

        [SpecialName]
        public string Name()
        {
            return name;
        }
    }
}
