namespace App.Interop;

/// <summary>
/// Options shown in a property grid before an import; the attributes supply the labels, help text
/// and defaults the grid displays.
/// </summary>
class ImportOptions
{
    [System.ComponentModel.DisplayName("Ignore Uncolored Faces")]
    [System.ComponentModel.Description("If true, then import will ignore any faces " +
     "without color or texture information")]
    [System.ComponentModel.DefaultValue(false)]
    public bool IgnoreUncoloredFaces { get => ignoreUncoloredFaces; set => ignoreUncoloredFaces = value; }
    /// <summary>
    /// Empty or whitespace means no split file is passed to the importer.
    /// </summary>
    [System.ComponentModel.DisplayName("Split Animation File")]
    [System.ComponentModel.Description("Path to a text file which describes how the " +
     "first animation should be split, with an entry on each line of the file in the " +
     "form \"N1 - N2 Name\", where N1 is the start frame, N2 is the end frame, and Name " +
     "is the animation name.")]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("Advanced")]
    public string SplitAnimationFile { get => splitAnimationFile; set => splitAnimationFile = value; }

    [System.ComponentModel.DisplayName("Load Material")]
    [System.ComponentModel.Description("If false, any material settings, like " +
     "color or texture, will be ignored.")]
    [System.ComponentModel.DefaultValue(true)]
    public bool LoadMaterial { get => loadMaterial; set => loadMaterial = value; }

    private bool ignoreUncoloredFaces;
    private string splitAnimationFile;
    /// <summary>
    /// Starts true to match its DefaultValue attribute, so the grid does not show it as changed.
    /// </summary>
    private bool loadMaterial = true;
}
