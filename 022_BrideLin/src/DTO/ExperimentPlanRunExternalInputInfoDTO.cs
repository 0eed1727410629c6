/*
 * Holds one external input's names and ids, plus the file name expected for it.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    public class ExperimentPlanRunExternalInputInfoDTO
    {
        public string InputName { get; set; }
        public string InputFileName { get; set; }
        public string ExpectedFileName { get; set; }
        public int InputId { get; set; }
        public int InputFileId { get; set; }
    }
}
