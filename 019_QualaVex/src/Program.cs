/*
 * Converts a report layout file from the command line by passing the source and destination paths
 * from the arguments to ReportConverter.ConvertReport and turning its result into an exit code.
 */
using System;
using DevExpress.XtraReports.Configuration;
using QualaVex;

internal class Program
{
    /// <summary>
    /// First argument must be path to original report, second must be path to new file.
    /// The second path may be the same as the first, in which case the original report will be overwritten.
    /// </summary>
    static int Main(string[] args)
    {
        // Set before any report is loaded so that layouts stored as CodeDom can be deserialized
        // during the conversion.
        Settings.Default.AllowCodeDomLayoutDeserialization = true;

        // Both missing arguments and a failed conversion return -1; only a successful conversion
        // returns 0.
        if (args.Length < 2)
        {
            Console.Error.WriteLine("Must provide orignal and final file name");
            return -1;
        }

        string originalname = args[0];
        string newname = args[1];
        bool successful = ReportConverter.ConvertReport(originalname, newname); 

        if (!successful)
        {
            System.Console.WriteLine("Failed to convert file");
            return -1;
        }

        System.Console.WriteLine("Successfully converted file");
        return 0;
    }
}
