/*
 * Holds the settings a user picks before an import, for a property grid to show. The grid takes
 * each entry's label, help text, grouping and default from the System.ComponentModel attributes.
 * The values live in private backing fields. Some fields are initialised to true so a new instance
 * starts with the same value its DefaultValue attribute names. In the shown code, only
 * IgnoreUncoloredFaces, SplitAnimationFile and LoadMaterial are read, by AssimpImporterBase, which
 * turns them into command-line switches. The remaining entries describe drawing imports.
 */
namespace App.Interop;

/// <summary>
/// Options shown in a property grid before an import (of a 3D model, or of a CAD drawing); the
/// attributes supply the labels, help text and defaults the grid displays.
/// </summary>
class ImportOptions
{
    /// <summary>
    /// AssimpImporterBase writes this value as the ignoreuncoloredfaces switch.
    /// </summary>
    [System.ComponentModel.DisplayName("Ignore Uncolored Faces")]
    [System.ComponentModel.Description("If true, then import will ignore any faces " +
     "without color or texture information")]
    [System.ComponentModel.DefaultValue(false)]
    public bool IgnoreUncoloredFaces { get => ignoreUncoloredFaces; set => ignoreUncoloredFaces = value; }
    /// <summary>
    /// The Advanced category shows this entry apart from the ungrouped ones. AssimpImporterBase
    /// passes it only when it is not blank, as a quoted splitfile switch.
    /// </summary>
    [System.ComponentModel.DisplayName("Split Animation File")]
    [System.ComponentModel.Description("Path to a text file which describes how the " +
     "first animation should be split, with an entry on each line of the file in the " +
     "form \"N1 - N2 Name\", where N1 is the start frame, N2 is the end frame, and Name " +
     "is the animation name.")]
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("Advanced")]
    public string SplitAnimationFile { get => splitAnimationFile; set => splitAnimationFile = value; }

    /// <summary>
    /// AssimpImporterBase writes this value as the loadmaterial switch, so the true default means
    /// materials are kept unless the user clears it.
    /// </summary>
    [System.ComponentModel.DisplayName("Load Material")]
    [System.ComponentModel.Description("If false, any material settings, like " +
     "color or texture, will be ignored.")]
    [System.ComponentModel.DefaultValue(true)]
    public bool LoadMaterial { get => loadMaterial; set => loadMaterial = value; }

    /// <summary>
    /// The field initializer gives true, which agrees with the DefaultValue attribute.
    /// </summary>
    [System.ComponentModel.DisplayName("Import Hatches")]
    [System.ComponentModel.Description("If false, hatch fills in the drawing are not imported.")]
    [System.ComponentModel.DefaultValue(true)]
    public bool ImportHatches { get => importHatches; set => importHatches = value; }

    /// <summary>
    /// The field initializer gives true, so a new instance keeps text, as its DefaultValue states.
    /// </summary>
    [System.ComponentModel.DisplayName("Import Text")]
    [System.ComponentModel.Description("If false, text in the drawing, including block attributes, is not imported.")]
    [System.ComponentModel.DefaultValue(true)]
    public bool ImportText { get => importText; set => importText = value; }

    /// <summary>
    /// Unitless takes the unit the drawing's header names.
    /// </summary>
    [System.ComponentModel.DisplayName("Units")]
    [System.ComponentModel.Description("The unit the drawing's coordinates are in. Unitless uses " +
     "the unit stored in the drawing.")]
    [System.ComponentModel.DefaultValue(WW.Cad.Model.DrawingUnits.Unitless)]
    public WW.Cad.Model.DrawingUnits Units { get => units; set => units = value; }

    /// <summary>
    /// AlignToTop and FlattenToGround both default to false.
    /// </summary>
    [System.ComponentModel.DisplayName("Align To Top")]
    [System.ComponentModel.Description("If true, the top of the drawing, rather than its bottom, " +
     "is placed at the floor.")]
    [System.ComponentModel.DefaultValue(false)]
    public bool AlignToTop { get => alignToTop; set => alignToTop = value; }

    /// <summary>
    /// According to its description, this setting places every point on the floor whatever its
    /// height.
    /// </summary>
    [System.ComponentModel.DisplayName("Flatten To Ground")]
    [System.ComponentModel.Description("If true, every point of the drawing is placed on the floor, " +
     "whatever its height.")]
    [System.ComponentModel.DefaultValue(false)]
    public bool FlattenToGround { get => flattenToGround; set => flattenToGround = value; }

    /// <summary>
    /// In hundredths of a unit; zero or less keeps every line.
    /// </summary>
    [System.ComponentModel.DisplayName("Minimum Line Length")]
    [System.ComponentModel.Description("Lines no longer than this, in hundredths of a unit, are " +
     "left out. Zero keeps every line.")]
    [System.ComponentModel.DefaultValue(0)]
    [System.ComponentModel.Category("Advanced")]
    public int MinimumLineLength { get => minimumLineLength; set => minimumLineLength = value; }

    private bool ignoreUncoloredFaces;
    private string splitAnimationFile;
    /// <summary>
    /// These three initializers are the only fields set to a non-zero start value. Each one matches
    /// the true DefaultValue of its property.
    /// </summary>
    private bool loadMaterial = true;
    private bool importHatches = true;
    private bool importText = true;
    private WW.Cad.Model.DrawingUnits units;
    private bool alignToTop;
    private bool flattenToGround;
    private int minimumLineLength;
}
