/*
 * Finds the Python packages that the model's scripts ask for and has the script host install them,
 * at most once until reset. Scripts declare a package with a line that starts with #package
 * followed by a name. ScanPackages gathers these names from every top-level .py file into a set.
 * BuildPackageSetup compares the sorted set with the one installed last time, so an unchanged set
 * installs nothing. The resolved flag and the last set are shared state guarded by syncRoot;
 * ResetState clears only the flag, so the next call rescans but still installs nothing if the set
 * is unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Facility;

namespace AddInContexts;

partial class PackageScanner(FacilityModel owner)
{
    bool resolved;
    readonly object syncRoot = new();
    string lastPackages = string.Empty;

    FacilityModel Model() => owner;

    public void ResetState()
    {
        lock (syncRoot) resolved = false;
    }

    /// <summary>
    /// Multiline makes ^ match at each line start, so a line "#package numpy" captures "numpy".
    /// IgnoreCase also accepts "#PACKAGE", and only the first token without whitespace after the
    /// keyword is kept.
    /// </summary>
    private static System.Text.RegularExpressions.Regex PackageDirective() => new System.Text.RegularExpressions.Regex("^#package\\s+([^\\s]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline);

    static void CollectPackages(string executeScript, HashSet<string> packages)
    {
        if (string.IsNullOrWhiteSpace(executeScript))
            return;

        var matches = PackageDirective().Matches(executeScript);
        foreach (System.Text.RegularExpressions.Match match in matches)
        {
            if (match.Success)
            {
                string packageName = match.Groups[1].Value;
                // The set drops repeats, so a package named in several scripts is installed once.
                packages.Add(packageName);
            }
        }
    }

    public static HashSet<string> ScanPackages(string directoryPath, IProgress<string> progressReporter)
    {
        var packages = new HashSet<string>();

        // Get all Python scripts in the specified directory
        var scripts = Directory.GetFiles(directoryPath, "*.py", SearchOption.TopDirectoryOnly);
        foreach (var scriptPath in scripts)
        {
            try
            {
                var scriptContent = File.ReadAllText(scriptPath);
                CollectPackages(scriptContent, packages);
            }
            catch (Exception ex)
            {
                // A file that can't be read is reported and skipped, and the remaining scripts are
                // still scanned.
                progressReporter?.Report($"Error reading script file '{scriptPath}': {ex.Message}");
            }
        }
        return packages;
    }

    public string BuildPackageSetup(HostEnvironment scriptProcess, IProgress<string> progressReporter)
    {
        lock (syncRoot)
        {
            if (resolved)
                return string.Empty; // Already resolved

            var packages = ScanPackages(Model().GetScriptDirectory(), progressReporter);
            // Sorting makes the string independent of set order: {"pandas","numpy"} gives "numpy"
            // then "pandas" on separate lines. Since lastPackages starts empty, a directory that
            // declares no packages matches it and installs nothing.
            var packagesString = string.Join(Environment.NewLine, packages.OrderBy(x => x));

            if (lastPackages == packagesString)
            {
                resolved = true;
                return string.Empty; // No changes since last resolution
            }

            // resolved and lastPackages are set only after InstallPackages returns, so if it
            // throws, the next call scans and tries again.
            var message = scriptProcess.InstallPackages(packages, progressReporter);
            resolved = true;
            lastPackages = packagesString;

            return message;
        }
    }
}
