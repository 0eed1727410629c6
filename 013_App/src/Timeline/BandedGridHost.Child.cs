/*
 * Configures the columns of a DevExpress grid from the property descriptors of its bound source,
 * and routes cell buttons to dialogs and subscribers. Assigning BoundDataSource clears the old
 * columns and editors, repopulates the main view and runs SetUpColumnEditors, which picks an
 * editor for each column from its descriptor and records the columns per view through a
 * ColumnRegistration. Button clicks reach the browse and edit methods. These consult provider
 * interfaces on the source or raise the collectionRequested, xsdGenerationRequested and
 * valueEditRequested delegates, then commit the result through the focused view. Schema changes on
 * the followed IBindingList rebuild every grid view's columns.
 */
namespace Timeline;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.Utils;
using App.Bindings;
using App.Dashboards;
using App.Editors;
using App.Expressions2;
using Csv;
using PropertyGrid;
using Resources;
using App.Resources;
using Color = System.Drawing.Color;
using MessageBox = DevExpress.XtraEditors.XtraMessageBox;
using IFileDialogProvider = Configuration.IFileDialogHints;

internal partial class BandedGridHost : ResizingUserControl {
    /// <summary>
    /// Gives each existing column of the view its editor, image, width, filter and format from its
    /// descriptor, all inside one batched update. Only columns already in the view are touched:
    /// descriptors with no matching column are skipped, and columns with no descriptor keep their
    /// defaults. The first matching branch of the else-if chain wins, so order decides the editor.
    /// For example, a DateTime property marked SpecialEditor(VisitStage.Member2) gets the time
    /// editor and not the date editor, because the Member2 test comes first.
    /// </summary>
    private void SetUpColumnEditors(GridView gridView) {
        gridView.BeginUpdate();
        // Old per-view entries are dropped first. A view whose source no longer supplies
        // descriptors therefore ends with an empty registration rather than the previous one.
        this.ClearColumnSetup(gridView);
        // Descriptors come only from an ITypedList source; any other source leaves every column
        // without set-up.
        ITypedList typedList = gridView.DataSource as ITypedList;
        // The registration is disposed when the using block ends, even when an exception leaves
        // the loop. On disposal it stores the columns registered so far as this view's entry in
        // columnDescriptors.
        using (ColumnRegistration columnRegistration = new ColumnRegistration(gridView, columnDescriptors)) {
            if (typedList != null) {
                // Passing null asks for the properties of the list items themselves, not those of
                // a nested list.
                PropertyDescriptorCollection columnsToUse = typedList.GetItemProperties(null);
                if (columnsToUse != null) {
                    // foreach column we should create
                    foreach (PropertyDescriptor propertyDescriptor in columnsToUse) {
                        // This descriptor is not a column. It is kept per view in inheritedDescriptors and skipped,
                        // so it never reaches column setup or registration.
                        if (propertyDescriptor.Name.Equals("_Is_Inherited_")) {
                            inheritedDescriptors[gridView] = propertyDescriptor;
                            continue;
                        }
                        // and the col i sthere
                        GridColumn gridColumn = gridView.Columns.ColumnByFieldName(propertyDescriptor.Name);
                        // A descriptor whose column was not made by PopulateColumns gets no set-up
                        // and is not registered.
                        if (gridColumn != null) {
                            // Only the first ColumnOptionsAttribute counts if several are present.
                            // The same instance is read again further down for width and
                            // editability.
                            ColumnOptionsAttribute columnOptionsAttribute =
                                propertyDescriptor.Attributes.Cast<Attribute>().OfType<ColumnOptionsAttribute>()
                                    .FirstOrDefault();
                            // A hidden column is removed from the view before registration, so it
                            // never appears in this view's columnDescriptors entry.
                            if (columnOptionsAttribute != null && !columnOptionsAttribute.Visible) {
                                // don't show
                                gridView.Columns.Remove(gridColumn);
                                continue;
                            }

                            // Becomes true only in the DateTime branch below, and is read only by
                            // the filter choice after the chain.
                            bool shouldShowFooterAmount = false;

                            // Enum types are tested before any attribute. An enum property
                            // therefore always gets the enum combo box, whatever
                            // SpecialEditorAttribute it carries.
                            if (propertyDescriptor.PropertyType.IsEnum) {
                                // set it up to be a text box/combo box for the enum
                                DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemComboBox =
                                    this.CreateImageComboBox();
                                // AddEnum adds one item for each member of the enum type.
                                repositoryItemComboBox.Items.AddEnum(propertyDescriptor.PropertyType);
                                // Each editor is added to the grid control's RepositoryItems so
                                // the control holds it; ClearColumns empties that collection when
                                // the source changes.
                                gridControl.RepositoryItems.Add(
                                    repositoryItemComboBox);
                                gridColumn.ColumnEdit = repositoryItemComboBox;
                            }
                            else if (propertyDescriptor.Attributes.Matches(new ClassificationAttribute(RuleSeverity.COz))) {
                                DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox
                                    repositoryItemClassificationComboBox = this.CreateImageComboBox();
                                DevExpress.Utils.ImageCollection imageCollection =
                                    new DevExpress.Utils.ImageCollection();
                                // The combo's small-image list holds a single image, at index 0.
                                imageCollection.AddImage(ImageResources.ToggleTableColumnKeySmall);
                                repositoryItemClassificationComboBox.SmallImages = imageCollection;
                                gridControl.RepositoryItems.Add(
                                    repositoryItemClassificationComboBox);
                                gridColumn.Tag = repositoryItemClassificationComboBox;
                            }
                            else if (propertyDescriptor.Attributes.Matches(new ClassificationAttribute(RuleSeverity.CoA))) {
                                DevExpress.XtraEditors.Repository.RepositoryItemTextEdit
                                    repositoryItemClassificationComboBox = new RepositoryItemTextEdit();
                                repositoryItemClassificationComboBox.ContextImageOptions.Image =
                                    ImageResources.ToggleTableColumnKeySmall;
                                gridControl.RepositoryItems.Add(
                                    repositoryItemClassificationComboBox);
                                gridColumn.ColumnEdit = repositoryItemClassificationComboBox;
                            }
                            else if (propertyDescriptor.Attributes.Matches(
                                         new SpecialEditorAttribute(VisitStage.Member0))) {
                                // its a special editor category
                                DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox =
                                    this.CreateComboBox();
                                // The Standard style lets the user type a value as well as pick
                                // one from the list.
                                repositoryItemComboBox.TextEditStyle = TextEditStyles.Standard;
                                gridControl.RepositoryItems.Add(
                                    repositoryItemComboBox);
                                // Like the classification combo, the Member0, Member7 and Member5
                                // combo boxes go into Tag rather than ColumnEdit. They differ only
                                // in text style and case-sensitive search.
                                gridColumn.Tag = repositoryItemComboBox;
                            }
                            else if (propertyDescriptor.Attributes.Matches(
                                         new SpecialEditorAttribute(VisitStage.Member7))) {
                                // its a special editor category
                                DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox =
                                    this.CreateComboBox();
                                repositoryItemComboBox.TextEditStyle = TextEditStyles.Standard;
                                // Searching the items matches letter case, so entries that differ
                                // only in case stay distinct.
                                repositoryItemComboBox.CaseSensitiveSearch = true;
                                gridControl.RepositoryItems.Add(
                                    repositoryItemComboBox);
                                gridColumn.Tag = repositoryItemComboBox;
                            }
                            else if (propertyDescriptor.Attributes.Matches(
                                         new SpecialEditorAttribute(VisitStage.Member5))) {
                                // its a special editor category
                                DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox =
                                    this.CreateComboBox();
                                // HideTextEditor hides the text box and leaves only the editor's
                                // buttons.
                                repositoryItemComboBox.TextEditStyle = TextEditStyles.HideTextEditor;
                                gridControl.RepositoryItems.Add(
                                    repositoryItemComboBox);
                                gridColumn.Tag = repositoryItemComboBox;
                            }
                            else if (propertyDescriptor.Attributes.Matches(
                                         new SpecialEditorAttribute(VisitStage.Member2))) {
                                // its a special editor category
                                RepositoryItemTimeEdit repositoryItemTimeEdit = new RepositoryItemTimeEdit();
                                // The "t" mask is the current culture's short time pattern.
                                repositoryItemTimeEdit.EditMask = "t";
                                gridControl.RepositoryItems.Add(repositoryItemTimeEdit);
                                gridColumn.ColumnEdit = repositoryItemTimeEdit;
                            }
                            else if (propertyDescriptor.Attributes.Matches(
                                         new SpecialEditorAttribute(VisitStage.COS))) {
                                // its a special editor category
                                RepositoryItemDateEdit repositoryItemDateEdit = new RepositoryItemDateEdit();
                                // The plain date editor keeps its default mask, unlike the
                                // DateTime branch further down.
                                gridControl.RepositoryItems.Add(repositoryItemDateEdit);
                                gridColumn.ColumnEdit = repositoryItemDateEdit;
                            }
                            else if (propertyDescriptor.Attributes.Matches(new SpecialEditorAttribute(VisitStage.Member8)) ||
                                     propertyDescriptor.Attributes.Matches(new SpecialEditorAttribute(VisitStage.Member9))) {
                                // Member8 and Member9 share one branch. The button opens
                                // BrowseForFolder in both cases; the attribute only decides the
                                // editor's shape and which button is used.
                                DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit editor = null;
                                var isFolder = false;
                                EditorButton btn = null;

                                if (propertyDescriptor.Attributes.Matches(new SpecialEditorAttribute(VisitStage.Member8))) {
                                    // A combo box is a button editor with its own drop-down
                                    // button, so the ellipsis made next is added beside that
                                    // button.
                                    editor = this.CreateComboBox();
                                    btn = new EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Ellipsis);
                                    isFolder = true;
                                }
                                else {
                                    editor = new RepositoryItemButtonEdit();
                                    // Member9 reuses the plain button editor's own default button
                                    // instead of adding one.
                                    btn = editor.Buttons[0];
                                }

                                // The field name is copied into a local, so the click handler
                                // browses for this column's field.
                                var f = propertyDescriptor.Name;
                                // The view being set up is captured and passed on, so the browse
                                // method reads the focused row of this view.
                                btn.Click += (x, y) => { this.BrowseForFolder(gridView, f); };

                                // Only the newly made ellipsis needs adding; the Member9 button
                                // already belongs to the editor.
                                if (isFolder) {
                                    editor.Buttons.Add(btn);
                                }

                                gridControl.RepositoryItems.Add(editor);
                                gridColumn.ColumnEdit = editor;
                            }
                            else if (propertyDescriptor.Attributes.Matches(new SpecialEditorAttribute(VisitStage.Member10))) {
                                // file
                                RepositoryItemButtonEdit editor = new RepositoryItemButtonEdit();
                                // The editor's default button opens the file dialog for this
                                // field.
                                EditorButton btn = editor.Buttons[0];
                                var f = propertyDescriptor.Name;
                                btn.Click += (x, y) => { this.BrowseForFile(gridView, f); };

                                gridControl.RepositoryItems.Add(editor);
                                gridColumn.ColumnEdit = editor;
                            }
                            else if (propertyDescriptor.Attributes.Matches(
                                         new SpecialEditorAttribute(VisitStage.Member11))) {
                                RepositoryItemButtonEdit editor = new RepositoryItemButtonEdit();
                                EditorButton btn = editor.Buttons[0];
                                var f = propertyDescriptor.Name;
                                // This button raises collectionRequested through ShowCollectionOf;
                                // nothing is written into the cell.
                                btn.Click += (x, y) => { this.ShowCollectionOf(gridView, f); };

                                gridControl.RepositoryItems.Add(editor);
                                gridColumn.ColumnEdit = editor;
                            }
                            else if (propertyDescriptor.Attributes.Matches(new SpecialEditorAttribute(VisitStage.Member12))) {
                                RepositoryItemButtonEdit editor = new RepositoryItemButtonEdit();
                                editor.UseAdvancedMode = DefaultBoolean.True;
                                EditorButton btn = editor.Buttons[0];

                                var f = propertyDescriptor.Name;
                                // The button hands the cell text to xsdGenerationRequested
                                // subscribers through EditAdditionalString, and any non-null
                                // result is written back.
                                btn.Click += (x, y) => { this.EditAdditionalString(gridView, f); };
                                gridControl.RepositoryItems.Add(editor);
                                gridColumn.ColumnEdit = editor;
                            }
                            else if (propertyDescriptor.Attributes.Matches(new SpecialEditorAttribute(VisitStage.Member13))) {
                                RepositoryItemButtonEdit editor = new RepositoryItemButtonEdit();
                                editor.UseAdvancedMode = DefaultBoolean.True;
                                EditorButton btn = editor.Buttons[0];

                                var f = propertyDescriptor.Name;
                                // The button hands the cell text to valueEditRequested subscribers
                                // through EditCellValue, and any non-null value is written back.
                                btn.Click += (x, y) => { this.EditCellValue(gridView, f); };
                                gridControl.RepositoryItems.Add(editor);
                                gridColumn.ColumnEdit = editor;
                            }
                            else if (propertyDescriptor.PropertyType == typeof(DateTime) ||
                                     propertyDescriptor.PropertyType == typeof(DateTime?) ||
                                     propertyDescriptor.Attributes.Matches(
                                         new SpecialEditorAttribute(VisitStage.Member3)))
                            {
                                // if it's a date time
                                DevExpress.XtraEditors.Repository.RepositoryItemDateEdit repositoryItemDateEdit =
                                    new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
                                // The date editor also edits the time part. The "G" mask (the
                                // culture's general date with long time) is used for display as
                                // well as editing, so cells show both date and seconds.
                                repositoryItemDateEdit.VistaEditTime = DefaultBoolean.True;
                                repositoryItemDateEdit.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.DateTimeAdvancingCaret;
                                repositoryItemDateEdit.Mask.EditMask = "G";
                                repositoryItemDateEdit.Mask.UseMaskAsDisplayFormat = true;

                                gridControl.RepositoryItems.Add(
                                    repositoryItemDateEdit);
                                gridColumn.ColumnEdit = repositoryItemDateEdit;

                                shouldShowFooterAmount = true;
                            }
                            else if (propertyDescriptor.PropertyType == typeof(TimeSpan) ||
                                     propertyDescriptor.Attributes.Matches(
                                         new SpecialEditorAttribute(VisitStage.Member4)))
                            {
                                // if it's a time span
                                DevExpress.XtraScheduler.UI.RepositoryItemDuration repositoryItemDuration =
                                    new DevExpress.XtraScheduler.UI.RepositoryItemDuration();
                                // TimeSpan values, and properties marked Member4, use the
                                // scheduler library's duration editor.
                                gridControl.RepositoryItems.Add(
                                    repositoryItemDuration);
                                gridColumn.ColumnEdit = repositoryItemDuration;
                            }
                            else if (propertyDescriptor.PropertyType == typeof(Color)) {
                                DevExpress.XtraEditors.Repository.RepositoryItemColorEdit repositoryItemColorEdit =
                                    new DevExpress.XtraEditors.Repository.RepositoryItemColorEdit();
                                // The picker hides its list of Windows system colors.
                                repositoryItemColorEdit.ShowSystemColors = false;
                                gridControl.RepositoryItems.Add(
                                    repositoryItemColorEdit);
                                gridColumn.ColumnEdit = repositoryItemColorEdit;
                            }
                            else if (propertyDescriptor.PropertyType == typeof(bool)) {
                                DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit;
                                // The attribute is matched by value: true gives HeaderCheckEdit,
                                // false gives PlainCheckEdit, and an unmarked bool gets the stock
                                // check editor. All three are handled the same way afterwards.
                                if (propertyDescriptor.Attributes.Matches(
                                        new EnableCheckboxInColumnHeaderAttribute(true))) {
                                    repositoryItemCheckEdit = new HeaderCheckEdit();
                                }
                                else if (propertyDescriptor.Attributes.Matches(
                                             new EnableCheckboxInColumnHeaderAttribute(false))) {
                                    repositoryItemCheckEdit = new PlainCheckEdit();
                                }
                                else {
                                    repositoryItemCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
                                }
                                // Posting on every change writes the checked state to the row as
                                // soon as the box is clicked, instead of waiting for the editor to
                                // close.
                                repositoryItemCheckEdit.EditValueChanged += (sender, args) => {
                                    gridView.PostEditor();
                                };
                                gridControl.RepositoryItems.Add(
                                    repositoryItemCheckEdit);
                                gridColumn.ColumnEdit = repositoryItemCheckEdit;
                            }
                            else if (propertyDescriptor.Attributes.Matches(
                                         new SpecialEditorAttribute(VisitStage.Member6))) {
                                DevExpress.XtraEditors.Repository.RepositoryItemProgressBar repositoryItemProgressBar = this.CreateProgressBar();
                                gridControl.RepositoryItems.Add(repositoryItemProgressBar);
                                gridColumn.ColumnEdit = repositoryItemProgressBar;
                            }
                            else if (propertyDescriptor.Attributes.Matches(
                                         new SpecialEditorAttribute(VisitStage.Member14))) {
                                // Input is masked with the system password character.
                                DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit =
                                    new RepositoryItemTextEdit { UseSystemPasswordChar = true };
                                gridControl.RepositoryItems.Add(repositoryItemTextEdit);
                                gridColumn.ColumnEdit = repositoryItemTextEdit;
                            }

                            // The checked-list filter popup applies only when UseCheckedListFilters is set and the
                            // column is not a date column.
                            if (this.UseCheckedListFilters && !shouldShowFooterAmount) {
                                gridColumn.OptionsFilter.FilterPopupMode = FilterPopupMode.CheckedList;
                            }

                            // default to not showing the image
                            gridColumn.ImageIndex = -1;

                            // Image choice, highest first. A COZ classification together with a
                            // CustomDisplayFormatHintAttribute gives index 2, the hint alone gives
                            // 1, and COZ alone gives 0. Anything else keeps the -1 set above,
                            // which means no image.
                            if (propertyDescriptor.Attributes.Matches(new ClassificationAttribute(RuleSeverity.COZ)) &&
                                propertyDescriptor.Attributes[typeof(CustomDisplayFormatHintAttribute)] is
                                    CustomDisplayFormatHintAttribute) {
                                gridColumn.ImageIndex = 2;
                            }
                            else if (propertyDescriptor.Attributes[typeof(CustomDisplayFormatHintAttribute)] is
                                     CustomDisplayFormatHintAttribute) {
                                gridColumn.ImageIndex = 1;
                            }
                            else if (propertyDescriptor.Attributes.Matches(new ClassificationAttribute(RuleSeverity.COZ))) {
                                gridColumn.ImageIndex = 0;
                            }

                            if (columnOptionsAttribute != null) {
                                // FixedWidth and AllowEdit are always taken from the attribute
                                // when one is present. A Width below zero keeps the column's
                                // current width: -1 leaves it unchanged, while 80 sets 80.
                                gridColumn.OptionsColumn.FixedWidth = columnOptionsAttribute.FixedWidth;
                                if (columnOptionsAttribute.Width >= 0) {
                                    gridColumn.Width = columnOptionsAttribute.Width;
                                }

                                gridColumn.OptionsColumn.AllowEdit = columnOptionsAttribute.Editable;
                            }

                            // A GroupAttribute switches sorting to custom mode, so the order comes
                            // from the view's custom-sort event and not from plain value
                            // comparison.
                            if (propertyDescriptor.Attributes.Cast<Attribute>().Any(x => x is GroupAttribute)) {
                                gridColumn.SortMode = ColumnSortMode.Custom;
                            }

                            var dfa = propertyDescriptor.Attributes[typeof(DisplayFormatAttribute)] as DisplayFormatAttribute;
                            if (dfa != null) {
                                gridColumn.DisplayFormat.FormatType = FormatType.Numeric;
                                // A null DataFormatString becomes an empty format string.
                                var format = dfa.DataFormatString ?? string.Empty;
                                // Strips whitespace, outer braces and the placeholder index from the
                                // annotation format. For example, "{0:N2}" becomes "N2". The format
                                // type is set to Numeric whatever the property type is.
                                format = format.Trim();
                                if (format.StartsWith("{") && format.Contains(":")) {
                                    format = format.Substring(format.IndexOf(':') + 1);
                                }
                                // Formats without a placeholder index are handled too: "{N2}" only
                                // loses its braces and becomes "N2", while "C" passes through
                                // unchanged.
                                format = format.TrimStart('{').TrimEnd('}');
                                gridColumn.DisplayFormat.FormatString = format;
                            }

                            // Only columns that reach this line are recorded, each against its
                            // descriptor; the whole set is stored when the using block ends.
                            columnRegistration.Register(gridColumn, propertyDescriptor);
                        }
                    }
                }
            }
        }

