/*
 * Creates, reads, renames and parses the per-object Python script files whose names
 * ScriptFileNames builds. Errors while writing, deleting or renaming go to the caller's log
 * callback instead of being thrown. Delete and rename each try up to five times, pausing 100 ms
 * after each failed try.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using App.ResourceLocations;
using Microsoft.Extensions.Logging;

namespace AddInContexts;

static class ScriptFileOperations
{
    public static void InitializeScript(IScriptedObject scriptedObject, Action<string, LogLevel> log)
        => WriteScript(scriptedObject, scriptedObject.InitialContent, log);

    public static string ReadAndDeleteScript(IScriptedObject scriptedObject, Action<string, LogLevel> log)
    {
        string content = null;
        var fromFile = scriptedObject.BuildFilePath();
        // Returns null when no file exists, so callers can tell a missing script from an empty
        // one.
        if (!File.Exists(fromFile)) return null;

        // The content is read before deleting, so it is returned even if all five delete attempts
        // fail; a read failure throws to the caller.
        content = File.ReadAllText(fromFile);

        const int maxRetries = 5;
        for (var i = 0; i < maxRetries; i++)
        {
            try
            {
                File.Delete(fromFile);
                break;
            }
            catch (Exception ex)
            {
                log($"Failed to remove script file {fromFile}: {ex.Message}", LogLevel.Error);
            }
            // Reached only after a failed attempt, since success breaks out first; five failures
            // take about half a second in pauses.
            Thread.Sleep(100);
        }

        return content;
    }

    public static void RenameScript(IScriptedObject scriptedObject, string oldNameReferencedInContent, Action<string, LogLevel> log)
    {
        var oldName = scriptedObject.BuildFilePath(oldNameReferencedInContent);
        var newName = scriptedObject.BuildFilePath();

        // Skips the move when the old file is missing or the name did not change.
        if (File.Exists(oldName) && oldName != newName)
        {
            const int maxRetries = 5;
            for (var i = 0; i < maxRetries; i++)
            {
                try
                {
                    File.Move(oldName, newName);
                    break;
                }
                catch (Exception ex)
                {
                    log($"[Try {i}] Failed to rename script file from {oldName} to {newName}: {ex.Message}", LogLevel.Error);
                }
                Thread.Sleep(100);
            }
        }
    }

    public static void WriteScript(IScriptedObject scriptedObject, string content, Action<string, LogLevel> log)
    {
        // A null InitialContent therefore means InitializeScript creates no file.
        if (content is null) return;
        try
        {
            // false means overwrite rather than append; Encoding.UTF8 makes StreamWriter write a
            // byte order mark first.
            using (var writer = new StreamWriter(scriptedObject.BuildFilePath(), false, System.Text.Encoding.UTF8))
            {
                log($"Writing content to {scriptedObject.BuildFilePath()}...", LogLevel.Debug);
                writer.Write(content);
            }
            log($"Wrote content to {scriptedObject.BuildFilePath()}", LogLevel.Debug);
        }
        catch (Exception ex)
        {
            log($"Error setting script content for {scriptedObject.ScriptedObjectTypeName} {scriptedObject.ScriptedObjectName}: {ex.Message}", LogLevel.Error);
        }
    }

    public static (string typeName, string name)? ParseScriptFileName(string diskFileName)
    {
        var fileName = Path.GetFileName(diskFileName);
        if (!fileName.EndsWith(".py")) return null;
        // Only the first underscore ends the type name and the rest is rejoined, so
        // "Step_My_Mix.py" gives ("Step", "My_Mix"); a name with no underscore yields null.
        var parts = fileName.Split('_');
        if (parts.Length < 2) return null;
        return (parts[0], CsvEscaping.RemoveSuffix(string.Join("_", parts.Skip(1)), ".py"));
    }
    public static string GetObjectTypeName(string diskFileName)
        => ParseScriptFileName(diskFileName)?.typeName;
    public static string GetObjectName(string diskFileName)
        => ParseScriptFileName(diskFileName)?.name;
}
