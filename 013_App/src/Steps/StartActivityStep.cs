/*
 * Deprecated step paired with EndActivityStep; it adds a Failed exit and renames the primary exit
 * to OK.
 */
namespace Steps;

[Dorvetec.Utils.Deprecated]
[Dorvetec.Containers.StepCategory("Regular", typeof(StepDefinitions.EndActivityStep))]
internal class StartActivityStep : App.Facility.TypedStep<StartActivityStep>
{
	public StartActivityStep(AgentStatistics.ModelContext context)
		: base("StartActivity", context, ("Failed", AddInContexts.ResourceStrings.ajF(), AddInContexts.ResourceStrings.ajf()))
	{
		this.n(AddInContexts.ResourceStrings.alK());
		// The base constructor runs first and creates the exit, so renaming it here overrides its
		// defaults.
		ExitPointItem().Name = "OK";
		ExitPointItem().Description = AddInContexts.ResourceStrings.ajG();
		ExitPointItem().DisplayName = AddInContexts.ResourceStrings.ajg();
	}

	public override App.Model.ObjectInstance CreateInstance(string name)
	{
		return new ReleaseObjectStep(name, base.HXo);
	}
}
