/*
 * Fixed file names for experiment runs; just one, the zipped log.
 */
namespace BrideLin;

public static class ExperimentRunKnownFileNames
{
    public const string LogZipFile = "LogFile.zip";
}
