/*
 * Holds one response value from one replication of one scenario. The scenario and response objects
 * are kept, so ScenarioName and ResponseName read the current instance name and response name each
 * time they are accessed.
 */
using System.Reflection;
using App.Experimentation;
using AddInRegistry;

namespace Dorvetec.Experimentation;

/// <summary>
/// A single sample of a response value which is created for each replication.
/// </summary>
[Obfuscation(Exclude = true)]
internal class ExperimentResponseResultDetail
{
    private readonly ExperimentScenario _scenario;
    private readonly int _replication;
    private readonly ExperimentResponse _response;
    private readonly double _value;

    public ExperimentResponseResultDetail(ExperimentScenario scenario, int replication, ExperimentResponse response, double value)
    {
        _scenario = scenario;
        _replication = replication;
        _response = response;
        _value = value;
    }

    [Obfuscation(Exclude = true)]
    public string ScenarioName => _scenario.InstanceName;

    [Obfuscation(Exclude = true)]
    public int Replication => _replication;

    [Obfuscation(Exclude = true)]
    public string ResponseName => _response.Name;

    [Obfuscation(Exclude = true)]
    public double Value => _value;
}
