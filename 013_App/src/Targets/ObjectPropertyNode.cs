namespace Targets
{
internal class ObjectPropertyNode : App.ModelHelper.ExpressionNode
{
    /// <summary>
    /// The variable to whom this instruction pertains.
    /// </summary>
    public App.Model.TableRow PropertyReference;

    /// <summary>
    /// The object that defines the referenced variable.
    /// </summary>
    private readonly App.Facility.FacilityModel _definitionForReferencedVariable;

    /// <summary>
    /// The lookup used to name the referenced definition.
    /// </summary>
    private readonly AgentStatistics.IDefinitionLookup _elementModel;

    /// <summary>
    /// Constructs an instruction of variable value at the given position.
    /// </summary>
    public ObjectPropertyNode(App.Model.TableRow propertyReference, App.Facility.FacilityModel definitionForReferencedVariable, AgentStatistics.IDefinitionLookup elementModel, int position)
    {
        this.SetPrecedence(10 * position);  // No operands
        this.SetStackEffect(1);   // One result that will be the state value
        this.PropertyReference = propertyReference;
        this._definitionForReferencedVariable = definitionForReferencedVariable;
        this._elementModel = elementModel;
    }

    /// <summary>
    /// Executes this instruction.
    /// </summary>
    public override App.ModelHelper.Handle Execute(
        App.Facility.ObjectRunSpace objectRunSpace,
        AutoCompleteProviders.IRunSpaceContext engineOptions,
        App.Elements.ElementRunSpace contextElementInstance, // Either the 'elementrunspace' or a state sub run space of an element.
        App.Elements.ElementRunSpace originalContextElementInstance, // Either the 'elementrunspace' or a state sub run space of an element.
        ref int sp,
        Engine.ExpressionValue[] valueStack, // A reusable, mutable value stack.
        Dorvetec.DorvetecEnums.UnitType modelLengthUnitType,
        int modelLengthUnitTypeAxis,
        AutoCompleteProviders.UnitConversionsSet modelLengthUnitTypeCoordSys,
        bool expressionIsInSystemDefinedState,
        App.Bindings.IRuleReporter errorReporter)
    {
        // Reads the row's stored value directly and ignores the run-space arguments, so it gives
        // the same result in every object instance.
        valueStack[sp++] = (Engine.ExpressionValue)(double)PropertyReference.dvP;
        return App.ModelHelper.Handle.Zero;
    }

    public override bool MakesListReference(App.Properties.ListDefinition list)
    {
        // Every link in the chain is null-checked, so a partly built reference reports no list
        // instead of throwing.
        if (this.PropertyReference != null && this.PropertyReference.dvO != null && this.PropertyReference.dvO.BW() != null && this.PropertyReference.dvO.BW().dvn == list)
            return true;
        return false;
    }

    public override bool MakesObjectDefinitionReference(App.Facility.FacilityModel intelligentObjectDefinition)
    {
        if (intelligentObjectDefinition == this._definitionForReferencedVariable) return true;
        return base.MakesObjectDefinitionReference(intelligentObjectDefinition);
    }

    public override string ToInfixString(System.Func<string> popFunc, App.ModelHelper.ExpressionNode p)
    {
        // Unlike MakesListReference, this does no null checks, so a partly built reference throws
        // here.
        App.Properties.ListDefinition tableObject = this.PropertyReference.dvO.BW().dvn as App.Properties.ListDefinition;
        string member = this.PropertyReference[0].HXJ;
        string beginningMemberName = string.Empty;
        // Member names that are not valid identifiers are escaped, so the rebuilt text parses back
        // to the same member.
        if (member != null && !Parsing.NameValidator.TryValidateIdentifier(App.Expressions2.NameParser.A(member), false, ref beginningMemberName, false))
        {
            // Escape the name
            member = App.ResourceLocations.CsvEscaping.D(member);
        }

        // Qualified with the definition's reference name only when both the definition and the
        // lookup are known.
        if (this._definitionForReferencedVariable != null && this._elementModel != null)
        {
            return string.Format("{0}.{1}.{2}.{3}", this._elementModel.GetReferenceNameForDefinition(this._definitionForReferencedVariable), Engine.PropertyNames.ListName, tableObject != null ? tableObject.InstanceName : null, member);
        }
        return string.Format("{0}.{1}.{2}", Engine.PropertyNames.ListName, tableObject != null ? tableObject.InstanceName : null, member);
    }
}
}   // namespace Targets
