/*
 * Holds the outcome of an import: two pen styles, a name, a description, and error and information
 * texts. It can save or load them as XML inside a container stream. Save opens the container's
 * main stream and wraps a "Fragment" element around the WriteXml output, handing a model writer
 * helper the archive's stream store and then the XML writer. Load reads the main stream twice:
 * first a model reader reads items from the whole document, then the "Fragment" element is parsed
 * with ReadXml using that same reader. The fields are replaced only when that read succeeds.
 */
using System;
using System.IO;
using System.Xml;
using Parsing;

namespace AgentPopulations
{
    internal struct ImportResult
    {
        public PenStyle Data;
        public PenStyle BackfaceData;
        public string Name;
        public string Description;
        public string ErrorText;
        public string InformationText;

        /// <summary>
        /// Every field of this value is null, and WithError starts from a copy of it.
        /// </summary>
        public readonly static ImportResult Empty = new ImportResult(null, null, null);
        const string RootElementName = "ImportResults";

        public ImportResult(PenStyle data, string name, string description) : this(data, name, description, null)
        {
        }

        /// <summary>
        /// No constructor sets ErrorText or BackfaceData: WithError sets the error text, and
        /// ReadXml can set BackfaceData.
        /// </summary>
        public ImportResult(PenStyle data, string name, string description, string information)
        {
            Data = data;
            BackfaceData = null;
            Name = name;
            Description = description;
            InformationText = information;
            ErrorText = null;
        }

        /// <summary>
        /// Returns a result whose only non-null field can be the error text. For example,
        /// WithError("bad file") has null Data, Name and Description.
        /// </summary>
        public static ImportResult WithError(string description)
        {
            var result = Empty;
            result.ErrorText = description;
            return result;
        }

        private void WriteXml(XmlWriter xWriter, Displays.ModelWriter helper)
        {
            xWriter.WriteStartElement(RootElementName);

            // A blank name is replaced by "ImportResults" on this value itself, so the change
            // stays on the value Save was called on. The name is also passed to each pen style's
            // Write.
            if(String.IsNullOrWhiteSpace(this.Name))
                this.Name = RootElementName;

            Parsing.XmlHelper.B(xWriter, "Name", Name);
            Parsing.XmlHelper.B(xWriter, "Description", Description);
            Parsing.XmlHelper.B(xWriter, "Error", ErrorText);
            Parsing.XmlHelper.B(xWriter, "Information", InformationText);

            // Each pen style is written in its own wrapper element only when present. On reading,
            // a missing element keeps whatever the loading value already held.
            if ( Data != null ) {
                xWriter.WriteStartElement("Data");
                Data.Write(xWriter, helper, Name);
                xWriter.WriteEndElement();
            }

            if ( BackfaceData != null ) {
                xWriter.WriteStartElement("BackfaceData");
                BackfaceData.Write(xWriter, helper, Name);
                xWriter.WriteEndElement();
            }

            xWriter.WriteEndElement();
        }

        private bool ReadXml(XmlReader xReader, Displays.ModelReader work)
        {
            // The read works on local copies, and the fields are written back only when the whole
            // root element was read. On failure the value is left as it was.
            string name = this.Name;
            string description = this.Description;
            string errorText = this.ErrorText;
            string informationText = this.InformationText;
            PenStyle data = this.Data;
            PenStyle backfaceData = this.BackfaceData;

            // The first delegate reads the four texts of the root element. The second is given
            // each child and returns whether it recognized it.
            if ( Parsing.XmlHelper.A(xReader, RootElementName,
                delegate(XmlReader o)
                {
                    Parsing.XmlHelper.A(xReader, "Name", (string value) => name = value);
                    Parsing.XmlHelper.A(xReader, "Description", (string value) => description = value);
                    Parsing.XmlHelper.A(xReader, "Error", (string value) => errorText = value);
                    Parsing.XmlHelper.A(xReader, "Information", (string value) => informationText = value);
                },
                delegate(XmlReader o)
                {
                    // A Data child counts as read only when PenStyle.Read returns a style.
                    if(Parsing.XmlHelper.A(o, "Data", null, delegate(XmlReader innerO){
                        data = PenStyle.Read(innerO, work);
                        return data != null;
                    })) return true;
                    if(Parsing.XmlHelper.A(o, "BackfaceData", null, delegate(XmlReader innerO){
                        backfaceData = PenStyle.Read(innerO, work);
                        return innerO != null;
                    }))return true;
                    return false;
                }) )
            {
                this.Name = name;
                this.Description = description;
                this.ErrorText = errorText;
                this.InformationText = informationText;
                this.Data = data;
                this.BackfaceData = backfaceData;
                return true;
            }
            return false;
        }