        try {
            // EndUpdate runs after the registration is stored, so the view applies the editors and
            // options together.
            gridView.EndUpdate();
        } catch {
        }
    }

    /// <summary>
    /// Opens a folder picker for fieldName on the focused row, starting at the directory the source
    /// suggests, and writes the chosen path into the cell. Nothing happens unless the data source
    /// implements the dialog-hints interface, and nothing is written when the dialog is cancelled.
    /// The row is read from the passed view, but the value goes through the view that
    /// GetFocusedView returns.
    /// </summary>
    private void BrowseForFolder(DevExpress.XtraGrid.Views.Grid.GridView gridView, string fieldName) {
        object row = gridView.GetRow(gridView.FocusedRowHandle);
        IFileDialogProvider provider = gridView.DataSource as IFileDialogProvider;
        if (provider != null) {
            string preferredDirectory = provider.GetPreferredDirectoryToBrowseFor(fieldName, row);
            using (FolderBrowserDialog dialog = new FolderBrowserDialog()) {
                if (preferredDirectory != null) {
                    // The suggested directory is normalized before use, so the later prefix test
                    // compares it in the same form as the normalized chosen path.
                    preferredDirectory = FolderAccessChecker.NormalizePath(preferredDirectory);
                    dialog.SelectedPath = preferredDirectory;
                }

                if (dialog.ShowDialog(this) == DialogResult.OK) {
                    string selectedPath = dialog.SelectedPath;
                    selectedPath = FolderAccessChecker.NormalizePath(selectedPath);
                    // store paths below the preferred directory relative to it
                    if (IsBelowDirectory(selectedPath, preferredDirectory)) {
                        // With a normalized directory of C:\Data and a chosen path of C:\Data\In,
                        // this leaves \In and keeps the leading separator; with C:\Data\ it leaves
                        // In. A null preferred directory never gets here, because IsBelowDirectory
                        // returns false for it.
                        selectedPath = selectedPath.Substring(preferredDirectory.Length);
                    }

                    // Trailing separators are trimmed, so a stored folder never ends in one. A
                    // null path becomes an empty string on the next line.
                    selectedPath = selectedPath?.TrimEnd(Path.DirectorySeparatorChar);
                    // The value must be in the active editor before CloseEditor runs;
                    // UpdateCurrentRow then commits the row to the source.
                    GetFocusedView().ActiveEditor.EditValue = selectedPath ?? string.Empty;
                    GetFocusedView().CloseEditor();
                    GetFocusedView().UpdateCurrentRow();
                }
            }
        }
    }

    // A path inside the directory, not the directory itself nor a sibling whose name only starts
    // with it; the match ignores case.
    private static bool IsBelowDirectory(string path, string directory) {
        // With directory C:\Data: C:\Data\x is below it, because the character after the prefix is
        // a separator. C:\Data itself is not, because it is no longer than the prefix. C:\Database
        // is not, because the next character is 'b'. With C:\Data\ as the directory, any longer
        // path starting with it counts. Null on either side gives false.
        return directory != null && path != null &&
            path.StartsWith(directory, StringComparison.OrdinalIgnoreCase) &&
            path.Length > directory.Length &&
            (path[directory.Length] == Path.DirectorySeparatorChar ||
             directory.EndsWith(Path.DirectorySeparatorChar.ToString()));
    }

    /// <summary>
    /// Follows the same flow as BrowseForFolder but for a file, with the source also supplying the
    /// dialog filter; a null filter keeps the dialog's own. Only the directory passes through
    /// NormalizePath, and the file name is used exactly as the dialog returns it.
    /// </summary>
    private void BrowseForFile(DevExpress.XtraGrid.Views.Grid.GridView gridView, string fieldName) {
        object row = gridView.GetRow(gridView.FocusedRowHandle);
        IFileDialogProvider provider = gridView.DataSource as IFileDialogProvider;
        if (provider != null) {
            string preferredDirectory = provider.GetPreferredDirectoryToBrowseFor(fieldName, row);
            string fileFilter = provider.GetFileFilterFor(fieldName, row);
            using (OpenFileDialog dialog = new OpenFileDialog()) {
                if (preferredDirectory != null) {
                    preferredDirectory = FolderAccessChecker.NormalizePath(preferredDirectory);
                    dialog.InitialDirectory = preferredDirectory;
                }

                if (fileFilter != null) {
                    dialog.Filter = fileFilter;
                }

                if (dialog.ShowDialog(this) == DialogResult.OK) {
                    string fileName = dialog.FileName;
                    // store files below the preferred directory relative to it
                    if (IsBelowDirectory(fileName, preferredDirectory)) {
                        // With directory C:\Data and file C:\Data\a.txt, this stores \a.txt.
                        fileName = fileName.Substring(preferredDirectory.Length);
                    }

                    // The name is written first; CloseEditor and UpdateCurrentRow then carry it
                    // into the row.
                    GetFocusedView().ActiveEditor.EditValue = fileName;
                    GetFocusedView().CloseEditor();
                    GetFocusedView().UpdateCurrentRow();
                }
            }
        }
    }

    /// <summary>
    /// Adds a subscriber without a lock. It reads the field, builds the combined delegate, and
    /// swaps it in with CompareExchange only if the field still holds what was read. If another
    /// thread changed the field in between, the loop retries with the newer value.
    /// </summary>
    public void AddCollectionRequestedHandler(Action<IObjectCollection> value) {
        Action<IObjectCollection> action1 = this.collectionRequested;
        Action<IObjectCollection> action2;
        do {
            action2 = action1;
            Action<IObjectCollection> a = (Action<IObjectCollection>)Delegate.Combine(action2, value);
            // CompareExchange returns the value it found in the field. Reference equality with the
            // value that was read means the swap took place.
            action1 = System.Threading.Interlocked.CompareExchange(ref collectionRequested, a, action2);
        } while ((object)action1 != (object)action2);
    }

    /// <summary>
    /// Removes a subscriber using the same retry loop. Delegate.Remove drops the last matching
    /// entry, and removing a delegate that is not present leaves the list unchanged.
    /// </summary>
    public void RemoveCollectionRequestedHandler(Action<IObjectCollection> value) {
        Action<IObjectCollection> action1 = collectionRequested;
        Action<IObjectCollection> action2;
        do {
            action2 = action1;
            Action<IObjectCollection> a = (Action<IObjectCollection>)Delegate.Remove(action2, value);
            action1 = System.Threading.Interlocked.CompareExchange(ref collectionRequested, a, action2);
        } while ((object)action1 != (object)action2);
    }

    /// <summary>
    /// Asks the source for the collection behind fieldName in the focused row and raises
    /// collectionRequested with it. A result that is not an IObjectCollection, or having no
    /// subscriber, raises nothing. Whenever the source implements ICollectionProvider the editor is
    /// closed and the row updated, but the cell value is not changed.
    /// </summary>
    private void ShowCollectionOf(DevExpress.XtraGrid.Views.Grid.GridView gridView, string fieldName) {
        object row = gridView.GetRow(gridView.FocusedRowHandle);
        ICollectionProvider provider = gridView.DataSource as ICollectionProvider;
        if (provider != null) {
            IObjectCollection collectionOf = provider.GetCollectionOf(fieldName, row) as IObjectCollection;
            if (collectionOf != null) {
                collectionRequested?.Invoke(collectionOf);
            }

            GetFocusedView().CloseEditor();
            GetFocusedView().UpdateCurrentRow();
        }
    }

    /// <summary>
    /// Uses the same lock-free add for xsdGenerationRequested. The overload is chosen by the
    /// delegate's argument type, so a lambda may need an explicit delegate type.
    /// </summary>
    public void AddCollectionRequestedHandler(Action<XsdGenerationArgs> value) {
        Action<XsdGenerationArgs> action1 = this.xsdGenerationRequested;
        Action<XsdGenerationArgs> action2;
        do {
            action2 = action1;
            Action<XsdGenerationArgs> a = (Action<XsdGenerationArgs>)Delegate.Combine(action2, value);
            action1 = System.Threading.Interlocked.CompareExchange(ref xsdGenerationRequested, a, action2);
        } while ((object)action1 != (object)action2);
    }

    /// <summary>
    /// Removes an xsdGenerationRequested subscriber using the same retry loop.
    /// </summary>
    public void RemoveCollectionRequestedHandler(Action<XsdGenerationArgs> value) {
        Action<XsdGenerationArgs> action1 = xsdGenerationRequested;
        Action<XsdGenerationArgs> action2;
        do {
            action2 = action1;
            Action<XsdGenerationArgs> a = (Action<XsdGenerationArgs>)Delegate.Remove(action2, value);
            action1 = System.Threading.Interlocked.CompareExchange(ref xsdGenerationRequested, a, action2);
        } while ((object)action1 != (object)action2);
    }

    /// <summary>
    /// Builds XsdGenerationArgs from the source's strings for fieldName and the current cell text,
    /// raises xsdGenerationRequested, and puts any non-null result into the cell. Slot 0 is passed
    /// as it is; slots 1 and 2 fall back to fixed defaults when null. Without an
    /// IAdditionalStringProvider source nothing happens. With a null array, the editor is still
    /// closed and the row committed.
    /// </summary>
    private void EditAdditionalString(DevExpress.XtraGrid.Views.Grid.GridView gridView, string fieldName) {
        object row = gridView.GetRow(gridView.FocusedRowHandle);
        IAdditionalStringProvider provider = gridView.DataSource as IAdditionalStringProvider;
        if (provider != null) {
            string[] stringArray = provider.GetAdditionalStringOf(fieldName, row);
            // the number of pieces should be 3
            if (stringArray != null) {
                string valueParent = stringArray[0];
                // The cell text comes from the focused view's active editor; a missing editor or
                // value gives an empty string.
                string value = GetFocusedView().ActiveEditor?.EditValue?.ToString() ?? String.Empty;
                string defaultValue = stringArray[1] ?? "Unable to create XSD for given XML.";
                string defaultName = stringArray[2] ?? "TargetTable";

                XsdGenerationArgs args =
                    new XsdGenerationArgs(valueParent, value, defaultValue, defaultName);
                xsdGenerationRequested?.Invoke(args);

                // A null result leaves the cell text as it was.
                if (args.GetResult() != null) {
                    GetFocusedView().ActiveEditor.EditValue = args.GetResult();
                }
            }

            GetFocusedView().CloseEditor();
            GetFocusedView().UpdateCurrentRow();
        }
    }

    /// <summary>
    /// Uses the same lock-free add for valueEditRequested.
    /// </summary>
    public void AddCollectionRequestedHandler(Action<ValueEditArgs> value) {
        Action<ValueEditArgs> action1 = this.valueEditRequested;
        Action<ValueEditArgs> action2;
        do {
            action2 = action1;
            Action<ValueEditArgs> a = (Action<ValueEditArgs>)Delegate.Combine(action2, value);
            action1 = System.Threading.Interlocked.CompareExchange(ref valueEditRequested, a, action2);
        } while ((object)action1 != (object)action2);
    }

    /// <summary>
    /// Removes a valueEditRequested subscriber using the same retry loop.
    /// </summary>
    public void RemoveCollectionRequestedHandler(Action<ValueEditArgs> value) {
        Action<ValueEditArgs> action1 = valueEditRequested;
        Action<ValueEditArgs> action2;
        do {
            action2 = action1;
            Action<ValueEditArgs> a = (Action<ValueEditArgs>)Delegate.Remove(action2, value);
            action1 = System.Threading.Interlocked.CompareExchange(ref valueEditRequested, a, action2);
        } while ((object)action1 != (object)action2);
    }

    /// <summary>
    /// Passes the focused cell's text to valueEditRequested subscribers in a ValueEditArgs and
    /// writes back GetValue when it is not null. The editor is closed and the row committed either
    /// way.
    /// </summary>
    private void EditCellValue(DevExpress.XtraGrid.Views.Grid.GridView gridView, string fieldName) {
        string value = GetFocusedView().ActiveEditor.EditValue?.ToString() ?? string.Empty;
        ValueEditArgs valueEditArgs = new ValueEditArgs(value);
        valueEditRequested?.Invoke(valueEditArgs);
        if (valueEditArgs.GetValue() != null) {
            GetFocusedView().ActiveEditor.EditValue = valueEditArgs.GetValue();
        }

        GetFocusedView().CloseEditor();
        GetFocusedView().UpdateCurrentRow();
    }

    /// <summary>
    /// Passes straight through to the grid control's DataMember; the Editor attribute gives the
    /// designer its data-member picker.
    /// </summary>
    [Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
    [DefaultValue("")]
    public string DataMemberName {
        get { return gridControl.DataMember; }
        set { gridControl.DataMember = value; }
    }

    /// <summary>
    /// Reads and writes gridControl.DataSource. The setter rebuilds only when a different instance
    /// is assigned, compared by reference, so assigning the current source again does nothing.
    /// Setting null clears the grid and leaves no list followed.
    /// </summary>
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.Repaint)]
    [AttributeProvider(typeof(IListSource))]
    public object BoundDataSource {
        get { return gridControl.DataSource; }
        set {
            if (value != BoundDataSource) {
                // The order matters. The old list is released before the source changes, old
                // columns and editors are cleared before binding, and columns are made and given
                // editors before best-fit sizing. Row 0 is focused and the new list followed only
                // once the new source is bound.
                StopFollowingSource();
                this.ClearColumns();
                gridControl.DataSource = value;
                this.SetUpColumns(mainView, null, false);
                mainView.BestFitColumns();
                FocusFirstRow();
                FollowSource();
                this.UpdateNewItemRow();
            }
        }
    }

    /// <summary>
    /// The new-item row appears at the bottom only for an IBindingList source with AllowNew; a null
    /// source or any other list hides it.
    /// </summary>
    private void UpdateNewItemRow() {
        bool flag = false;
        if (BoundDataSource != null) {
            IBindingList bindingList = BoundDataSource as IBindingList;
            if (bindingList != null && bindingList.AllowNew) {
                flag = true;
            }
        }

        mainView.OptionsView.NewItemRowPosition = flag ? NewItemRowPosition.Bottom : NewItemRowPosition.None;
    }

    /// <summary>
    /// Collects every GridView from the control's view collection, including banded views because
    /// they derive from GridView, then rebuilds each one's columns. Other kinds of view are
    /// skipped.
    /// </summary>
    public void RefreshViews() {
        List<GridView> viewsToAddColumn = new List<GridView>();
        foreach (var item in gridControl.ViewCollection) {
            if (item is GridView gv) {
                viewsToAddColumn.Add(gv);
            }
        }

        viewsToAddColumn.ForEach(x => this.RefreshColumns(x));
    }

    /// <summary>
    /// The bound source whose list changes this control follows.
    /// </summary>
    private IBindingList followedList;

    /// <summary>
    /// Drops what the last column setup kept for the view, before its columns are set up again.
    /// </summary>
    private void ClearColumnSetup(GridView gridView) {
        inheritedDescriptors.Remove(gridView);
        columnDescriptors.Remove(gridView);
    }

    /// <summary>
    /// Clears the main view's columns and the editors made for them, so a new source starts
    /// without the old source's columns.
    /// </summary>
    private void ClearColumns() {
        // The repository items are cleared for the whole control, not only for the main view, and
        // so are both per-view maps.
        mainView.Columns.Clear();
        gridControl.RepositoryItems.Clear();
        inheritedDescriptors.Clear();
        columnDescriptors.Clear();
    }

    /// <summary>
    /// Stops following the old source's list changes.
    /// </summary>
    private void StopFollowingSource() {
        // The handler is removed before the field is nulled, so the old list no longer calls back
        // into this control.
        if (followedList != null) {
            followedList.ListChanged -= OnSourceListChanged;
            followedList = null;
        }
    }

    /// <summary>
    /// Follows the new source's list changes.
    /// </summary>
    private void FollowSource() {
        // A source that is not an IBindingList leaves followedList null, and no schema changes are
        // followed.
        followedList = BoundDataSource as IBindingList;
        if (followedList != null) {
            followedList.ListChanged += OnSourceListChanged;
        }
    }

    /// <summary>
    /// Focuses the first row of the new source, when it has one.
    /// </summary>
    private void FocusFirstRow() {
        // Row handle 0 is the first data row; an empty source leaves the focus unchanged.
        if (mainView.RowCount > 0) {
            mainView.FocusedRowHandle = 0;
        }
    }

    /// <summary>
    /// A change in the source's properties changes the columns, so every view sets them up again.
    /// </summary>
    private void OnSourceListChanged(object sender, ListChangedEventArgs e) {
        // Only changes to property descriptors count. Items that are added, removed or changed in
        // value leave the columns alone.
        if (e.ListChangedType == ListChangedType.PropertyDescriptorAdded ||
            e.ListChangedType == ListChangedType.PropertyDescriptorDeleted ||
            e.ListChangedType == ListChangedType.PropertyDescriptorChanged) {
            RefreshViews();
        }
    }

    /// <summary>
    /// Sets up the view's columns: the columns are made from the source unless keepColumns is
    /// set, then each gets its editor and options from its descriptor.
    /// </summary>
    private void SetUpColumns(GridView gridView, GridView parentView, bool keepColumns) {
        if (!keepColumns) {
            gridView.PopulateColumns();
        }

        // Editor set-up runs after PopulateColumns because it only configures columns that already
        // exist.
        SetUpColumnEditors(gridView);
    }

    /// <summary>
    /// Sets up the view's columns again from its source.
    /// </summary>
    private void RefreshColumns(GridView gridView) {
        // Always regenerates the columns, with keepColumns false and no parent view.
        this.SetUpColumns(gridView, null, false);
    }

    /// <summary>
    /// A new image combo box editor, for a column whose items the caller adds.
    /// </summary>
    private RepositoryItemImageComboBox CreateImageComboBox() {
        return new RepositoryItemImageComboBox();
    }

    /// <summary>
    /// A new combo box editor, for a column whose items and text style the caller sets.
    /// </summary>
    private RepositoryItemComboBox CreateComboBox() {
        return new RepositoryItemComboBox();
    }

    /// <summary>
    /// A new progress bar editor.
    /// </summary>
    private RepositoryItemProgressBar CreateProgressBar() {
        return new RepositoryItemProgressBar();
    }
}


