/*
 * Presents the facility model's changeover matrices as a list view and edits them through undoable
 * commands that insert into or remove from that facility's matrix list. Add, delete and paste go
 * through AddMatrixCommand or DeleteMatrixCommand, whose Dispose methods release a matrix only
 * when the facility list no longer holds it. Copy serializes the selected matrix to XML on a
 * clipboard payload and can then delete it; paste parses that XML against the same facility. Most
 * actions work on the item returned by ad() and do nothing when it is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Dorvetec;
using App.Commands;
using App.Facility;
using App.ListViews;
using App.Memory;
using App.Model;
using AddInContexts;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using Parsing;
using PropertyGrid;
using ValueProviders;
using App.Support2;

namespace App.ViewStates
{
    internal class ChangeoverMatrixView : ListViewBase<IItemDescriptor>
    {
        /// <summary>
        /// Binding list of descriptors built over the facility's matrix list; the view displays and
        /// selects items from this list.
        /// </summary>
        public readonly BindingList<IItemDescriptor> ItemDescriptors;
        private FacilityModel facility;

        protected override System.ComponentModel.IBindingList ListViewItemsCore => ItemDescriptors;

        /// <summary>
        /// A new list is built on every read, so callers may change it without affecting the view.
        /// </summary>
        public override List<string> AdditionalFieldNames
        {
            get
            {
                return new List<string>()
                {
                    $"Description"
                };
            }
        }

        //-------------------------------------------------------------------------------------------

        #region Constructor
        public ChangeoverMatrixView(ProjectController controller, ExperimentRunner runner)
            : base(controller)
        {
            facility = runner.GetFacilityModel();
            // The facility is read from the runner once, so the view stays bound to that
            // facility's matrix list for its lifetime.
            ItemDescriptors = new DescriptorBindingList(controller, facility, new IBindingList[]{facility.GetChangeoverMatrices()});
        }

        #endregion

        #region Protected Properties
        protected override PropertyGridContext ObjectSelectionContext => facility;
        #endregion

        #region Public functions
        public BindingList<IItemDescriptor> GetItemDescriptors()
        {
            return ItemDescriptors;
        }
        /// <summary>
        /// Only matrices that implement IOwnershipCheck and report this facility as owner can be
        /// renamed; any other item returns false.
        /// </summary>
        public override bool CanRenameItem(IItemDescriptor item)
        {
            return item.Item is IOwnershipCheck && (item.Item as IOwnershipCheck).IsOwnedBy(facility);
        }
        #endregion

        //-------------------------------------------------------------------------------------------

        #region Public read-only properties
        public override string Description => LocalizedStrings.ChangeoverMatrixViewDescription();
        #endregion



        #region Protected properties
        protected override string XmlViewStateElementName => "ChangoverMatrixes";
        #endregion

        

        /// <summary>
        /// Dispose frees the matrix only when the insertion is not applied, because an applied
        /// matrix belongs to the facility list and freeing it would break that list.
        /// </summary>
        private class AddMatrixCommand : ListInsertCommand<ChangeoverMatrix2>, IDisposable
        {
            public AddMatrixCommand(FacilityModel owner, ChangeoverMatrix2 matrix) : base(owner, matrix)
            {
            }

            protected override BindingList<ChangeoverMatrix2> GetBindingListUnder(FacilityModel owner)
            {
                return owner.GetChangeoverMatrices();
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.AddChangeoverMatrix(), GetItem().Name, GetOwner().Name);
            }
            public void Dispose()
            {
                if (!IsApplied()) GetItem().Dispose();
            }
        }

        /// <summary>
        /// Disposes the matrix only once the removal is applied; while unapplied, the matrix
        /// is still in the facility list.
        /// </summary>
        private class DeleteMatrixCommand : ListRemoveCommand<ChangeoverMatrix2>, IDisposable
        {
            public DeleteMatrixCommand(FacilityModel owner, ChangeoverMatrix2 matrix) : base(owner, matrix)
            {
            }

            protected override BindingList<ChangeoverMatrix2> GetBindingListUnder(FacilityModel owner)
            {
                return owner.GetChangeoverMatrices();
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RemoveChangeoverMatrix(), GetItem().Name, GetOwner().Name);
            }

            public void Dispose()
            {
                if (IsApplied()) GetItem().Dispose();
            }
        }

        //-------------------------------------------------------------------------------------------

        #region New
        public void AddMatrix()
        {
            // Passes a null matrix to the insert command.
            aD().g().HUX.Execute(new AddMatrixCommand(facility, null));
        }
        #endregion
        //-------------------------------------------------------------------------------------------

        #region Delete
        public void DeleteSelectedMatrix()
        {
            // With nothing selected the call does nothing.
            if (ad() != null)
            {
                ChangeoverMatrix2 matrix = ad().Item as ChangeoverMatrix2;
                aD().g().HUX.Execute(new DeleteMatrixCommand(facility, matrix));
            }
        }
        #endregion
        //-------------------------------------------------------------------------------------------

        #region Copy etc
        public bool CanDeleteSelectedMatrix()
        {
            if (ad() != null)
            {
                var sel = ad().Item as ChangeoverMatrix2;
                // Deletion is allowed only for a selected ChangeoverMatrix2 owned by
                // SelectionContext; other item types or foreign matrices return false.
                if (sel != null && sel.IsOwnedBy(SelectionContext))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Copy followed by deletion through an undoable command, so the removal can be reverted.
        /// </summary>
        public void CopyMatrix(ISessionProvider sessionProvider)
        {
            CopyMatrixToSession(sessionProvider, DeleteMatrix);
        }
        public bool HasSelectedMatrix()
        {
            return ad() != null;
        }
        /// <summary>
        /// Copies without removing the matrix from the facility.
        /// </summary>
        public void CopyMatrixSilently(ISessionProvider sessionProvider)
        {
            CopyMatrixToSession(sessionProvider, null);
        }

        private void CopyMatrixToSession(ISessionProvider sessionProvider, Action<ChangeoverMatrix2> afterCopy)
        {
            if (ad() != null)
            {
                ChangeoverMatrix2 matrix = ad().Item as ChangeoverMatrix2;
                if (matrix != null)
                {
                    using (StringWriter stringWriter = new StringWriter())
                    {
                        // The XML is written as a fragment and the writer is disposed before the
                        // text is read, so every buffered output is flushed into stringWriter
                        // first.
                        using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, XmlSettings.FragmentWriterSettings))
                        {
                            matrix.WriteXml(xmlWriter);
                        }

                        // The payload is disposed right after the string is set.
                        using (IClipboardPayload payload = sessionProvider.GetSession())
                        {
                            payload.SetString(stringWriter.ToString());
                        }
                    }

                    // Runs only after the XML has been stored, so a cut never removes a matrix
                    // whose copy was not written.
                    afterCopy?.Invoke(matrix);
                }
            }
        }

        private void DeleteMatrix(ChangeoverMatrix2 matrix)
        {
            aD().g().HUX.Execute(new DeleteMatrixCommand(facility, matrix));
        }
        #endregion
        //-------------------------------------------------------------------------------------------

        #region Paste
        public void PasteMatrix(ISessionProvider sessionProvider)
        {
            String text;
            // A null string means nothing to paste and the method returns without change.
            using (IClipboardPayload payload = sessionProvider.GetSession())
            {
                text = payload.GetString();
            }
            if (text != null)
            {
                try
                {
                    using (StringReader stringReader = new StringReader(text))
                    {
                        using (XmlReader xmlReader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings))
                        {
                            xmlReader.MoveToContent();
                            // The reader is moved to the first content node before parsing, and
                            // the load context uses the controller's services.
                            LoadContext context = new LoadContext(GetController().GetServices(), LoadContext.ExperimentFormat.DQw);
                            ChangeoverMatrix2 matrix = ChangeoverMatrix2.ReadFrom(xmlReader, context, facility);

                            if (matrix != null)
                            {
                                // The pasted matrix is added through Record rather than Execute,
                                // with null as the last two arguments; a null result from ReadFrom
                                // adds nothing.
                                aD().g().HUX.Record(new AddMatrixCommand(facility, matrix), null, null);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any parse or load failure is traced and swallowed, so a bad payload leaves
                    // the matrix list unchanged.
                    Trace.TraceError($"Exception pasting into changeover matrix view. Message {ex.Message}, Stack trace: {ex.StackTrace}");
                }
            }

        }
        #endregion
    }
}
