/*
 * Writes each ordinary log message as its own line on standard output.
 */
namespace App.Tables.Columns
{
    internal class ConsoleLogger : Logger
    {
        public override void LogMessage(string message)
        {
            System.Console.WriteLine(message);
        }
    }
}
