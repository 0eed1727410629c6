/*
 * Carries the settings for one scenario: name, replication count, control values, connector
 * configurations and table bindings. Only Name is validated, against the shared create-identifier
 * pattern.
 */
using BrideLin.DTO;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands;
public class ScenarioInfo
{
    [RegularExpression(CommandValues.CreateIdentifierRegex)]
    public string Name { get; set; }
    public int ReplicationsRequired { get; set; }
    public ControlValuePair[] ControlValues { get; set; }
    public ExperimentRunScenarioCurrentDataConnectorConfigurationDTO[] ConnectorConfigurations { get; set; }
    public ExperimentRunActiveTableBindingDTO[] ActiveTableBindings { get; set; }
}
