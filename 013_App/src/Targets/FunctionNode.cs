namespace Targets
{
#region Functions
/// <summary>
/// Abstract base class for function-like instructions that take parameters.
/// </summary>
internal abstract class FunctionNode : App.ModelHelper.ExpressionNode, App.ModelHelper.IParameterCounter
{
    /// <summary>
    /// The number of parameters counted so far.
    /// </summary>
    protected int parameterCount;

    /// <summary>
    /// The number of required parameters to this function.
    /// </summary>
    protected int requiredParameterCount;

    /// <summary>
    /// Constructs a new instance at the given position.
    /// </summary>
    public FunctionNode(int position)
    {
        // The +9 puts a function above the operands at the same position. Example: position 3
        // gives 39, against 30 for a literal.
        this.SetPrecedence(10 * position + 9);
    }

    /// <summary>
    /// Increments the parameter count.  If the count goes beyond the required count will return an error description otherwise null.
    /// </summary>
    public virtual string IncrementParameterCount()
    {
        // Called once for each parsed argument. The first call that goes past the required count
        // returns an error text, and every later extra call does too.
        this.parameterCount++;
        if (this.parameterCount > this.requiredParameterCount) return AddInContexts.ResourceStrings.nE();
        return null;
    }

    /// <summary>
    /// Returns the actual parameter count.
    /// </summary>
    public int ParameterCount
    {
        get { return parameterCount; }
    }

    /// <summary>
    /// Returns the minimum number of required parameters.
    /// </summary>
    public int NumberRequiredParameters
    {
        get { return requiredParameterCount; }
    }

    /// <summary>
    /// Returns the infix string of this instruction.
    /// </summary>
    /// <param name="popFunc">A function that will remove "inputs" from the value stack.</param>
    /// <param name="postExpression">The instruction that follows this instruction, if any.</param>
    /// <returns>The infix string of this instruction</returns>
    public override string ToInfixString(System.Func<string> popFunc, App.ModelHelper.ExpressionNode postExpression)
    {
        if (this.ParameterCount > 0)
        {
            // Arguments are popped last first, then reversed back into source order. Example:
            // popping "c","b","a" gives "f(a,b,c)".
            return string.Format("{0}({1})", InfixText, string.Join(",", System.Linq.Enumerable.Reverse<string>(Csv.SequenceHelper.A<string>(() => popFunc(), this.ParameterCount))));
        }
        return InfixText;
    }
}
#endregion

#region Simple Instructions
/// <summary>
/// Abstract base class for instructions whose infix string is their name.
/// </summary>
internal abstract class SimpleNode : App.ModelHelper.ExpressionNode
{
    /// <summary>
    /// Initializes this instruction.
    /// </summary>
    public SimpleNode()
    {
    }

    /// <summary>
    /// Returns the infix string of this node in the expression.
    /// </summary>
    /// <param name="popFunc">A function that will remove "inputs" from the value stack.</param>
    /// <param name="postExpression">The instruction that follows this instruction, if any.</param>
    /// <returns>The infix string of this instruction</returns>
    public override string ToInfixString(System.Func<string> popFunc, App.ModelHelper.ExpressionNode postExpression)
    {
        // Ignores popFunc, so it consumes no stack entries when infix text is rebuilt.
        return InfixText;
    }
}
#endregion
}   // namespace Targets