/// <summary>
/// Collects the columns set up in one pass over a view's descriptors, each with its descriptor,
/// and stores them for the view when disposed.
/// </summary>
internal sealed class ColumnRegistration : IDisposable {
    private readonly GridView gridView;
    /// <summary>
    /// The shared map from each view to its registered columns. The host's columnDescriptors is
    /// passed in, and Dispose replaces this view's entry in it.
    /// </summary>
    private readonly Dictionary<GridView, Dictionary<GridColumn, PropertyDescriptor>> registry;
    /// <summary>
    /// The columns collected in this pass; registering the same column twice keeps the later
    /// descriptor.
    /// </summary>
    private readonly Dictionary<GridColumn, PropertyDescriptor> columns = new Dictionary<GridColumn, PropertyDescriptor>();

    public ColumnRegistration(GridView gridView, Dictionary<GridView, Dictionary<GridColumn, PropertyDescriptor>> registry) {
        this.gridView = gridView;
        this.registry = registry;
    }

    public void Register(GridColumn gridColumn, PropertyDescriptor propertyDescriptor) {
        columns[gridColumn] = propertyDescriptor;
    }

    public void Dispose() {
        // Replaces the entry rather than merging into it, so the view's entry holds exactly the
        // columns of the last pass. A pass that registers nothing stores an empty map.
        registry[gridView] = columns;
    }
}

/// <summary>
/// The check editor of a bool column that shows a check box in its header
/// (EnableCheckboxInColumnHeader(true)).
/// </summary>
internal class HeaderCheckEdit : RepositoryItemCheckEdit {
}

/// <summary>
/// The check editor of a bool column marked EnableCheckboxInColumnHeader(false): a plain check
/// box, with none in the header.
/// </summary>
internal class PlainCheckEdit : RepositoryItemCheckEdit {
}
