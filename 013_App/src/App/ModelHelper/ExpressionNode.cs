namespace App.ModelHelper
{
#region Instructions
/// <summary>
/// Base of every instruction in an expression's instruction stack. Each node reads and writes a
/// shared value stack through a stack pointer, reports what model items it references, and can
/// rebuild its own infix text.
/// </summary>
internal abstract class ExpressionNode
{
    /// <summary>
    /// Larger values bind tighter. Subclasses derive it from their position in the expression, for
    /// example 10 * position, plus 9 for nodes that consume operands.
    /// </summary>
    private int _precedence;
    /// <summary>
    /// Net change to the stack pointer after Execute: +1 for a literal push, 0 when the top slot is
    /// replaced in place, -2 when three slots collapse into one.
    /// </summary>
    private int _stackEffect;
    /// <summary>
    /// Set by the registry when it creates an instruction, and used as the display name by
    /// name-only and function nodes.
    /// </summary>
    private string _infixText;

    /// <summary>Executes this specific instruction.</summary>
    public abstract Handle Execute(
        App.Facility.ObjectRunSpace objectRunSpace,                // The run space of the element under which the current instruction is executing.
        AutoCompleteProviders.IRunSpaceContext engineOptions,            // The engine options for the current execution.
        App.Elements.ElementRunSpace contextElementInstance,    // The context element instance.
        App.Elements.ElementRunSpace originalContextElementInstance, // The original context element instance.
        ref int stackPointer,                        // The current stack pointer. Will change when pushing (+1) and popping (-1) values.
        Engine.ExpressionValue[] valueStack, // A reusable, mutable value stack.
        Dorvetec.DorvetecEnums.UnitType modelLengthUnitType, // The current model length unit type before axis unscaling.
        int modelLengthUnitTypeAxis,     // The current model length unit type 3D axis before axis unscaling.
        AutoCompleteProviders.UnitConversionsSet modelLengthUnitTypeCoordSys, // The current model length unit type coordinate system before axis unscaling.
        bool expressionIsInSystemDefinedState, // True if the expression using this instruction is defined in a system defined state.
        App.Bindings.IRuleReporter errorReporter               // reports errors
    );

    /// <summary>A simple accessor to the private field.</summary>
    public int GetPrecedence()
    {
        return this._precedence;
    }


    /// <summary>A simple accessor to the private field.</summary>
    protected void SetPrecedence(int precedence)
    {
        this._precedence = precedence;
    }

    /// <summary>A simple accessor to the private field.</summary>
    public int GetStackEffect()
    {
        return this._stackEffect;
    }


    /// <summary>A simple accessor to the private field.</summary>
    protected void SetStackEffect(int stackEffect)
    {
        this._stackEffect = stackEffect;
    }
    /// <summary>
    /// Returns true if this instruction makes an element reference.
    /// </summary>
    public virtual bool MakesElementReference(App.Elements.Element element)
    {
        return false;
    }

    /// <summary>
    /// Returns true if this instruction makes a property reference.
    /// </summary>
    public virtual bool MakesPropertyReference(App.Model.PropertyDefinition property)
    {
        return false;
    }

    /// <summary>
    /// Name-and-type form of the property reference check, for callers that have no property
    /// definition object at hand.
    /// </summary>
    public virtual bool MakesPropertyReference(string name, System.Type type)
    {
        return false;
    }

    /// <summary>
    /// Returns true if this instruction makes a state reference.
    /// </summary>
    public virtual bool MakesStateReference(App.Model.StateVariable2 state)
    {
        return false;
    }

    /// <summary>
    /// Returns true if this instruction makes a list reference.
    /// </summary>
    public virtual bool MakesListReference(App.Properties.ListDefinition list)
    {
        return false;
    }

    /// <summary>
    /// Returns true if this instruction makes a table reference.
    /// </summary>
    public virtual bool MakesTableReference(App.Tables.Table2 table)
    {
        return false;
    }

    /// <summary>
    /// Returns true if this instruction makes a lookup table reference.
    /// </summary>
    public virtual bool MakesLookupTableReference(AutoCompleteProviders.UserFunctionTable lookupTable)
    {
        return false;
    }

    /// <summary>
    /// Returns true if this instruction makes a changeover matrix reference.
    /// </summary>
    public virtual bool MakesChangeoverMatrixReference(ValueProviders.ChangeoverMatrix2 changeoverMatrix)
    {
        return false;
    }

    /// <summary>
    /// Returns true if this instruction makes a token definition reference.
    /// </summary>
    public virtual bool MakesTokenDefinitionReference(App.Tokens.TokenDefinition tokenDefinition)
    {
        return false;
    }

    /// <summary>
    /// Returns true if this instruction makes an object definition reference.
    /// </summary>
    public virtual bool MakesObjectDefinitionReference(App.Facility.FacilityModel intelligentObjectDefinition)
    {
        return false;
    }

    /// <summary>
    /// Returns true if this instruction makes an expression function reference.
    /// </summary>
    public virtual bool MakesExpressionFunctionReference(ValueProviders.ExpressionFunctionItem function)
    {
        return false;
    }

    /// <summary>
    /// Returns true if this instruction makes an input parameter reference.
    /// </summary>
    public virtual bool MakesInputParameterReference(ValueProviders.InputParameter2 function)
    {
        return false;
    }

    /// <summary>
    /// Returns true if this instruction makes an element function reference.
    /// </summary>
    public virtual bool MakesElementFunctionReference(string functionName)
    {
        return false;
    }

    /// <summary>
    /// Returns true if this instruction makes a transfer point reference.
    /// </summary>
    public virtual bool MakesTransferPointReference(App.Elements.ExternalNode transferPoint)
    {
        return false;
    }

    /// <summary>
    /// Returns true if this instruction makes a schedule reference.
    /// </summary>
    public virtual bool MakesScheduleReference(App.Experimentation.WorkSchedule schedule)
    {
        return false;
    }

    /// <summary>
    /// Returns true if this instruction requires a particular run space to evaluate.
    /// </summary>
    public virtual bool RequiresRunSpaceToEvaluate()
    {
        return false;
    }

    /// <summary>
    /// Notifies the instruction that it has been added to the instruction stack at the given index.
    /// </summary>
    /// <param name="position">The instruction stack position.</param>
    public virtual void NotifyAddedToInstructionStackAt(int position)
    {
    }

    /// <summary>
    /// Returns true if this instruction needs fixups after object references have been updated.
    /// </summary>
    public virtual bool NeedsFixups
    {
        get { return false; }
    }

    /// <summary>
    /// Collects all the "base" referenced intelligent objects.
    /// </summary>
    public virtual void CollectReferencedObjects(PropertyGrid.IReferenceCollector objectReferences)
    {
    }

    /// <summary>
    /// Gets the scope of this instruction's expression.
    /// </summary>
    public virtual Engine.EvalCursor Scope
    {
        // Default scope for nodes that do not bind to a particular object definition.
        get { return Engine.EvalCursor.NullSource; }
    }

    /// <summary>
    /// A classification of this instruction.
    /// </summary>
    public virtual DisplayMode Classification
    {
        get { return DisplayMode.Option3; }
    }
        
    /// <summary>
    /// The infix string of this instruction, using the supplied functions to pop input values from the stack. 
    /// </summary>
    /// <param name="popFunc">A function that will remove "inputs" from the value stack.</param>
    /// <param name="postExpression">The instruction that follows this instruction in the expression, if any</param>
    /// <returns>The infix string of this instruction, using the supplied functions to pop input values from the stack</returns>
    public virtual string ToInfixString(System.Func<string> popFunc, ExpressionNode postExpression)
    {
        // A null result means this node has no infix form of its own.
        return null;
    }

    /// <summary>
    /// A human readable name of this instruction.
    /// </summary>
    public string InfixText
    {
        get { return _infixText; }
        set { _infixText = value; }
    }

    /// <summary>
    /// Joins a prefix and a name with a dot, leaving out whichever part is empty.
    /// </summary>
    protected string JoinQualifiedName(System.Func<string> prefixFunc, System.Func<string> fixNameFunc)
    {
        // The name function runs before the prefix function. When the prefix function pops the
        // value stack, this order decides which operand each one sees.
        string part2 = fixNameFunc();
        string part1 = prefixFunc();
        // Example: prefix "A" and name "B" give "A.B". An empty prefix gives "B", and an empty
        // name gives "A".
        if (!string.IsNullOrEmpty(part1))
        {
            if (string.IsNullOrEmpty(part2)) return part1;
            return string.Format("{0}.{1}", part1, part2);
        }
        return part2;
    }

    /// <summary>
    /// If the instruction pushes inputs on the value stack, return an enumeration of them.
    /// </summary>
    public virtual System.Collections.Generic.IEnumerable<Engine.IExpressionEvaluator> Expressions
    {
        get { return System.Linq.Enumerable.Empty<Engine.IExpressionEvaluator>(); }
    }

    /// <summary>
    /// Defaults to false. Only nodes that override it report themselves as unary.
    /// </summary>
    public virtual bool IsUnary
    {
        get { return false; }
    }
}
#endregion
}   // namespace App.ModelHelper
