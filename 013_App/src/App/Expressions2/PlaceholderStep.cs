/*
 * Two step definitions marked StepNotUsed: "Missing" with only the default exit, and
 * "MissingBranched", which also declares an exit named "Exit2". Each definition creates its
 * matching LogStepBase step, so the steps keep their raw XML. On Execute, both steps only pass the
 * token on through PrimaryExit with false, so a run continues past them.
 */
namespace App.Expressions2;

using Dorvetec.Containers;
using BrideLin;
using Dorvetec;

using GalteZa;
using AddInRegistry;
using App.Facility;
using App.Model;
using App.Tokens;
using AgentStatistics;



[StepNotUsed]
internal class PlaceholderStepDefinition: TypedStep<PlaceholderStepDefinition>
{
    public PlaceholderStepDefinition(ModelContext projectData): base("Missing", projectData, default)
    {
    }
    public override ObjectInstance CreateInstance(string name)
    {
        return new PlaceholderStep(name, this.HXo);
    }
}


internal class PlaceholderStep: LogStepBase<PlaceholderStepDefinition>
{
    public PlaceholderStep(string name, ModelContext projectData): base(name, projectData)
    {
    }
    public override void Execute(TokenRunSpace executionContext)
    {
        this.PrimaryExit.A(executionContext, false);
    }
}


[StepNotUsed]
internal class PlaceholderBranchedStepDefinition: TypedStep<PlaceholderBranchedStepDefinition>
{
    public PlaceholderBranchedStepDefinition(ModelContext projectData): base("MissingBranched", projectData, ("Exit2", "", ""))
    {
    }
    public override ObjectInstance CreateInstance(string name)
    {
        return new PlaceholderBranchedStep(name, this.HXo);
    }
}


internal class PlaceholderBranchedStep: LogStepBase<PlaceholderBranchedStepDefinition>
{
    public PlaceholderBranchedStep(string name, ModelContext projectData): base(name, projectData)
    {
    }
    protected override void BindToPropertyInstances()
    {
        base.BindToPropertyInstances();
    }
    public override void Execute(TokenRunSpace executionContext)
    {
        // Exit2 is never taken; only PrimaryExit is used.
        this.PrimaryExit.A(executionContext, false);
    }
}
