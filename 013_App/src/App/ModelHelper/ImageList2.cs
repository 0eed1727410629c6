/*
 * Holds one object view's camera sequences as a binding list, giving each new sequence a unique
 * default name. It writes and reads them under a single CameraSequences element. Each sequence is
 * created with the list's object view, so its entries and hot-key checks use that view.
 */
using System.ComponentModel;
using System.Linq;
using System.Xml;
using App.Expressions;
using App.Tokens;
using Csv;
using Displays;

namespace App.ModelHelper
{
    internal class ImageList2 : BindingList<CameraSequence>
    {
        #region Declarations.
        private readonly ObjectView objectView;
        private const string SequencesElementName = "CameraSequences";
        #endregion

        #region Constructors

        public ImageList2(ObjectView objectView)
        {
            this.objectView = objectView;
            AllowNew = true;
            AllowRemove = true;
            AllowEdit = true;
        }
        #endregion

        #region Overrides of BindingList<CameraSequence>

        protected override object AddNewCore()
        {
            CameraSequence sequence = new CameraSequence(objectView);
            int index;
            // Starts at Count + 1 and counts up while any sequence already has that name according
            // to NameComparer.a. With three sequences where "CameraSequence4" is taken, the new
            // one is "CameraSequence5".
            for (index = Count + 1; Enumerable.Any(this, (m) => NameComparer.a(m.Name, "CameraSequence" + index)); ++index)
            {
            }

            sequence.Name = "CameraSequence" + index;
            Add(sequence);
            return sequence;
        }

        #endregion

        #region Serialization.
        public void WriteXml(XmlWriter writer, ModelWriter context)
        {
            // An empty list writes nothing, not even an empty element.
            if (Count <= 0)
            {
                return;
            }
            writer.WriteStartElement(SequencesElementName);

            foreach (CameraSequence sequence in this)
            {
                sequence.WriteXml(writer, context);
            }

            writer.WriteEndElement();
        }

        public bool ReadXml(XmlReader reader, ModelReader context)
        {
            return Parsing.XmlHelper.A(reader, SequencesElementName,
                null,
                delegate
                {
                    // A child becomes a sequence only if it is a CameraSequence element; otherwise
                    // the delegate returns false.
                    CameraSequence sequence = CameraSequence.CreateFromXml(reader, context, objectView);
                    if (sequence != null)
                    {
                        Add(sequence);
                        return true;
                    }
                    return false;
                });
        }
        #endregion
    }
}
