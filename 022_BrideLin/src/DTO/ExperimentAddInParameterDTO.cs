/*
 * Defines one add-in parameter: its name, type, category, description, an initial value kept as a
 * string, and an array of value selections.
 */
using GalteZa;

namespace BrideLin.DTO
{

    public class ExperimentAddInParameterDTO
    {
        public string Name { get; set; }
        public ExperimentParameterType ParameterType { get; set; }
        public string CategoryName { get; set; }
        public string Description { get; set; }
        public string InitialValue { get; set; }
        public string[] ValueSelections { get; set; }
    }
}
