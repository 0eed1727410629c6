/*
 * Defines the "Decide" step, with a "True" exit point and a second exit described as "False". It
 * has three properties: DecideType, which defaults to ConditionBased, a ConditionOrProbability
 * expression, and a random number stream. Its instances are DecideStep2 objects.
 */
using AddInContexts;
using AgentStatistics;
using App.Facility;
using App.Model;
using App.Storage;

namespace StepDefinitions;

[Dorvetec.Containers.StepCategory("Common Steps")]
internal class DecideStep : TypedStep<DecideStep>
{
    /// <summary>
    /// The tuple carries "False" plus two resource strings, following the name, display name and
    /// description pattern set on ExitPointItem, whose name is "True".
    /// </summary>
    public DecideStep(ModelContext context) : base("Decide", context, new System.Nullable<System.ValueTuple<string, string, string>>(new System.ValueTuple<string, string, string>("False", ResourceStrings.Gt(), ResourceStrings.GT())))
    {
        this.n(ResourceStrings.aLn());
        base.ExitPointItem().Name = "True";
        base.ExitPointItem().DisplayName = ResourceStrings.Gv();
        base.ExitPointItem().Description = ResourceStrings.GV();
        EnumPropertyDefinition decideType = new EnumPropertyDefinition("DecideType", typeof(Dorvetec.DorvetecEnums.DecideType))
        {
            DisplayName = ResourceStrings.Gs(),
            Description = ResourceStrings.GS(),
            CategoryName = ResourceStrings.cs(),
            DefaultString = Dorvetec.DorvetecEnums.DecideType.ConditionBased.ToString()
        };
        // This is optional and defaults to "0.0", so a new step starts from a zero value here.
        ExpressionPropertyDefinition conditionOrProbability = new ExpressionPropertyDefinition("ConditionOrProbability")
        {
            DisplayName = ResourceStrings.Gr(),
            Description = ResourceStrings.GR(),
            CategoryName = ResourceStrings.cs(),
            DefaultString = "0.0",
            RequiredValue = false
        };
        ExpressionPropertyDefinition randomNumberStream = new ExpressionPropertyDefinition("RandomNumberStream")
        {
            DisplayName = ResourceStrings.Gu(),
            Description = ResourceStrings.GU(),
            CategoryName = ResourceStrings.cP(),
            DefaultString = "0"
        };
        // The stream is tied to the decideType definition object through HXa, in the same way the
        // Create step ties its properties to createType.
        randomNumberStream.HXa = decideType;
        randomNumberStream.d(0.0);
        base.Bw().Add(decideType);
        base.Bw().Add(conditionOrProbability);
        base.Bw().Add(randomNumberStream);
    }

    /// <summary>
    /// The instance gets the context held in HXo.
    /// </summary>
    public override ObjectInstance CreateInstance(string name)
    {
        return new DecideStep2(name, HXo);
    }
}
