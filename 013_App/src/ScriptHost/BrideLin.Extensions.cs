/*
 * Converts an assigned compute work DTO into what the script host uses: an ExperimentRunWork built
 * from the DTO's named values, and a NativeState chosen from the "RunningExperiment" value. Both
 * only act on ExperimentRun work; any other type gives null or NativeState.Option0.
 */
using BrideLin.DTO;
using System.Linq;

namespace ScriptHost
{
    internal static class ComputeWorkExtensions
    {
        public static ExperimentRunWork ToExperimentRunWork( this AssignedComputeWorkDTO @this )
        {
            if ( @this.ComputeWorkType == AssignedComputeWorkType.ExperimentRun )
            {
                var result = new ExperimentRunWork();
                result.AuthorizationToken = @this.AuthorizationToken;
                // FirstOrDefault takes the first entry on duplicate names; a null value list or a
                // missing name gives an empty string.
                result.QueryEndpoint = @this.ComputeWorkValues?.FirstOrDefault( i => i.Name == "QueryEndpoint" )?.Value ?? string.Empty;

                // A missing or non-numeric id fails the parse and leaves ExperimentRunId at 0.
                if ( int.TryParse( @this.ComputeWorkValues?.FirstOrDefault( i => i.Name == "ExperimentRunId" )?.Value ?? string.Empty, out var experimentRunId ) )
                {
                    result.ExperimentRunId = experimentRunId;
                }

                // Unlike QueryEndpoint, this stays null when absent.
                result.ExperimentRunResultId = @this.ComputeWorkValues?.FirstOrDefault( i => i.Name == "ExperimentRunResultId" )?.Value;

                return result;
            }

            return null;
        }

        public static NativeState ToWorkKind( this AssignedComputeWorkDTO @this )
        {
            if ( @this.ComputeWorkType == AssignedComputeWorkType.ExperimentRun )
            {
                var runningExperiment = @this.ComputeWorkValues?.FirstOrDefault( i => i.Name == "RunningExperiment" )?.Value ?? string.Empty;

                // The comparison ignores case, so "TRUE" gives Option2, while a missing value or
                // "yes" gives Option1.
                if ( string.Compare( runningExperiment, "true", true ) == 0 )
                {
                    return NativeState.Option2;
                }
                else
                {
                    return NativeState.Option1;
                }
            }

            return NativeState.Option0;
        }
    }
}
