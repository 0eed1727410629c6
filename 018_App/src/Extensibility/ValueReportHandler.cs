/*
 * Callback that receives current time as a double, token run space, run phase and machine ID.
 */
namespace Extensibility
{
    internal delegate void ValueReportHandler(double currentTimeAsDouble, App.Tokens.TokenRunSpace tokenRunSpace, ReportKind runPhase, string machineID);
}
