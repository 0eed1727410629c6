using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml;
using AddInContexts;
using App.Commands;
using App.Drawing;
using App.Memory;
using App.Model2;
using Commands;
using Displays;
using Dorvetec.Subdermal;
using Parsing;
using Presentation;

namespace App.ListViews
{
    /// <summary>
    /// A list view over one of the model's material sets (its textures or its sky boxes). The list
    /// follows the set's inserts and removals; removing the selected material is undoable. The
    /// derived views give the description, the XML state name, the action labels and the delete
    /// command.
    /// </summary>
    internal abstract class MaterialsView : ListViewBase<Dorvetec.IItemDescriptor>
    {
        public readonly BindingList<MaterialBase> MaterialItems;
        private readonly NamedItemList materials;

        protected override IBindingList ListViewItemsCore
        {
            get { return MaterialItems; }
        }

        protected MaterialsView(ProjectController controller, FreeSpaceSteeringModel model, NamedItemList materials) : base(controller)
        {
            this.materials = materials;
            MaterialItems = new BindingList<MaterialBase>();
            for (int i = 0; i < materials.Number; i++)
                MaterialItems.Add(materials.GetAt(i));
            materials.Inserted += OnInserted;
            materials.Removed += OnRemoved;
        }

        /// <summary>The name of the action that adds a material, as undo shows it.</summary>
        protected abstract string AddMaterialActionStr { get; }

        /// <summary>The name of the action that removes a material, as undo shows it.</summary>
        protected abstract string RemoveMaterialActionStr { get; }

        /// <summary>The command that deletes the selected material of this view.</summary>
        public abstract DorvetecCommand DeleteCommand { get; }

        /// <summary>
        /// Removes the selected material from the set as one undoable action. Nothing happens
        /// when nothing is selected or the selection is not a material.
        /// </summary>
        public void RemoveSelectedMaterial()
        {
            MaterialBase material = GetSelectedItem()?.Item as MaterialBase;
            if (material != null)
            {
                GetController().GetProjectContext().UndoManager.Execute(new RemoveMaterialCommand(materials, material, RemoveMaterialActionStr));
            }
        }

        /// <summary>Cut is offered for a selected material, which cut removes from the set.</summary>
        public bool CanCut()
        {
            return GetSelectedItem()?.Item is MaterialBase;
        }

        /// <summary>Copy is offered for a selected material.</summary>
        public bool CanCopy()
        {
            return GetSelectedItem()?.Item is MaterialBase;
        }

        /// <summary>Cut: the copy is written first, and the undoable remove follows.</summary>
        public void A(ISessionProvider sessionProvider)
        {
            CopyToSession(sessionProvider, material => GetController().GetProjectContext().UndoManager.Execute(new RemoveMaterialCommand(materials, material, RemoveMaterialActionStr)));
        }

        /// <summary>Copy: the selected material's XML, as the model saves it, goes to the clipboard.</summary>
        public void a(ISessionProvider sessionProvider)
        {
            CopyToSession(sessionProvider, null);
        }

        private void CopyToSession(ISessionProvider sessionProvider, Action<MaterialBase> onCopied)
        {
            MaterialBase material = GetSelectedItem()?.Item as MaterialBase;
            if (material != null)
            {
                using (StringWriter stringWriter = new StringWriter())
                {
                    // The writer must be disposed before the StringWriter is read.
                    using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, XmlSettings.FragmentWriterSettings))
                    {
                        material.WriteXml(xmlWriter, new ModelWriter());
                    }
                    using (IClipboardPayload session = sessionProvider.GetSession())
                    {
                        session.SetString(stringWriter.ToString());
                    }
                }
                onCopied?.Invoke(material);
            }
        }

        /// <summary>
        /// Paste: a material read from the clipboard XML is added to the set, Undo removing it; a
        /// material the set already holds (the same id) is not added again. A null clipboard
        /// string, other XML or a failing read changes nothing and is only traced.
        /// </summary>
        public void B(ISessionProvider sessionProvider)
        {
            string text;
            using (IClipboardPayload session = sessionProvider.GetSession())
            {
                text = session.GetString();
            }
            if (text == null)
            {
                return;
            }
            try
            {
                using (StringReader stringReader = new StringReader(text))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings))
                    {
                        xmlReader.MoveToContent();
                        ModelReader reader = new ModelReader(GetController().GetServices());
                        ((LoadContext)reader).SetFormat(LoadContext.ExperimentFormat.DQw);
                        MaterialBase material = MaterialBase.ReadMaterial(xmlReader, reader);
                        if (material != null && materials.Find(material) == null)
                        {
                            GetController().GetProjectContext().UndoManager.Execute(new AddMaterialCommand(materials, material, AddMaterialActionStr));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception pasting into materials view. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
            }
        }

        private void OnInserted(object sender, IndexValueEventArgs<MaterialBase> e)
        {
            // An index of -1 means append rather than insert at a position.
            if (e.GetIndex() == -1)
            {
                MaterialItems.Add(e.GetValue());
                return;
            }
            MaterialItems.Insert(e.GetIndex(), e.GetValue());
        }

        private void OnRemoved(object sender, ValueEventArgs<MaterialBase> e)
        {
            MaterialItems.Remove(e.GetValue());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                materials.Inserted -= OnInserted;
                materials.Removed -= OnRemoved;
            }
            base.Dispose(disposing);
        }

        /// <summary>Adds a material to the set; Undo takes it out again.</summary>
        private class AddMaterialCommand : IUndoableAction
        {
            private readonly NamedItemList materials;
            private readonly MaterialBase material;
            private readonly string actionName;

            public AddMaterialCommand(NamedItemList materials, MaterialBase material, string actionName)
            {
                this.materials = materials;
                this.material = material;
                this.actionName = actionName;
            }

            public void Do()
            {
                materials.Add(material);
            }

            public void Undo()
            {
                materials.Remove(material);
            }

            public override string ToString()
            {
                return actionName;
            }
        }

        /// <summary>
        /// The location is captured on removal so Undo puts the material back at its old position.
        /// </summary>
        private class RemoveMaterialCommand : IUndoableAction
        {
            private readonly NamedItemList materials;
            private readonly MaterialBase material;
            private readonly string actionName;
            private ItemLocation<MaterialBase> location;

            public RemoveMaterialCommand(NamedItemList materials, MaterialBase material, string actionName)
            {
                this.materials = materials;
                this.material = material;
                this.actionName = actionName;
            }

            public void Do()
            {
                location = materials.Remove(material);
            }

            public void Undo()
            {
                materials.Restore(location);
            }

            public override string ToString()
            {
                return actionName;
            }
        }
    }
}