        public void Save(Stream outputStream, Containers.IContainerFactory container)
        {
            // The using blocks dispose in reverse order, so the XML writer is flushed into the
            // stream writer before the main stream and then the container are closed.
            using (var zipArchive = container.OpenContainerForWrite(outputStream, Containers.ContainerSigningMode.Unsigned))
            using ( var binaryWriter = zipArchive.OpenMainStream( ) )
            using ( var writer = new StreamWriter( binaryWriter ) )
            using ( var xmlWriter = XmlWriter.Create( writer, Parsing.XmlSettings.DocumentWriterSettings ) )
            {
                Displays.ModelWriter helper = new Displays.ModelWriter( );
                // The helper gets the archive's stream store before any XML is written.
                helper.A( zipArchive.StreamStore );

                xmlWriter.WriteStartDocument( );
                xmlWriter.WriteStartElement( "Fragment");
                {
                    this.WriteXml( xmlWriter, helper );
                    // The helper gets the XML writer here, while "Fragment" is still open, so
                    // anything it writes lands inside "Fragment" after the "ImportResults"
                    // element.
                    helper.A( xmlWriter );
                }
                xmlWriter.WriteEndElement( );
                xmlWriter.WriteEndDocument( );
            }
        }

        /// <summary>
        /// Reads into a copy and assigns it to this only when the Fragment element was read, then
        /// returns true. A missing main stream throws ApplicationException. A missing or unreadable
        /// fragment returns false and leaves the value unchanged.
        /// </summary>
        public bool Load(Stream outputStream, Containers.IContainerFactory container, AgentStatistics.ModelContext dataContext )
        {
            ImportResult result = this;
            using (var zipArchive = container.OpenContainerForRead(outputStream))
            using ( var binaryReader = zipArchive.OpenMainStream( ) )
            {
                if ( binaryReader == null )
                {
                    throw new ApplicationException( "Unable to get XML contents" );
                }

                // One reader serves both passes below, so what the first pass reads stays
                // available while the fragment is parsed.
                Displays.ModelReader work = new Displays.ModelReader( dataContext );
                ((AddInContexts.LoadContext)work).SetStreamStore( zipArchive.StreamStore );

                // Rewinds before each pass. The StreamReader is created with leaveOpen set to
                // true, so disposing it does not close the stream the second pass needs.
                binaryReader.Position = 0; // start earlier 
                using ( var reader = new StreamReader( binaryReader, System.Text.Encoding.UTF8, true, 1024, true ) )
                using ( var xmlReader = XmlReader.Create( reader, Parsing.XmlSettings.ReaderSettings ))
                {
                    xmlReader.MoveToContent();

                    // The first pass gives the model reader the document's items before the
                    // fragment is parsed.
                    work.ReadItems(xmlReader);
                }


            // The second pass starts again from the beginning of the same stream.
            binaryReader.Position = 0; // start earlier 
                using ( var reader = new StreamReader( binaryReader, System.Text.Encoding.UTF8, true, 1024, true ) )
                using ( var xmlReader = XmlReader.Create( reader, Parsing.XmlSettings.ReaderSettings ))
                {
                    xmlReader.MoveToContent( );
                    // ReadXml runs on the local copy result, so a failed read leaves this
                    // untouched.
                    if(Parsing.XmlHelper.A(xmlReader, "Fragment", null, (XmlReader xReader)=>
                                result.ReadXml( xReader, work ) ) )
                    {
                        this = result;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
