/*
 * Holds a mutable static default name for the reports folder.
 */
namespace App.Editors;

internal static class ReportSettings
{
    public static string DefaultReportFolder = "My Dorvetec Reports";
}
