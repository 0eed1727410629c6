/*
 * Maps a scripted object to its script file, named "<type name>_<object name>.py" in its parent's
 * script directory, e.g. "Step_Mix.py"; newObjectName substitutes another name, such as an old
 * one.
 */
using System.IO;

namespace AddInContexts;

static class ScriptFileNames
{
    public static string BuildFileName(this IScriptedObject scriptedObject, string newObjectName = null)
        => $"{scriptedObject.ScriptedObjectTypeName}_{newObjectName ?? scriptedObject.ScriptedObjectName}.py";

    public static string BuildFilePath(this IScriptedObject scriptedObject2, string newObjectName = null)
        => Path.Combine(scriptedObject2.ParentObjDef.GetScriptDirectory(), BuildFileName(scriptedObject2, newObjectName));
}
