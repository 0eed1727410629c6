/*
 * Keeps a capped, newest-first list of recent project paths and shows it as clickable labels in a
 * panel, one label per path, with the path in its Tag and its pin state in Checked. The inherited
 * ArrayList holds the paths with index 0 as the newest, while the panel keeps the labels in the
 * order they were added, which RemoveOldestUnpinned relies on. LoadRecentFiles fills both from the
 * saved collection, else from a text file in Documents, else from defaults, and SaveRecentFiles
 * writes them back with a marker on pinned entries. Clicking a label hides the menu and passes its
 * path to every handler registered through AddFileOpenedHandler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraBars.Ribbon.BackStageView;
using DevExpress.XtraEditors;

namespace App.Resources
{
  internal class RecentFileList : ArrayList, IDisposable
  {
    private PanelControl filePanel;
    /// <summary>
    /// Upper bound on entries. When 12 are present, adding another first drops the oldest unpinned
    /// one, and if all 12 are pinned the new path is not added.
    /// </summary>
    private const int MaxFileCount = 12;
    private ApplicationMenu applicationMenu;
    private Image selectedImage, image, glyph;
    private bool showFullPath, showPathToolTip;
    private List<string> projectFolders;
    private Font boldFont;
    /// <summary>
    /// Default example files, joined to the first project folder whose path contains "Examples"
    /// when nothing else loads and full paths are not shown.
    /// </summary>
    private readonly string[] exampleFiles = new string[]{ "PackagingSystem.spfx", "MiningExample.spfx", "AirportTerminal.spfx", "ManufacturingAssembly.spfx", "ClaudesPizza.spfx", "HospitalEmergencyDepartment.spfx", "WarehouseExample.spfx" };
    /// <summary>
    /// Collection supplied by the caller that LoadRecentFiles reads and SaveRecentFiles overwrites;
    /// when null, both skip it.
    /// </summary>
    private StringCollection savedFiles;
    private Action<string> fileOpened;
    /// <summary>
    /// Marks a pinned entry in stored paths, and AddRecentFile strips it, so "*C:\P\a.spfx" is
    /// added pinned as "C:\P\a.spfx".
    /// </summary>
    private const string PinnedPrefix = "*";
    private const string RecentFilesFileName = "DorvetecRecentFiles.ini";

    public void AddFileOpenedHandler( Action<string> handler )
    {
      this.fileOpened += handler;
    }

    public void RemoveFileOpenedHandler( Action<string> handler )
    {
      this.fileOpened -= handler;
    }

    public RecentFileList(ApplicationMenu applicationMenu, PanelControl filePanel, StringCollection savedFiles, Image selectedImage, Image image, Image glyph, bool showFullPath, bool showPathToolTip, IEnumerable<string> projectFolders)
    {
      this.applicationMenu = applicationMenu;
      this.selectedImage = selectedImage;
      this.image = image;
      this.glyph = glyph;
      this.filePanel = filePanel;
      this.showFullPath = showFullPath;
      this.showPathToolTip = showPathToolTip;
      this.projectFolders = new List<string>(projectFolders);
      this.savedFiles = savedFiles;
    }

    internal bool AddRecentFile( string path )
    {
      bool pinned = false;
      // Trailing separators are cut so a folder path such as "C:\Proj\" yields the name "Proj"
      // instead of an empty name, which would reject the entry.
      string filePath = path.TrimEnd( Path.DirectorySeparatorChar );
      if ( filePath.StartsWith( PinnedPrefix ) )
      {
        pinned = true;
        filePath = filePath.Substring( PinnedPrefix.Length );
      }
      string fileName = null;
      // Path.GetFileName throws on malformed paths, so such entries end with a null name and are
      // rejected below.
      try
      {
        fileName = Path.GetFileName( filePath );
      }
      catch ( Exception )
      {
        fileName = null;
      }

      if ( !string.IsNullOrWhiteSpace( fileName ) )
      {
        foreach ( AppMenuFileLabel existingLabel in this.filePanel.Controls )
        {
          // Paths are compared after full-path normalisation and ignoring case, so "c:\p\a.spfx"
          // matches an existing "C:\P\A.spfx" and the old label is replaced rather than
          // duplicated.
          if ( existingLabel.Tag is string && string.Compare( Path.GetFullPath( (string)existingLabel.Tag ).TrimEnd( Path.DirectorySeparatorChar ), Path.GetFullPath( filePath ).TrimEnd( Path.DirectorySeparatorChar ), StringComparison.InvariantCultureIgnoreCase ) == 0 )
          {
            // The existing pin state overrides any marker on the new path, so re-adding a pinned
            // file keeps it pinned.
            pinned = existingLabel.Checked;
            // The entry goes as it was stored, which may be written differently from the new path.
            this.Remove( existingLabel.Tag );
            existingLabel.LabelClick -= this.OnLabelClick;
            // Disposing the label also removes it from the panel, so the loop stops here rather
            // than continue over a changed collection.
            existingLabel.Dispose();
            break;
          }
        }

        bool canAdd = true;
        if ( this.Count >= MaxFileCount )
        {
          canAdd = this.RemoveOldestUnpinned();
        }
        if ( canAdd )
        {
          // The new path becomes index 0, the most recent, and its label is appended last in the
          // panel, so both orders agree.
          this.Insert( 0, filePath );

          AppMenuFileLabel label = new AppMenuFileLabel();
          this.filePanel.Controls.Add( label );

          // Save file path in the tag property
          label.Tag = filePath;

          // Configure text
          if ( this.showFullPath )
          {
            // Display full file path
            label.Text = filePath;
          }
          else
          {
            label.Text = fileName;
            if ( this.showPathToolTip )
            {
              if ( this.boldFont == null )
              {
                // One bold font is built from the first label's font and shared by all later
                // labels; Dispose releases it.
                this.boldFont = new Font(label.Appearance.Font, FontStyle.Bold );
              }

              label.Appearance.Font = this.boldFont;
              // Display full path as tool tip
              label.Description = filePath;
            }
          }
  
          label.Checked = pinned;
          label.AutoHeight = true;
          label.Dock = DockStyle.Top;

          // Configure images
          label.Image = this.image;
          label.SelectedImage = this.selectedImage;
          label.Glyph = this.glyph;

          label.LabelClick += this.OnLabelClick;

          this.RefreshLabels();
        }
        // True means the path had a usable name, even when every slot was pinned and nothing was
        // inserted.
        return true;
      }
      return false;
    }

    public void RemoveRecentFile( string path )
    {
      foreach ( AppMenuFileLabel label in this.filePanel.Controls )
      {
        // Matching here is exact and case-sensitive, unlike in AddRecentFile, and a path that
        // matches no label leaves the list unchanged.
        if ( label.Tag.Equals( path ) )
        {
          this.Remove( path );
          label.LabelClick -= this.OnLabelClick;
          label.Dispose();
          this.RefreshLabels();
          return;
        }
      }
    }

    private void OnLabelClick( object sender, EventArgs e )
    {
      if ( this.applicationMenu != null )
      {
        // The menu is closed before the handlers run, so it is not left open while the file is
        // opened.
        applicationMenu.HidePopup();
      }
      this.RaiseFileOpened( ((AppMenuFileLabel)sender).Tag.ToString() );
    }

    private void RaiseFileOpened( string path )
    {
      if ( this.fileOpened != null )
      {
        this.fileOpened( path );
      }
    }

    /// <summary>
    /// Panel controls are in insertion order, so the first unchecked label is the oldest unpinned
    /// entry. Returns false when every label is pinned.
    /// </summary>
    private bool RemoveOldestUnpinned()
    {
      for ( int index = 0; index < ( this.filePanel.Controls as ArrangedElementCollection ).Count; index++ )
      {
        AppMenuFileLabel label = ( this.filePanel.Controls[ index ] as AppMenuFileLabel );
        if ( !label.Checked )
        {
          this.Remove( label.Tag );
          label.LabelClick -= this.OnLabelClick;
          label.Dispose();
          return true;
        }
      }

      return false;
    }

    private void RefreshLabels()
    {
    }

    public bool IsPinned( string path )
    {
      // Exact string match on the stored path, and unknown paths count as unpinned.
      foreach ( AppMenuFileLabel label in this.filePanel.Controls as ArrangedElementCollection )
      {
        if ( label.Tag.Equals( path ) )
        {
          return label.Checked;
        }
      }
      return false;
    }

    /// <summary>
    /// Tries three sources in turn and stops at the first that adds anything: the saved collection,
    /// then the recent-files text file, then defaults. Entries whose file or folder no longer
    /// exists are skipped.
    /// </summary>
    public void LoadRecentFiles()
    {
      bool loaded = false;

      if ( this.savedFiles != null && this.savedFiles.Count > 0 )
      {
        foreach ( string savedFile in this.savedFiles )
        {
          // The pin marker is stripped only for the existence check, and AddRecentFile receives it
          // intact so the entry comes back pinned.
          if ( !string.IsNullOrWhiteSpace( savedFile ) && this.EntryExists( savedFile.TrimStart( PinnedPrefix.ToCharArray() ) ) )
          {
            if ( this.AddRecentFile( savedFile ) )
            {
              loaded = true;
            }
          }
        }
      }
      if ( loaded )
      {
        return;
      }

      // Otherwise attempt to load last log file
      string logPath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.MyDocuments ), RecentFilesFileName );
      if ( File.Exists( logPath ) )
      {
        // Fetch recently used files from file
        using ( StreamReader reader = File.OpenText( logPath ) )
        {
          string line = reader.ReadLine();
          while ( line != null )
          {
            // Recent list type requires project paths instead of file paths
            string entryPath = this.showFullPath ? Path.GetDirectoryName( line ) : line;
            // Each line of the text file holds one path. In full-path mode its directory is
            // checked and added instead.
            if ( this.EntryExists( entryPath ) )
            {
              if ( this.AddRecentFile( entryPath ) )
              {
                loaded = true;
              }
            }
            line = reader.ReadLine();
          }
          reader.Close();
        }
      }

      if ( loaded )
      {
        return;
      }

      // Always open a few examples

      if ( this.showFullPath )
      {
        // Recent list type requires project paths instead of file paths
        if ( this.projectFolders != null )
        {
          // In full-path mode every project folder is added as a pinned entry.
          this.projectFolders.ForEach( this.AddPinned );
        }
      }
      else if ( this.projectFolders != null && this.projectFolders.Count > 0 )
      {
        // Use the first project folder that has Examples in it
        string examplesFolder = this.projectFolders.Find( ( string folder ) => folder.Contains( "Examples" ) );
        if ( !string.IsNullOrWhiteSpace( examplesFolder ) )
        {
          // Prefixing the folder makes each joined example path start with the pin marker, so the
          // examples are added pinned.
          examplesFolder = PinnedPrefix + examplesFolder;
          // Load each file assuming they are installed and exist in the shared folder
          foreach ( string exampleFile in this.exampleFiles )
          {
            this.AddRecentFile( Path.Combine( examplesFolder, exampleFile ) );
          }
        }
      }

    }

    public void OpenMostRecent()
    {
      // Click on first file of the list
      if ( this.Count > 0 )
      {
        // Index 0 is the entry inserted last, that is the most recent.
        this.RaiseFileOpened( this[ 0 ].ToString() );
      }
    }

    public void SaveRecentFiles()
    {
      if ( this.savedFiles == null )
      {
        return;
      }

      this.savedFiles.Clear();
      try
      {
        // Walking from the end stores the oldest entry first, and LoadRecentFiles inserts each at
        // index 0, so the newest ends up first again: the list [c, b, a] saves as a, b, c and
        // reloads as [c, b, a].
        for ( int index = this.Count - 1; index >= 0; index-- )
        {
          string filePath = this[index].ToString();
          if ( this.IsPinned( filePath ) )
          {
            // Add a "pinned" indicator
            filePath = PinnedPrefix + filePath;
          }

          this.savedFiles.Add( filePath );
        }
      }
      catch ( Exception saveException )
      {
        System.Diagnostics.Trace.TraceError( "Exception while saving recent file list. Message: " + saveException.Message + ". Stack trace: " + saveException.StackTrace );
      }

      // The text file is deleted once the collection is written, so it serves as a fallback only
      // until the first save.
      string logPath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.MyDocuments ), RecentFilesFileName );
      if ( File.Exists( logPath ) )
      {
        try
        {
          File.Delete( logPath );
        }
        catch ( Exception deleteException )
        {
          System.Diagnostics.Trace.TraceError( "Exception deleting file as part of saving recent file list. Message: " + deleteException.Message + ". Stack trace: " + deleteException.StackTrace );
        }
      }
    }

    public void Dispose()
    {
      if ( this.boldFont != null )
      {
        this.boldFont.Dispose();
        this.boldFont = null;
      }
    }

    // With full paths shown the entries are project folders, otherwise project files.
    private bool EntryExists( string path )
    {
      return this.showFullPath ? Directory.Exists( path ) : File.Exists( path );
    }

    private void AddPinned( string path )
    {
      this.AddRecentFile( PinnedPrefix + path );
    }
  }
}
