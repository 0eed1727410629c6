/*
 * Gives a model runner its property-grid face, its XML save and load, and its unit and change
 * events. WriteXml writes one Model element from the runner's options, settings and collections,
 * puts statistics and the scheduler view text into separate archive entries that FileRef children
 * name, and lets the caller append children through writeModel. ReadModel resolves the definition
 * the element names, finds or creates the runner, adds it to the project and hands the content to
 * ReadXmlContent, whose nested XmlSettingsReader routes each child to its reader.
 * ResolveReferences must run afterwards to turn stored model names back into runners. Results
 * writers, section views and resource constraints are created on first use and then kept;
 * DecryptString is a standalone static helper that reads two text formats.
 */
namespace AddInRegistry {
    internal sealed partial class ExperimentRunner : global::PropertyGrid.IGridObject, global::PropertyGrid.IReselectNotifier, Dorvetec.IItemDescriptor, global::App.Expressions3.IUnitContext, System.ComponentModel.INotifyPropertyChanged, System.IDisposable {
        /// <summary>
        /// Decrypts the string.
        /// </summary>
        /// <param name="encrypted">String to decrypt.</param>
        /// <param name="Password">Password to use for decryption.  If not set, uses default password</param>
        /// <returns>Returns the decrypted string</returns>
        public static string DecryptString(string encrypted, string Password = null) {
            // A null password falls back to a shared value held by StringHolder; an empty string
            // is not null and is used as given.
            if (Password == null) {
                Password = global::Parsing.StringHolder.ComposedValue;
            }
            using (System.Security.Cryptography.RijndaelManaged encryptor = new System.Security.Cryptography.RijndaelManaged()) {
                // Salted text holds its salt and IV before the ciphertext; earlier text is salted by
                // the password length, and its key and IV are drawn from the password in that order.
                bool salted = encrypted.StartsWith(SaltedPrefix, System.StringComparison.Ordinal);
                // In the salted form the base64 text after the prefix decodes to 16 salt bytes,
                // then 16 IV bytes, then the ciphertext. Text that is not valid base64 throws
                // FormatException here, and nothing below catches it; a null input already throws
                // at StartsWith above.
                byte[] rawData = System.Convert.FromBase64String(salted ? encrypted.Substring(SaltedPrefix.Length) : encrypted);
                // Ciphertext starts after the 32-byte salt-and-IV header in salted data, and at
                // offset 0 in the older form.
                int dataStart = salted ? 32 : 0;
                // For the older form the salt is the ASCII digits of the password's length, so a
                // 12-character password gives the two bytes of "12" whatever its characters are.
                // For salted data this is the 16-byte buffer filled from the header below.
                byte[] passwordBytes = salted ? new byte[16] : System.Text.Encoding.ASCII.GetBytes(Password.Length.ToString());
                byte[] iv = new byte[16];
                // Salted data shorter than 32 decoded bytes makes BlockCopy throw
                // ArgumentException, so only well-formed headers get past this step.
                if (salted) {
                    System.Buffer.BlockCopy(rawData, 0, passwordBytes, 0, 16);
                    System.Buffer.BlockCopy(rawData, 16, iv, 0, 16);
                }
                // Salted data uses Rfc2898DeriveBytes with its stored salt and
                // KeyDerivationIterations rounds; older data uses PasswordDeriveBytes with the
                // length salt, so both formats stay readable by one method.
                System.Security.Cryptography.DeriveBytes passPhrase = salted
                    ? new System.Security.Cryptography.Rfc2898DeriveBytes(Password, passwordBytes, KeyDerivationIterations)
                    : (System.Security.Cryptography.DeriveBytes)new System.Security.Cryptography.PasswordDeriveBytes(Password, passwordBytes);

                // EncryptionKeyLength sets how many bytes the key takes. The decryptor is created
                // outside the try, so the finally below disposes it whether reading succeeds,
                // fails or throws.
                System.Security.Cryptography.ICryptoTransform decryptor = encryptor.CreateDecryptor(passPhrase.GetBytes(EncryptionKeyLength), salted ? iv : passPhrase.GetBytes(16));
                try {
                    // The stream covers only the ciphertext part of rawData, so the 32 header
                    // bytes of salted data are never fed to the decryptor.
                    using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(rawData, dataStart, rawData.Length - dataStart)) {
                        // In read mode the CryptoStream decrypts as bytes are pulled from the
                        // memory stream and strips the padding from the final block.
                        System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, decryptor, System.Security.Cryptography.CryptoStreamMode.Read);

                        // Since at this point we don't know what the size of decrypted data
                        // will be, allocate the buffer long enough to hold ciphertext;
                        // plaintext is never longer than ciphertext.
                        byte[] plainTextBytes = new byte[rawData.Length];
                        // Read may return fewer bytes than asked, so this offset grows with each
                        // call and the loop stops only when Read returns 0; its final value is the
                        // plaintext length.
                        int decryptedByteCount = 0;
                        try {
                            int bytesRead = 0;
                            while ((bytesRead = cryptoStream.Read(plainTextBytes, decryptedByteCount, plainTextBytes.Length - decryptedByteCount)) > 0) {
                                decryptedByteCount += bytesRead;
                            }

                            // Closing here is on the success path only; after a failure the stream
                            // is left to the Dispose call below.
                            cryptoStream.Close();
                        } catch (System.Exception ex) {
                            // A failure while decrypting, such as a wrong password that makes the
                            // final block unreadable, is traced instead of thrown to the caller.
                            System.Diagnostics.Trace.WriteLine("Exception when trying to decrypt data. Message: " + ex.Message);
                            // Resetting the count discards any partial plaintext, so a failed
                            // decryption returns an empty string rather than a truncated one.
                            decryptedByteCount = 0;
                        }

                        try {
                            // A throw from Dispose is only traced, so it cannot replace the result
                            // already held in plainTextBytes and decryptedByteCount.
                            cryptoStream.Dispose();
                        } catch (System.Exception ex) {
                            System.Diagnostics.Trace.WriteLine("Exception when trying to dispose crypto stream. Message: " + ex.Message);
                        }

                        memoryStream.Close();

                        // The bytes are decoded as UTF-16 little-endian, two bytes per character;
                        // an odd count leaves a final replacement character for the lone last
                        // byte.
                        return System.Text.Encoding.Unicode.GetString(plainTextBytes, 0, decryptedByteCount);
                    }
                } finally {
                    if (decryptor != null) {
                        decryptor.Dispose();
                    }
                }
            }
        }

        #region IItemDescriptor Members

        /// <summary>
        /// The grid's item is the runner itself, so edits through the descriptor act on this
        /// object.
        /// </summary>
        public object Item { get { return this; } }

        /// <summary>
        /// The group is the text of the facility model's object class, so runners whose models
        /// share a class group together.
        /// </summary>
        public string Group { get { return this.GetFacilityModel().MyObjectClass.ToString(); } }

        public int GroupImportance { get { return 0; } }

        public string DisplayName { get { return this.Name; } }
        /// <summary>
        /// The description comes from the facility model seen as a PropertyGridContext; an explicit
        /// cast like this throws InvalidCastException if the model is not one.
        /// </summary>
        public string Description { get { return ((global::App.Model.PropertyGridContext)this.GetFacilityModel()).Description; } }

        /// <summary>
        /// The object type shown is the parent name the facility model reports, not a type name of
        /// the runner.
        /// </summary>
        public string ObjectType { get { return this.GetFacilityModel().GetParentName(); } }

        /// <summary>
        /// Category returns null, as Summary does below.
        /// </summary>
        public string Category { get { return null; } }

        public int IconIndex { get { return -1; } }

        public int StateIconIndex { get { return -1; } }

        public string Summary { get { return null; } }

        /// <summary>
        /// Rename goes through the Name setter, so renaming to the current name raises no
        /// PropertyChanged.
        /// </summary>
        public void Rename(string name) {
            this.Name = name;
        }

        /// <summary>
        /// The model's name; setting it renames the model and tells the views bound to this runner.
        /// </summary>
        public string Name {
            get { return this.GetFacilityModel().Name; }
            set {
                // Equal names by ordinal string comparison return early with no event; a name that
                // differs only in letter case is still written and raises PropertyChanged.
                if (value == this.GetFacilityModel().Name) { return; }
                this.GetFacilityModel().Name = value;
                // Raised after the facility model holds the new name, so handlers that read Name
                // see the new value.
                this.OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// The model's icon (saved with the model's settings); setting it tells the views bound to this runner.
        /// </summary>
        public System.Drawing.Image Icon {
            get { return this.GetFacilityModel().IconImage; }
            set {
                // Unlike Name, this setter raises PropertyChanged even when the same image is set
                // again.
                this.GetFacilityModel().IconImage = value;
                this.OnPropertyChanged(nameof(Icon));
            }
        }

        /// <summary>
        /// The model's icon as PNG bytes (the form its settings save it in); null without an icon.
        /// </summary>
        public byte[] IconBytes {
            get {
                // Icon is read from the facility model on each access; with no image the bytes are
                // null rather than an empty array.
                if (this.Icon == null) {
                    return null;
                }
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream()) {
                    // Each call encodes the image again into a fresh array, so callers that need
                    // the bytes repeatedly pay for one PNG encode per call.
                    this.Icon.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// A model may take a valid name that no other model of the project has; keeping its own
        /// name passes.
        /// </summary>
        public bool CanRenameTo(string newName, ref string failureReason) {
            // Syntax rules are checked first; TryValidateName fills failureReason when it rejects
            // the name, and the uniqueness check below is skipped.
            if (!global::Parsing.NameValidator.TryValidateName(newName, ref failureReason)) {
                return false;
            }
            // The uniqueness check is skipped when newName matches the current name under
            // NameComparer, or when the runner belongs to no project. Otherwise FindModel decides:
            // renaming "A" to "B" fails when the project already holds a model named "B".
            if (!global::Csv.NameComparer.AreEqual(newName, this.Name) && this.Model != null && this.Model.FindModel(newName) != null) {
                // The reason text is built by formatting a resource string with the rejected name.
                failureReason = string.Format(global::AddInContexts.ResourceStrings.ns(), newName);
                return false;
            }
            return true;
        }

        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName) {
            // Handlers receive the runner as sender; with no subscribers the null-conditional call
            // does nothing.
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Gets the plan results file.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public global::App.Diagnostics.IModelLogs PlanResultsWriter() {
            // Created on the first call and kept, so every later call returns the same writer;
            // ResultsWriter keeps a separate instance.
            if (this.planResultsWriter == null) {
                this.planResultsWriter = new global::App.Diagnostics.IModelLogs(this);
            }
            return this.planResultsWriter;
        }

        /// <summary>
        /// Gets the interactive results file.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public global::App.Diagnostics.IModelLogs ResultsWriter() {
            // A second writer, separate from the plan results writer; WriteXml gives this one the
            // interactive results folder prefix.
            if (this.resultsWriter == null) {
                this.resultsWriter = new global::App.Diagnostics.IModelLogs(this);
            }
            return this.resultsWriter;
        }

        /// <summary>
        /// Saves to the XML file.
        /// </summary>
        public void
        WriteXml(System.Xml.XmlWriter xmlWriter, global::Parsing.XmlWriteContext context, AddInDataSource.ModelWriteHandler writeModel, AddInDataSource.XmlWriteContext experimentContext) {
            System.Xml.XmlWriter writer = xmlWriter;
            // The writer and write context are bundled so WriteSection can be passed to
            // List.ForEach for the suppressed warnings below.
            XmlSettingsWriter settingsWriter = new XmlSettingsWriter();
            settingsWriter.writer = writer;
            settingsWriter.options = context;
            // Everything below goes inside this one Model element, which the last line of the
            // method closes.
            settingsWriter.writer.WriteStartElement(ModelTag);

            // The definition reference is written right after the start tag; ReadModel reads this
            // attribute first to find or create the runner before any other content is read.
            global::Parsing.XmlHelper.WriteAttribute(settingsWriter.writer, DefinitionTag, settingsWriter.options.GetReference(this.GetFacilityModel()));

            global::Parsing.XmlHelper.WriteElement(settingsWriter.writer, "Trace", this.IsTraceOn());
            // The trace type is omitted when it is DoNotRecord, so only a recording trace type is
            // saved.
            if (this.GetTraceType() != TraceType.DoNotRecord) {
                global::Parsing.XmlHelper.WriteElement(settingsWriter.writer, "TypeOfTrace", this.GetTraceType());
            }
            global::Parsing.XmlHelper.WriteElement(settingsWriter.writer, "TraceResolveTableRow", this.GetTraceResolveTableRow());
            // These two options are written only when false; when true they are left out, and
            // BindReaderSettings then leaves the runner's current value.
            if (!this.GetUseStepLevelTrace()) {
                global::Parsing.XmlHelper.WriteAttribute(settingsWriter.writer, "UseStepLevelTrace", this.GetUseStepLevelTrace());
            }
            if (!this.GetUseProcessLevelTrace()) {
                global::Parsing.XmlHelper.WriteAttribute(settingsWriter.writer, "UseProcessLevelTrace", this.GetUseProcessLevelTrace());
            }
            // The names and getters pair as written: DisableTrace holds GetInteractionEnabled,
            // DisableProfile holds GetVerboseMode and DisableWatch holds GetAutoRun.
            // BindReaderSettings reads each name back into the matching setter, so changing one
            // side alone breaks the round trip.
            global::Parsing.XmlHelper.WriteElement(settingsWriter.writer, "DisableTrace", this.GetInteractionEnabled());
            global::Parsing.XmlHelper.WriteElement(settingsWriter.writer, "DisableProfile", this.GetVerboseMode());
            global::Parsing.XmlHelper.WriteElement(settingsWriter.writer, "DisableWatch", this.GetAutoRun());
            // External breakpoints are saved only when enabled.
            if (this.EnableExternalBreakpoints) {
                global::Parsing.XmlHelper.WriteAttribute(settingsWriter.writer, "EnableExternalBreakpoints", this.EnableExternalBreakpoints);
            }

            // The master model is saved by name only; loading stores the name and
            // ResolveReferences turns it back into a runner once every model exists.
            if (this.parentRun != null) {
                global::Parsing.XmlHelper.WriteReference(settingsWriter.writer, "MasterModel", this.parentRun.Name);
            }

            // A disabled runner saves Runnable="False" and none of its run settings; an enabled
            // one saves the settings and no Runnable attribute.
            if (!this.IsEnabled()) {
                global::Parsing.XmlHelper.WriteAttribute(settingsWriter.writer, "Runnable", "False");
            } else {
                this.GetSettings().WriteXml(settingsWriter.writer, settingsWriter.options);
            }
            // A null or empty report selection writes nothing.
            if (!string.IsNullOrEmpty(this.interactiveDetail)) {
                settingsWriter.writer.WriteElementString("SelectedReport", this.interactiveDetail);
            }
            // The classification attribute appears only inside a written report list, and only
            // when non-null; an empty classification string is still written.
            if (!string.IsNullOrEmpty(this.resourceDispatchList)) {
                settingsWriter.writer.WriteStartElement("SelectedOperationalPlanningReport");
                if (this.resourceUsage != null) {
                    global::Parsing.XmlHelper.WriteAttribute(settingsWriter.writer, "Classification", this.resourceUsage);
                }
                settingsWriter.writer.WriteString(this.resourceDispatchList);
                settingsWriter.writer.WriteEndElement();
            }

            // TargetSettings is always written, with both thresholds and all three colours.
            settingsWriter.writer.WriteStartElement("TargetSettings");
            global::Parsing.XmlHelper.WriteElement(settingsWriter.writer, "HighRiskThreshold", this.GetHighRiskThreshold(), -1);
            global::Parsing.XmlHelper.WriteElement(settingsWriter.writer, "MediumRiskThreshold", this.GetMediumRiskThreshold(), -1);
            global::Parsing.XmlHelper.WriteElement(settingsWriter.writer, "HighRiskColor", this.GetPrimaryColor());
            global::Parsing.XmlHelper.WriteElement(settingsWriter.writer, "MediumRiskColor", this.GetSecondaryColor());
            global::Parsing.XmlHelper.WriteElement(settingsWriter.writer, "LowRiskColor", this.GetAccentColor());
            settingsWriter.writer.WriteEndElement();

            // The icon goes through WriteImage with a name built from the model's name: a model
            // named Line1 gives "Icons\Line1" with the ".png" extension.
            if (this.editTarget.IconImage != null) {
                settingsWriter.writer.WriteStartElement("Icon");
                global::Parsing.XmlHelper.WriteImage(settingsWriter.writer, settingsWriter.options, null, this.editTarget.IconImage, "Icons\\" + this.Name, ".png");
                settingsWriter.writer.WriteEndElement();
            }

            // Instance properties are saved only for an enabled model whose facility model has a
            // parent element.
            if (this.GetFacilityModel().ParentElement != null && this.IsEnabled()) {
                settingsWriter.writer.WriteStartElement("RunnableInstance");
                this.GetFacilityModel().ParentElement.Properties.WriteXml(settingsWriter.writer, settingsWriter.options);
                settingsWriter.writer.WriteEndElement();
            }

            // suppressed warnings
            System.Collections.Generic.List<global::App.Diagnostics.RuntimeWarning> list = new System.Collections.Generic.List<global::App.Diagnostics.RuntimeWarning>();
            // Warnings from the facility model are added first and the runner's own after them; an
            // empty combined list writes no SuppressedWarnings element.
            this.GetFacilityModel().AddFunctionChoices(list);
            this.CopyItemsTo(list);
            if (list.Count > 0) {
                settingsWriter.writer.WriteStartElement("SuppressedWarnings");
                list.ForEach(settingsWriter.WriteSection);
                settingsWriter.writer.WriteEndElement();
            }

            // Interactive statistics are saved only when this save includes results and a primary
            // dispatcher exists. They go to their own archive entry,
            // "Results\Line1\Interactive_Results.stats" for a model named Line1, and the XML keeps
            // only the entry's name in a FileRef.
            if (settingsWriter.options.IncludesResults() && this.HasPrimaryDispatcher()) {
                global::Parsing.IArchiveEntry entry = settingsWriter.options.GetArchive().CreateEntry(string.Format("Results\\{0}\\Interactive_Results.stats", this.Name));
                using (System.IO.Stream stream = entry.OpenWriteStream()) {
                    // The statistics reach the archive entry before the XML element that refers to
                    // it is written.
                    this.GetPrimaryDispatcher().WriteStatistics(stream);

                    settingsWriter.writer.WriteStartElement("InteractiveStatistics");
                    global::Parsing.XmlHelper.WriteElement(settingsWriter.writer, "ResultSetId", this.GetInteractiveRunId());
                    global::Parsing.XmlHelper.WriteAttribute(settingsWriter.writer, "ResultSetTimeStampUtc", this.GetInteractiveStart());
                    settingsWriter.writer.WriteStartElement("FileRef");
                    global::Parsing.XmlHelper.WriteAttribute(settingsWriter.writer, "Name", entry.Name);
                    settingsWriter.writer.WriteEndElement();
                    settingsWriter.writer.WriteEndElement();
                }
            }
            // interactive results
            this.ResultsWriter().WriteXml(settingsWriter.writer, settingsWriter.options, string.Format("Results\\{0}\\", this.Name));

            // Plan results are written by WritePlanResults, which checks its own conditions and
            // may write nothing.
            this.WritePlanResults(settingsWriter.writer, settingsWriter.options);

            // publish results settings
            if (!string.IsNullOrWhiteSpace(this.PublishUrl()) || !string.IsNullOrWhiteSpace(this.PublishName()) || !string.IsNullOrWhiteSpace(this.PublishDescription())) {
                // The element is written when at least one of url, name and description has
                // non-whitespace text; each child is then still optional on its own.
                settingsWriter.writer.WriteStartElement("PublishResultsSettings");
                global::Parsing.XmlHelper.WriteOptionalElement(settingsWriter.writer, "Url", this.PublishUrl());
                global::Parsing.XmlHelper.WriteOptionalElement(settingsWriter.writer, "Name", this.PublishName());
                global::Parsing.XmlHelper.WriteOptionalElement(settingsWriter.writer, "Description", this.PublishDescription());
                settingsWriter.writer.WriteEndElement();
            }

            // experiments
            if ((this.GetExperiments().Count > 0) && (settingsWriter.options.IncludesExperiments())) {
                // Experiments are saved only when there is at least one and the write context asks
                // for them; each experiment writes itself with the caller's experimentContext.
                settingsWriter.writer.WriteStartElement("Experiments");
                foreach (global::App.Experimentation.Experiment2 experiment in this.GetExperiments()) {
                    experiment.WriteExperiment(settingsWriter.writer, settingsWriter.options, experimentContext);
                }
                settingsWriter.writer.WriteEndElement();
            }

            // Both section views and the resource constraints are always written; GetSectionView
            // creates a view first if it does not exist yet.
            this.GetSectionView(SectionKind.First).WriteXml(settingsWriter.writer, settingsWriter.options);
            this.GetSectionView(SectionKind.Second).WriteXml(settingsWriter.writer, settingsWriter.options);
            this.ResourceConstraints().WriteXml(settingsWriter.writer, settingsWriter.options);

            // The wrapper element is written only when one of its two collections has items, and
            // inside it each collection is written only when non-empty.
            if (this.GetEntityLayers().Count > 0 || this.GetEntityLists().Count > 0) {
                settingsWriter.writer.WriteStartElement("PlanResourceConstraints");
                if (this.GetEntityLayers().Count > 0)
                    this.GetEntityLayers().WriteXml(settingsWriter.writer, settingsWriter.options);
                if (this.GetEntityLists().Count > 0)
                    this.GetEntityLists().WriteXml(settingsWriter.writer, settingsWriter.options);
                settingsWriter.writer.WriteEndElement();
            }
            // The same rule holds for data tables and report views under PlanNodeListConstraints.
            if (this.GetDataTables().Count > 0 || this.GetReportViews().Count > 0) {
                settingsWriter.writer.WriteStartElement("PlanNodeListConstraints");
                if (this.GetDataTables().Count > 0)
                    this.GetDataTables().WriteXml(settingsWriter.writer, settingsWriter.options);
                if (this.GetReportViews().Count > 0)
                    this.GetReportViews().WriteXml(settingsWriter.writer, settingsWriter.options);
                settingsWriter.writer.WriteEndElement();
            }

            // A non-blank scheduler view configuration is stored as text in its own archive entry,
            // "Data\ViewState\Line1_SchedulerViewConfig.txt" for Line1, and referenced from the
            // XML by a FileRef.
            if (!string.IsNullOrWhiteSpace(this.label)) {
                global::Parsing.IArchiveEntry fileEntry = settingsWriter.options.GetArchive().CreateEntry(string.Format("Data\\ViewState\\{0}_SchedulerViewConfig.txt", this.Name));
                using (System.IO.Stream outStream = fileEntry.OpenWriteStream()) {
                    // StreamWriter writes UTF-8 by default, and disposing it also closes
                    // outStream.
                    using (System.IO.TextWriter tw = new System.IO.StreamWriter(outStream)) {
                        tw.Write(this.label);
                    }
                }

                settingsWriter.writer.WriteStartElement("SchedulerViewConfig");
                settingsWriter.writer.WriteStartElement("FileRef");
                global::Parsing.XmlHelper.WriteAttribute(settingsWriter.writer, "Name", fileEntry.Name);
                settingsWriter.writer.WriteEndElement();
                settingsWriter.writer.WriteEndElement();
            }

            // The caller's writeModel runs last, while the Model element is still open, so
            // anything it writes becomes further children of that element.
            if (writeModel != null) {
                writeModel(this, settingsWriter.writer, settingsWriter.options);
            }
            settingsWriter.writer.WriteEndElement();
        }

        /// <summary>
        /// Saves the plan results to the XML file.
        /// </summary>
        private void
        WritePlanResults(System.Xml.XmlWriter writer, global::Parsing.XmlWriteContext context) {
            // Plan results are saved only when the save includes results, NeedsRefresh is true and
            // the plan settings hold a plan; otherwise no OperationalPlanningResults element
            // appears.
            if (context.IncludesResults() && this.NeedsRefresh() && this.GetPlanSettings().HasPlan()) {
                writer.WriteStartElement("OperationalPlanningResults");
                global::Parsing.XmlHelper.WriteElement(writer, "PlanResultsAreOutOfDate", this.HasPlanningChanged());
                global::Parsing.XmlHelper.WriteElement(writer, "RiskResultsAreOutOfDate", this.HasDataChanged());
                // The comparison model is saved by name, and ResolveReferences looks it up again
                // after loading.
                if (this.nextRun != null) {
                    global::Parsing.XmlHelper.WriteReference(writer, "CompareToModel", this.nextRun.Name);
                }

                // The prefix repeats the model's name as folder and file start:
                // "PlanResults\Line1\Line1_" for a model named Line1.
                this.PlanResultsWriter().WriteXml(writer, context, string.Format("PlanResults\\{0}\\{0}_", this.Name));
                // Plan statistics are written only with a secondary dispatcher, into
                // "PlanResults\Line1\Line1_PlanResults.stats" for Line1, before the element that
                // names the entry.
                if (this.HasSecondaryDispatcher()) {
                    global::Parsing.IArchiveEntry greaseStream = context.GetArchive().CreateEntry(string.Format("PlanResults\\{0}\\{0}_PlanResults.stats", this.Name));
                    using (System.IO.Stream stream = greaseStream.OpenWriteStream()) {
                        this.GetSecondaryDispatcher().WriteStatistics(stream);

                        writer.WriteStartElement("PlanStatistics");
                        global::Parsing.XmlHelper.WriteElement(writer, "ResultSetId", this.GetPlanningRunId());
                        global::Parsing.XmlHelper.WriteAttribute(writer, "ResultSetTimeStampUtc", this.GetPlanningStart());
                        writer.WriteStartElement("FileRef");
                        global::Parsing.XmlHelper.WriteAttribute(writer, "Name", greaseStream.Name);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads model data from the specified reader.
        /// </summary>
        private void
        ReadXmlContent(System.Xml.XmlReader reader, global::AddInContexts.LoadContext readContext, AddInDataSource loader, AddInDataSource.ExtraReaderDelegate extraReader, AddInDataSource.CustomReaderHandler resolver) {
            AddInDataSource project = loader;
            // The reader's state is bundled so BindReaderSettings and ReadSettingsElement can be
            // passed to ReadElement as delegates that share it.
            XmlSettingsReader settingsReader = new XmlSettingsReader();
            settingsReader.reader = reader;
            settingsReader.owner = this;
            settingsReader.context = readContext;
            settingsReader.loader = project;
            settingsReader.resolver = resolver;
            settingsReader.extraReader = extraReader;
            // Reading runs inside the facility model's update scope, which the using block ends
            // even when reading throws.
            using (this.GetFacilityModel().BeginUpdateScope()) {
                global::Parsing.XmlHelper.ReadElement(settingsReader.reader, ModelTag, new global::Parsing.XmlHelper.ElementReadAction(settingsReader.BindReaderSettings), new global::Parsing.XmlHelper.ElementHandler(settingsReader.ReadSettingsElement));
            }
            // The refresh is skipped only when editTarget is null.
            if (this.editTarget != null) {
                this.editTarget.RefreshAfterLoad();
            }
            // Clearing the dirty state last drops marks made while reading and refreshing, so a
            // freshly loaded model does not count as changed.
            this.ClearDirty();
        }

        /// <summary>
        /// Reads model data from the specified reader based on readContext associated with the specified project.
        /// </summary>
        public static ExperimentRunner
        ReadModel(System.Xml.XmlReader reader, global::AddInContexts.LoadContext context, AddInDataSource project, ExperimentRunner parent, Priority priority, AddInDataSource.ExtraReaderDelegate readModelDel, AddInDataSource.CustomReaderHandler readExperimentDel, global::AgentStatistics.ModelContext modelContext) {
            AddInDataSource project2 = project;
            // Any element other than the Model tag returns null without reading anything.
            if (reader.Name == ModelTag) {
                NameMatcher nameMatcher = new NameMatcher();
                nameMatcher.definition = null;
                ExperimentRunner model = null;
                // With an empty or missing definition attribute no definition is resolved, model
                // stays null, and the method returns null without reading the element's content.
                string attribute = reader.GetAttribute(DefinitionTag);
                if (!string.IsNullOrEmpty(attribute)) {
                    if (priority == Priority.Second) {
                        // The id taken from the attribute is matched against the facility models
                        // of runners already in the project.
                        IdMatcher idMatcher = new IdMatcher();
                        idMatcher.id = context.GetDefinitionId(attribute);
                        // When a model with that id already exists, the definition is resolved
                        // with the third flag set and given a fresh Guid, so the two models no
                        // longer share an id.
                        if ((project2 != null ? project2.Models.Find(idMatcher.MatchesId) : null) != null) {
                            nameMatcher.definition = context.ResolveDefinition(attribute, context, project2, true, false);
                            nameMatcher.definition?.SetModelId(System.Guid.NewGuid());
                        } else {
                            nameMatcher.definition = context.ResolveDefinition(attribute, context, project2, false, false);
                        }

                        // Renames until no model in the project has the name: with base "Line" and
                        // both "Line" and "Line1" taken, it tries "Line1" and settles on "Line2".
                        // Without a project the loop never runs and the name stays as resolved.
                        if (nameMatcher.definition != null) {
                            int num = 1;
                            string text = nameMatcher.definition.Name;
                            // The predicate is created once and cached on nameMatcher; MatchesName
                            // reads definition.Name on every call, so each check sees the newest
                            // candidate name.
                            while ((project2 != null ? project2.Models.Find(nameMatcher.predicate ?? (nameMatcher.predicate = nameMatcher.MatchesName)) : null) != null) {
                                nameMatcher.definition.Name = text + num.ToString();
                                num++;
                            }
                        }
                    } else {
                        // Priorities other than Second resolve the definition without new ids or
                        // renaming.
                        nameMatcher.definition = context.ResolveDefinition(attribute, context, project2, false, false);
                    }

                    if (nameMatcher.definition != null) {
                        model = nameMatcher.definition.Runtime;
                    }

                    // A runner already attached to the definition but without a project is given
                    // this project.
                    if (model != null && model.Model == null) {
                        model.Model = project2;
                    }
                }


                // When project2 is null the expression is null, and a using block over null
                // disposes nothing, so reading without a project still works.
                using (project2?.BeginUpdate()) {
                    if (nameMatcher.definition != null) {
                        if (model == null) {
                            // A new runner is created only when the definition does not already
                            // carry one.
                            model = new ExperimentRunner(project2, modelContext, null, nameMatcher.definition);
                        }
                        nameMatcher.definition.Runtime = model;
                        // A definition without a parent element gets its instance initialized and
                        // its update state reset before the runner joins the project.
                        if (nameMatcher.definition.ParentElement == null) {
                            model.InitializeModelInstance();
                            nameMatcher.definition.ResetUpdate();
                        }

                        // The parent runner is set before the runner is added to the project.
                        model.ParentRun = parent;
                        if (project2 != null) {
                            project2.AddModel(model);
                        }
                    }

                    // Content is read last, with the runner already registered in the project and
                    // linked to its definition.
                    if (model != null) {
                        model.ReadXmlContent(reader, context, project2, readModelDel, readExperimentDel);
                    }
                }
                return model;
            }
            return null;
        }

        /// <summary>
        /// Reestablishes object associations after load.
        /// </summary>
        internal void
        ResolveReferences(GalteZa.Extensions.ModelAddInEnvironment environment, global::AddInContexts.LoadContext context) {
            // Must run after every model has loaded, since the master and comparison names can
            // only be found once all runners are in the project.
            this.GetFacilityModel().ResetUpdate();
            // The four collections resolve their own references before the statistics below
            // reload.
            this.GetEntityLayers().ResolveReferences();
            this.GetEntityLists().ResolveReferences();
            this.GetDataTables().ResolveReferences();
            this.GetReportViews().ResolveReferences();
            // Each stored name is cleared after lookup, so a second call keeps the runner already
            // found; a name FindModel does not find leaves the reference null. Without a project
            // the name is kept for a later call.
            if (this.masterModelName != null && this.Model != null) {
                this.parentRun = this.Model.FindModel(this.masterModelName);
                this.masterModelName = null;
            }
            if (this.compareToModelName != null && this.Model != null) {
                this.nextRun = this.Model.FindModel(this.compareToModelName);
                this.compareToModelName = null;
            }
            // Statistics rows reload and the collector refreshes only after the references they
            // may use are resolved.
            this.GetResourceStatistics().ReloadRows();
            this.GetStatisticsCollector().Refresh();
            // The project saver resolves last, with the environment and context passed through.
            this.GetFacilityModel().GetProjectSaver().ResolveReferences(environment, context);
        }

        /// <summary>
        /// Gets the project units.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public global::AutoCompleteProviders.UnitFilter GetCurrencyOptions() {
            // The facility model's event hub serves as the project's unit filter.
            return this.GetFacilityModel().GetEventHub();
        }

        /// <summary>
        /// Gets an integer representation of the units for the given unit type
        /// for use in providing the unit of measurement to a datagrid.
        /// </summary>
        /// <param name="unitType">The unit type</param>
        /// <returns></returns>
        public int GetUnitsFor(Dorvetec.DorvetecEnums.UnitType unitType) {
            // Each unit type maps to a setting; any type not listed falls to the settings' status
            // unit id for that type.
            switch (unitType) {
                case Dorvetec.DorvetecEnums.UnitType.Length:
                    return this.GetSettings().GetDistanceUnits();
                case Dorvetec.DorvetecEnums.UnitType.Time:
                    return this.GetSettings().GetTimeUnits();
                case Dorvetec.DorvetecEnums.UnitType.TravelRate:
                    // The travel-rate case reads the time-unit setting, treats it as a
                    // TravelRateUnit and converts it with ConvertTravelRate.
                    return ConvertTravelRate(this.GetSettings().GetTimeUnits());
                case Dorvetec.DorvetecEnums.UnitType.Currency:
                    return this.GetFacilityModel().GetEventHub().CurrencyFilter.DefaultCurrencyCode;
                case Dorvetec.DorvetecEnums.UnitType.CurrencyPerTimeUnit:
                    // The combined unit joins the default currency code with the time units
                    // through CombineUnits.
                    return global::Csv.UnitConverter.CombineUnits(this.GetFacilityModel().GetEventHub().CurrencyFilter.DefaultCurrencyCode, this.GetSettings().GetTimeUnits());
                default:
                    return this.GetSettings().GetStatusUnitId(unitType);
            }
        }

        /// <summary>
        /// Converts the travel unit to a unit type.
        /// </summary>
        /// <param name="travelRateUnit">The travel rate unit.</param>
        /// <returns></returns>
        private static int ConvertTravelRate(int travelRateUnit) {
            // Each listed rate gives a pair of codes to CombineUnits; any value not listed returns
            // 0.
            switch ((GalteZa.TravelRateUnit)travelRateUnit) {
                case GalteZa.TravelRateUnit.MetersPerHour:
                    return global::Csv.UnitConverter.CombineUnits(0, 0);
                case GalteZa.TravelRateUnit.MetersPerSecond:
                    return global::Csv.UnitConverter.CombineUnits(0, 2);
                case GalteZa.TravelRateUnit.KilometersPerHour:
                    return global::Csv.UnitConverter.CombineUnits(1, 0);
                case GalteZa.TravelRateUnit.FeetPerSecond:
                    return global::Csv.UnitConverter.CombineUnits(4, 2);
                case GalteZa.TravelRateUnit.FeetPerMinute:
                    return global::Csv.UnitConverter.CombineUnits(4, 1);
                case GalteZa.TravelRateUnit.MilesPerHour:
                    return global::Csv.UnitConverter.CombineUnits(6, 0);
                case GalteZa.TravelRateUnit.MetersPerMinute:
                    return global::Csv.UnitConverter.CombineUnits(0, 1);
                case GalteZa.TravelRateUnit.FeetPerHour:
                    return global::Csv.UnitConverter.CombineUnits(4, 0);
                case GalteZa.TravelRateUnit.NauticalMilesPerHour:
                    return global::Csv.UnitConverter.CombineUnits(7, 0);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gets the confidence level.
        /// </summary>
        /// <returns></returns>
        public Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType ConfidenceLevel {
            get {
                // No setting changes this: the interval is always the Point99 value.
                return Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Point99;
            }
        }

        /// <summary>
        /// Gets unit conversion factors to use for conversions using objects GetUnitsFor enum to get unit of measure.
        /// </summary>
        /// <returns></returns>
        public global::AutoCompleteProviders.UnitConversionsSet UnitConversions {
            get {
                // Read from the settings on each access rather than cached.
                return this.GetSettings().GetUnitConversions();
            }
        }

        #region Model Changed Event Members

        [System.Runtime.CompilerServices.SpecialName]
        public void AddModelChanged(System.EventHandler handler) {
            // Lock-free add: take a snapshot, build the combined delegate, and store it only if
            // the field still holds the snapshot. If another thread changed the field meanwhile,
            // CompareExchange returns the new value, which differs from the snapshot, and the loop
            // retries with it.
            System.EventHandler eventHandler = this.modelChangedHandler;
            System.EventHandler eventHandler2;
            do {
                eventHandler2 = eventHandler;
                System.EventHandler eventHandler3 = System.Delegate.Combine(eventHandler2, handler) as System.EventHandler;
                eventHandler = System.Threading.Interlocked.CompareExchange(ref this.modelChangedHandler, eventHandler3, eventHandler2);
            } while (eventHandler != eventHandler2);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void RemoveModelChanged(System.EventHandler handler) {
            // The same retry loop with Delegate.Remove; removing a handler that was never added
            // leaves the list as it was.
            System.EventHandler eventHandler = this.modelChangedHandler;
            System.EventHandler eventHandler2;
            do {
                eventHandler2 = eventHandler;
                System.EventHandler eventHandler3 = System.Delegate.Remove(eventHandler2, handler) as System.EventHandler;
                eventHandler = System.Threading.Interlocked.CompareExchange(ref this.modelChangedHandler, eventHandler3, eventHandler2);
            } while (eventHandler != eventHandler2);
        }

        private void RaiseModelChanged() {
            // Handlers receive the runner as sender and EventArgs.Empty.
            if (this.modelChangedHandler != null) {
                this.modelChangedHandler(this, System.EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// Called by the owning project to refresh the model.
        /// </summary>
        internal void OnModelChanged() {
            // Items are told first, so ModelChanged handlers already see the updated items.
            this.GetFacilityModel().BroadcastToItems();
            this.RaiseModelChanged();
        }


        #region Display Unit Change Event Members
        [System.Runtime.CompilerServices.SpecialName]
        public void AddDisplayUnitsChanged(System.EventHandler handler) {
            // The same compare-and-swap loop as AddModelChanged, here for the display-units
            // handlers.
            System.EventHandler eventHandler = this.displayUnitsChangedHandler;
            System.EventHandler eventHandler2;
            do {
                eventHandler2 = eventHandler;
                System.EventHandler eventHandler3 = System.Delegate.Combine(eventHandler2, handler) as System.EventHandler;
                eventHandler = System.Threading.Interlocked.CompareExchange(ref this.displayUnitsChangedHandler, eventHandler3, eventHandler2);
            } while (eventHandler != eventHandler2);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void RemoveDisplayUnitsChanged(System.EventHandler handler) {
            // The same compare-and-swap loop with Delegate.Remove for the display-units handlers.
            System.EventHandler eventHandler = this.displayUnitsChangedHandler;
            System.EventHandler eventHandler2;
            do {
                eventHandler2 = eventHandler;
                System.EventHandler eventHandler3 = System.Delegate.Remove(eventHandler2, handler) as System.EventHandler;
                eventHandler = System.Threading.Interlocked.CompareExchange(ref this.displayUnitsChangedHandler, eventHandler3, eventHandler2);
            } while (eventHandler != eventHandler2);
        }

        private void RaiseDisplayUnitsChanged() {
            if (this.displayUnitsChangedHandler != null) {
                this.displayUnitsChangedHandler(this, System.EventArgs.Empty);
            }
        }

        public void RefreshDisplayUnits() {
            try {
                // Each dispatcher's binding source is reset so bound views read values again in
                // the new units. A throw is only traced and skips the rest of this block, so a
                // failure on the primary also skips the secondary.
                if (this.GetPrimaryDispatcher().HasBindingSource()) {
                    this.GetPrimaryDispatcher().GetBindingSource().ResetBindings();
                }
                if (this.GetSecondaryDispatcher().HasBindingSource()) {
                    this.GetSecondaryDispatcher().GetBindingSource().ResetBindings();
                }
            } catch (System.Exception ex) {
                System.Diagnostics.Trace.TraceError("Exception notifying display units changed on model. Message: " + ex.Message + ", Stack trace: " + ex.StackTrace);
            }
            // This and the steps below run even after a failure above.
            this.GetFacilityModel().ReleaseAll();
            this.PlanResultsWriter().Refresh();
            this.ResultsWriter().Refresh();
            // Raised last, after the results writers have refreshed, so handlers see refreshed
            // results.
            this.RaiseDisplayUnitsChanged();
        }

        #endregion

        #region  Sub-Element
        public global::AgentStatistics.DashboardDataStore GetSectionView(SectionKind kind) {
            // Each kind's view is created on first request and reused afterwards.
            switch (kind) {
                case SectionKind.First:
                    if (this.firstSectionView == null) {
                        this.firstSectionView = new global::ValueProviders.StandardDashboard(this);
                    }
                    return this.firstSectionView;
                case SectionKind.Second:
                    if (this.secondSectionView == null) {
                        this.secondSectionView = new global::ValueProviders.ExperimentDashboard(this);
                    }
                    return this.secondSectionView;
                default:
                    // Any kind other than First or Second throws InvalidOperationException.
                    throw new System.InvalidOperationException();
            }
        }

        #endregion ( Sub-Element)

        /// <summary>
        /// Gets the scheduler settings.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public global::App.Definitions.TableReportStore ResourceConstraints() {
            // Created on first call and kept; WriteXml and XmlSettingsReader both go through this
            // method, so loading reads into the same instance that saving writes.
            if (this.resourceConstraints == null) {
                this.resourceConstraints = new global::App.Definitions.TableReportStore(this);
            }
            return this.resourceConstraints;
        }

        /// <summary>
        /// Gets the url for publishing scenario results to a remote Enterprise Edition site.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public string PublishUrl() {
            return this.publishUrl;
        }

        /// <summary>
        /// Sets the url for publishing scenario results to a remote Enterprise Edition site.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetPublishUrl(string url) {
            this.publishUrl = url;
        }

        /// <summary>
        /// Gets the name assigned to published scenario results on a remote Enterprise Edition server.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public string PublishName() {
            return this.publishName;
        }

        /// <summary>
        /// Sets the name assigned to published scenario results on a remote Enterprise Edition server.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetPublishName(string name) {
            this.publishName = name;
        }

        /// <summary>
        /// Gets the description assigned to published scenario results on a remote Enterprise Edition server.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public string PublishDescription() {
            return this.publishDescription;
        }

        /// <summary>
        /// Sets the description assigned to published scenario results on a remote Enterprise Edition server.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetPublishDescription(string description) {
            this.publishDescription = description;
        }

        /// <summary>
        /// Gets the time stamp assigned to the results.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public System.Nullable<System.DateTime> ResultsTimeStamp() {
            // A null value means no time stamp; GetResultsTimeStampText then shows the text
            // "null".
            return this.resultsTimeStamp;
        }

        /// <summary>
        /// Sets the time stamp assigned to the results.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetResultsTimeStamp(System.Nullable<System.DateTime> timeStamp) {
            this.resultsTimeStamp = timeStamp;
        }

        /// <summary>
        /// Gets the time stamp assigned to the plan results.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public System.Nullable<System.DateTime> PlanTimeStamp() {
            return this.planTimeStamp;
        }

        /// <summary>
        /// Sets the time stamp assigned to the plan results.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetPlanTimeStamp(System.Nullable<System.DateTime> timeStamp) {
            this.planTimeStamp = timeStamp;
        }

        /// <summary>
        /// Gets the saved scheduler view configuration.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public string SchedulerViewConfig() {
            // The label field holds this text; WriteXml saves it to its own archive entry when it
            // is not blank.
            return this.label;
        }

        /// <summary>
        /// Dispose of managed resources.
        /// </summary>
        public void Dispose() {
            // Each experiment is disposed and the list then cleared, so a second Dispose finds
            // none left.
            foreach (global::App.Experimentation.Experiment2 experiment in this.GetExperiments()) {
                experiment.Dispose();
            }
            this.GetExperiments().Clear();
            // The source is nulled after disposal, so a repeated call skips it.
            if (this.cancelSource != null) {
                this.cancelSource.Dispose();
                this.cancelSource = null;
            }
            // The facility model is released last, on every call.
            this.GetFacilityModel().Release();
        }

        /// <summary>
        /// One delegate bound to the shared DelegateCache; each call creates a new
        /// ObjectClassImages, and the context argument does not affect the result.
        /// </summary>
        private static readonly System.Func<global::AgentStatistics.ModelContext, ObjectClassImages> itemSelector = DelegateCache.Instance.CreateImages;

        /// <summary>
        /// Loaded once, when the type is initialized.
        /// </summary>
        private static readonly string reportFilter = global::AddInContexts.ResourceStrings.GetResourceText();

        /// <summary>
        /// Registers the element and the steps it holds.
        /// </summary>
        /// <param name="element">The element.</param>
        private void AddNode(global::App.Elements.Element element) {
            // Elements and their steps are both registered with the two flags set to true.
            this.GetValidationErrors().Register(element, true, true);
            global::App.Facility.ProcessElement process = element as global::App.Facility.ProcessElement;
            if (process != null) {
                // Only process elements carry steps; other elements are registered alone.
                process.Steps().ForEach(this.AddItem);
            }
        }

        /// <summary>
        /// Registers the step.
        /// </summary>
        /// <param name="step">The step.</param>
        private void AddItem(global::App.Tables.StepBase step) {
            this.GetValidationErrors().Register(step, true, true);
        }

        /// <summary>
        /// Gets the name of the model.
        /// </summary>
        private string GetObjectName() {
            return this.GetFacilityModel().Name;
        }

        private void SetName(string name) {
            // Name is set through the property, so PropertyChanged fires on a real change, and
            // both values are trimmed. A null name throws NullReferenceException at Trim.
            this.Name = name.Trim();
            this.GetFacilityModel().ParentElement.InstanceName = name.Trim();
        }


        /// <summary>
        /// Gets the results time stamp as text.
        /// </summary>
        private string GetResultsTimeStampText() {
            // Reads through the runner the facility model points to, which may not be this one. No
            // time stamp gives the text "null"; otherwise the value is formatted by
            // DateTime.ToString in the current culture.
            if (!this.GetFacilityModel().Runtime.ResultsTimeStamp().HasValue) { return "null"; }
            return this.GetFacilityModel().Runtime.ResultsTimeStamp().ToString();
        }

        private string GetPlanTimeStampText() {
            // The same rule as GetResultsTimeStampText, for the plan time stamp.
            if (!this.GetFacilityModel().Runtime.PlanTimeStamp().HasValue) { return "null"; }
            return this.GetFacilityModel().Runtime.PlanTimeStamp().ToString();
        }

        /// <summary>
        /// Gets the object class.
        /// </summary>
        private Dorvetec.ObjectClass GetObjectClass() {
            return this.GetFacilityModel().MyObjectClass;
        }

        /// <summary>
        /// Gets the name of the parent definition.
        /// </summary>
        private string GetParentName() {
            // A missing parent facility gives the text "null", not a null reference.
            if (this.GetFacilityModel().ParentFacility == null) { return "null"; }
            return this.GetFacilityModel().ParentFacility.Name;
        }

        /// <summary>
        /// Get or sets the image.
        /// </summary>
        private System.Drawing.Image GetIcon() {
            return this.Icon;
        }
        /// <summary>
        /// Get or sets the image.
        /// </summary>
        private void SetIcon(System.Drawing.Image image) {
            this.Icon = image;
        }

        private string GetAuthor() {
            return this.GetFacilityModel().Author;
        }
        private void SetAuthor(string author) {
            this.GetFacilityModel().Author = author;
        }

        private double GetVersion() {
            return this.GetFacilityModel().Version;
        }
        private void SetVersion(double version) {
            this.GetFacilityModel().Version = version;
        }

        private int GetRevision() {
            // The revision shown is the facility model's update count.
            return this.GetFacilityModel().GetUpdateCount();
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        private string GetDescription() {
            return ((global::App.Model.PropertyGridContext)this.GetFacilityModel()).Description;
        }
        /// <summary>
        /// Sets the description.
        /// </summary>
        private void SetDescription(string description) {
            this.GetFacilityModel().SetDescriptionText(description);
        }

        private string GetDetails() {
            // Details are read through Name6 and written through SetName on the facility model.
            return this.GetFacilityModel().Name6();
        }
        private void SetDetails(string details) {
            this.GetFacilityModel().SetName(details);
        }

        private string GetNotes() {
            return this.GetFacilityModel().Description();
        }

        private void SetNotes(string notes) {
            this.GetFacilityModel().SetDescription(notes);
        }

        private bool GetResourceLogic() {
            return this.GetFacilityModel().ResourceLogic;
        }
        private void SetResourceLogic(bool value) {
            this.GetFacilityModel().ResourceLogic = value;
        }

        private bool IsEditable2() {
            // Editable when there is no parent facility or when the parent facility is the root
            // class.
            return this.GetFacilityModel().ParentFacility == null || this.GetFacilityModel().ParentFacility.IsRootClass();
        }

        private bool CanRun() {
            // CanRun, CanRunInstance and CanRunModel all report the same IsEnabled value.
            return this.IsEnabled();
        }
        private void SetRunnable(bool value) {
            this.SetEnabled(value);
        }

        /// <summary>
        /// Gets the library visibility.
        /// </summary>
        /// <value>The library visibility.</value>
        private Dorvetec.Containers.LibraryVisibility GetLibraryVisibility() {
            return this.GetFacilityModel().GetVisibility();
        }
        /// <summary>
        /// Sets the library visibility.
        /// </summary>
        private void SetLibraryVisibility(Dorvetec.Containers.LibraryVisibility visibility) {
            this.GetFacilityModel().SetVisibility(visibility);
        }

        private bool GetLocked() {
            return this.GetFacilityModel().IsLocked();
        }
        private void SetLocked2(bool value) {
            this.GetFacilityModel().SetLocked(value);
        }

        private bool GetSupportsFacilityView() {
            return this.GetFacilityModel().SupportsFacilityView;
        }
        private void SetSupportsFacilityView(bool value) {
            // Setting the current value returns before the event, so handlers run only on a real
            // change.
            if (this.GetFacilityModel().SupportsFacilityView == value) {
                return;
            }
            this.GetFacilityModel().SupportsFacilityView = value;
            // Handlers added through AddFacilityViewChanged run after the facility model holds the
            // new value.
            this.facilityViewChanged?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Adds a handler told when the model gains or loses its facility view.
        /// </summary>
        public void AddFacilityViewChanged(System.EventHandler handler) {
            // Unlike ModelChanged, this handler list uses the event's own += rather than a
            // compare-and-swap loop.
            this.facilityViewChanged += handler;
        }

        /// <summary>
        /// Gets the load type.
        /// </summary>
        /// <value>The load type.</value>
        private Dorvetec.ModelLoadAction GetLoadAction() {
            return this.GetSettings().LoadAction;
        }
        /// <summary>
        /// Sets the load type.
        /// </summary>

        private void SetLoadAction(Dorvetec.ModelLoadAction action) {
            this.GetSettings().LoadAction = action;
        }

        private bool CanRunInstance() {
            return this.IsEnabled();
        }

        private bool CanRunModel() {
            return this.IsEnabled();
        }

        private double GetScale() {
            return this.GetSettings().GetScale();
        }

        private void SetScale(double value) {
            this.GetSettings().SetScale(value);
            // Setters that go to the settings call MarkDirty; the facility-model flag setters in
            // this file do not.
            this.MarkDirty();
        }

        /// <summary>
        /// Gets the display distance units.
        /// </summary>
        /// <value>The display distance units.</value>
        private string GetDisplayUnits() {
            // The stored distance display unit is turned into its name for the grid.
            return global::Csv.UnitConverter.GetUnitName(Dorvetec.DorvetecEnums.UnitType.Length, this.GetSettings().GetDistanceDisplayUnits());
        }
        /// <summary>
        /// Sets the display distance units.
        /// </summary>
        /// <value>The display distance units.</value>
        private void SetDisplayUnitsText(string units) {
            // The text is parsed back as a length unit name by ParseUnit, with the last argument
            // false.
            this.GetSettings().SetDistanceDisplayUnits(global::Csv.UnitConverter.ParseUnit(Dorvetec.DorvetecEnums.UnitType.Length, units, false));
            this.MarkDirty();
        }

        private string[] GetUnitsList() {
            // The list offers length unit names, given the project's unit filter.
            return global::Csv.UnitConverter.GetUnitNames(Dorvetec.DorvetecEnums.UnitType.Length, GetCurrencyOptions());
        }

        private bool IsEnabled2() {
            return this.GetSettings().IsEnabled2();
        }
        private void SetEnabled2(bool value) {
            this.GetSettings().SetEnabled2(value);
            this.MarkDirty();
        }

        private int GetPrecision() {
            return this.GetSettings().GetPrecision();
        }
        private void SetPrecision(int value) {
            this.GetSettings().SetPrecision(value);
            this.MarkDirty();
        }

        private bool GetUseDefault() {
            // The pairs are as the code reads: UseDefault is the read-only flag, AllowZero is
            // hidden, HideInactive is pinned, ShowLabels is sealed and IsActive is frozen.
            return this.GetFacilityModel().IsReadOnly();
        }
        private void SetUseDefault(bool value) {
            this.GetFacilityModel().SetReadOnly(value);
        }

        private bool GetAllowZero() {
            return this.GetFacilityModel().IsHidden();
        }
        private void SetAllowZero(bool value) {
            this.GetFacilityModel().SetHidden(value);
        }

        private bool GetHideInactive() {
            return this.GetFacilityModel().IsPinned();
        }
        private void SetHideInactive(bool value) {
            this.GetFacilityModel().SetPinned(value);
        }

        private bool GetShowLabels() {
            return this.GetFacilityModel().IsSealed();
        }
        private void SetShowLabels(bool value) {
            this.GetFacilityModel().SetSealed(value);
        }

        private bool GetEnabledFlag() {
            return this.GetFacilityModel().IsEnabled();
        }
        private void SetEnabledFlag(bool value) {
            this.GetFacilityModel().SetEnabled(value);
        }

        /// <summary>
        /// Gets the floating point comparison mode.
        /// </summary>
        /// <value>The floating point comparison mode.</value>
        private Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode GetComparisonMode() {
            return this.GetFacilityModel().GetComparisonMode();
        }
        /// <summary>
        /// Sets the floating point comparison mode.
        /// </summary>
        private void SetComparisonMode(Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode mode) {
            this.GetFacilityModel().SetComparisonMode(mode);
            this.MarkDirty();
        }

        /// <summary>
        /// Gets the floating point comparison tolerance.
        /// </summary>
        private double GetTolerance() {
            return this.GetFacilityModel().GetComparisonTolerance();
        }
        /// <summary>
        /// Sets the floating point comparison tolerance.
        /// </summary>
        private void SetTolerance(double value) {
            // A negative tolerance is ignored without marking the model dirty; 0 is accepted.
            if (value >= 0) {
                this.GetFacilityModel().SetComparisonTolerance(value);
                this.MarkDirty();
            }
        }

        private bool IsExactComparison() {
            // True when the mode is anything but Exact; IsInexactComparison below computes the
            // same value.
            return this.GetFacilityModel().GetComparisonMode() != Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Exact;
        }

        /// <summary>
        /// Gets the floating point comparison limit.
        /// </summary>
        private double GetMinimumValue() {
            return this.GetFacilityModel().GetComparisonLimit();
        }
        /// <summary>
        /// Sets the floating point comparison limit.
        /// </summary>
        private void SetMinimumValue(double value) {
            // The same rule as the tolerance: negative limits are ignored, 0 is accepted.
            if (value >= 0) {
                this.GetFacilityModel().SetComparisonLimit(value);
                this.MarkDirty();
            }
        }

        private bool IsInexactComparison() {
            return this.GetFacilityModel().GetComparisonMode() != Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Exact;
        }

        private bool GetIsActive() {
            return this.GetFacilityModel().IsFrozen();
        }
        private void SetIsActive(bool value) {
            this.GetFacilityModel().SetFrozen(value);
        }

        private double GetValueE() {
            return this.GetSettings().GetValueE();
        }

        private void SetValueE(double value) {
            this.GetSettings().SetValueE(value);
            this.MarkDirty();
        }

        private bool IsNotTraced() {
            // True when interaction is turned off.
            return !this.GetInteractionEnabled();
        }

        /// <summary>
        /// The default icon of a model of the specified object class.
        /// </summary>
        private System.Drawing.Image GetIcon(global::Dorvetec.ObjectClass objectClass) {
            // The image comes from a new ObjectClassImages made by itemSelector on each call.
            return itemSelector(this.modelContext).GetImage(objectClass);
        }

        /// <summary>
        /// Finds the models of a project that have the name of the definition being read.
        /// </summary>
        private sealed class NameMatcher {
            /// <summary>
            /// The definition being read; MatchesName compares against its name as it is at the
            /// time of each call.
            /// </summary>
            public global::App.Facility.FacilityModel definition;

            /// <summary>
            /// Cached so the rename loop in ReadModel reuses one delegate across its checks.
            /// </summary>
            public System.Predicate<ExperimentRunner> predicate;

            public bool MatchesName(ExperimentRunner model) {
                // NameComparer decides equality, not ordinal string comparison.
                return global::Csv.NameComparer.AreEqual(model.Name, this.definition.Name);
            }
        }

        /// <summary>
        /// Finds the models of a project whose definition has the id being read.
        /// </summary>
        private sealed class IdMatcher {
            public System.Guid id;

            public bool MatchesId(ExperimentRunner model) {
                // Compares the ids of the facility models, not the runners themselves.
                return model.GetFacilityModel().GetModelId() == this.id;
            }
        }

        /// <summary>
        /// The writer and write context of one save of the model's settings.
        /// </summary>
        private sealed class XmlSettingsWriter {
            public System.Xml.XmlWriter writer;

            public global::Parsing.XmlWriteContext options;

            /// <summary>
            /// Writes one suppressed warning: its id and, when it was raised under an object, the
            /// path of instance names. XmlSettingsReader.ReadSuppressedWarning reads it back.
            /// </summary>
            public void WriteSection(global::App.Diagnostics.RuntimeWarning warning) {
                // The tag constant is shared with ReadSuppressedWarning, so writer and reader
                // match by name.
                this.writer.WriteStartElement(SuppressedWarningTag);
                global::Parsing.XmlHelper.WriteAttribute(this.writer, "Id", warning.Id);
                // ObjectPath is left out when empty, and the reader then files the warning under
                // the runner.
                if (!string.IsNullOrEmpty(warning.ObjectPath)) {
                    global::Parsing.XmlHelper.WriteAttribute(this.writer, "ObjectPath", warning.ObjectPath);
                }
                this.writer.WriteEndElement();
            }
        }

        private const string SuppressedWarningTag = "SuppressedWarning";

        /// <summary>
        /// Reads the Model element WriteXml writes: the options written as its attributes, then the
        /// children whose parts have readers (the selected reports, the target settings, the
        /// publish settings, the suppressed warnings, the experiments, the resource constraints and
        /// the plan's resource dependencies); any other child goes to the project's extra reader,
        /// and one that reader does not take is skipped.
        /// </summary>
        private sealed class XmlSettingsReader {
            public System.Xml.XmlReader reader;

            /// <summary>
            /// The runner whose setters receive every value read.
            /// </summary>
            public ExperimentRunner owner;

            public global::AddInContexts.LoadContext context;

            public AddInDataSource loader;

            public AddInDataSource.CustomReaderHandler resolver;

            /// <summary>
            /// Takes children no built-in reader handles; it may be null.
            /// </summary>
            public AddInDataSource.ExtraReaderDelegate extraReader;

            /// <summary>
            /// The options WriteXml writes as attributes of the Model element; an absent attribute
            /// leaves the option as it is.
            /// </summary>
            public void BindReaderSettings(System.Xml.XmlReader r) {
                // Each lambda forwards a value that was read to the owner's matching setter.
                global::Parsing.XmlHelper.ReadElement(r, "Trace", (bool value) => this.owner.SetTraceOn(value));
                global::Parsing.XmlHelper.ReadElement<TraceType>(r, "TypeOfTrace", value => this.owner.SetTraceType(value));
                global::Parsing.XmlHelper.ReadElement(r, "TraceResolveTableRow", (bool value) => this.owner.SetTraceResolveTableRow(value));
                global::Parsing.XmlHelper.ReadAttribute(r, "UseStepLevelTrace", (bool value) => this.owner.SetUseStepLevelTrace(value));
                global::Parsing.XmlHelper.ReadAttribute(r, "UseProcessLevelTrace", (bool value) => this.owner.SetUseProcessLevelTrace(value));
                global::Parsing.XmlHelper.ReadElement(r, "DisableTrace", (bool value) => this.owner.SetInteractionEnabled(value));
                global::Parsing.XmlHelper.ReadElement(r, "DisableProfile", (bool value) => this.owner.SetVerboseMode(value));
                global::Parsing.XmlHelper.ReadElement(r, "DisableWatch", (bool value) => this.owner.SetAutoRun(value));
                global::Parsing.XmlHelper.ReadAttribute(r, "EnableExternalBreakpoints", (bool value) => this.owner.EnableExternalBreakpoints = value);
                global::Parsing.XmlHelper.ReadAttribute(r, "Runnable", (bool value) => this.owner.SetEnabled(value));
            }

            /// <summary>
            /// Reads one child of the Model element; false for a child neither this reader nor the
            /// extra reader takes.
            /// </summary>
            public bool ReadSettingsElement(System.Xml.XmlReader r) {
                // Handlers are tried in this order and the first that takes the element returns
                // true.
                if (global::Parsing.XmlHelper.ReadElement(r, "SelectedReport", null, c => global::Parsing.XmlHelper.ReadContent(c, value => this.owner.interactiveDetail = value))) {
                    return true;
                }
                if (global::Parsing.XmlHelper.ReadElement(r, "SelectedOperationalPlanningReport",
                        a => global::Parsing.XmlHelper.ReadAttribute(a, "Classification", (string value) => this.owner.resourceUsage = value),
                        c => global::Parsing.XmlHelper.ReadContent(c, value => this.owner.resourceDispatchList = value))) {
                    return true;
                }
                // RunSetup goes to the settings' own ReadXml.
                if (global::Parsing.XmlHelper.ReadElement(r, "RunSetup", this.owner.GetSettings().ReadXml, null)) {
                    return true;
                }
                if (global::Parsing.XmlHelper.ReadElement(r, "TargetSettings", this.ReadTargetSettings, null)) {
                    return true;
                }
                if (global::Parsing.XmlHelper.ReadElement(r, "PublishResultsSettings", this.ReadPublishSettings, null)) {
                    return true;
                }
                if (global::Parsing.XmlHelper.ReadElement(r, "SuppressedWarnings", null, this.ReadSuppressedWarning)) {
                    return true;
                }
                // An experiment counts as read when LoadExperiment returns a non-null result.
                if (global::Parsing.XmlHelper.ReadElement(r, "Experiments", null, c => global::App.Experimentation.Experiment2.LoadExperiment(c, this.context, this.owner, this.resolver) != null)) {
                    return true;
                }
                // ResourceConstraints checks its own element name and reports whether it took the
                // element.
                if (this.owner.ResourceConstraints().ReadXml(r, this.context)) {
                    return true;
                }
                // Children of PlanResourceConstraints go to the entity layers' reader.
                if (global::Parsing.XmlHelper.ReadElement(r, "PlanResourceConstraints", null, c => this.owner.GetEntityLayers().ReadXml(c, this.context))) {
                    return true;
                }
                // Remaining children go to extraReader; without one the result is false.
                return this.extraReader != null && this.extraReader(this.owner, r, this.context);
            }

            private void ReadTargetSettings(System.Xml.XmlReader r) {
                global::Parsing.XmlHelper.ReadElement(r, "HighRiskThreshold", (int value) => this.owner.SetHighRiskThreshold(value));
                global::Parsing.XmlHelper.ReadElement(r, "MediumRiskThreshold", (int value) => this.owner.SetMediumRiskThreshold(value));
                global::Parsing.XmlHelper.ReadAttribute(r, "HighRiskColor", (System.Drawing.Color value) => this.owner.SetPrimaryColor(value));
                global::Parsing.XmlHelper.ReadAttribute(r, "MediumRiskColor", (System.Drawing.Color value) => this.owner.SetSecondaryColor(value));
                global::Parsing.XmlHelper.ReadAttribute(r, "LowRiskColor", (System.Drawing.Color value) => this.owner.SetAccentColor(value));
            }

            private void ReadPublishSettings(System.Xml.XmlReader r) {
                global::Parsing.XmlHelper.ReadAttribute(r, "Url", (string value) => this.owner.SetPublishUrl(value));
                global::Parsing.XmlHelper.ReadAttribute(r, "Name", (string value) => this.owner.SetPublishName(value));
                global::Parsing.XmlHelper.ReadAttribute(r, "Description", (string value) => this.owner.SetPublishDescription(value));
            }

            /// <summary>
            /// A warning written by XmlSettingsWriter.WriteSection. One whose outermost instance
            /// names an object of the model goes back to that object, any other to the runner's
            /// own list, as AddItem keeps them (without marking the model changed, as loading
            /// changes nothing).
            /// </summary>
            private bool ReadSuppressedWarning(System.Xml.XmlReader r) {
                string id = null;
                string objectPath = null;
                // Any element other than a SuppressedWarning returns false, so the caller can move
                // on.
                if (!global::Parsing.XmlHelper.ReadElement(r, SuppressedWarningTag, a => {
                        global::Parsing.XmlHelper.ReadAttribute(a, "Id", (string value) => id = value);
                        global::Parsing.XmlHelper.ReadAttribute(a, "ObjectPath", (string value) => objectPath = value);
                    }, null)) {
                    return false;
                }
                global::App.Diagnostics.RuntimeWarning warning = new global::App.Diagnostics.RuntimeWarning(id);
                if (!string.IsNullOrEmpty(objectPath)) {
                    // A path such as "Line.Station.Server" has its names passed to warning.A
                    // last-first: Server, Station, Line.
                    string[] names = objectPath.Split('.');
                    for (int i = names.Length - 1; i >= 0; i--) {
                        warning.A(names[i]);
                    }
                }
                global::App.Facility.AttachedObjectType element = null;
                // Elements are compared to the object name by ordinal equality, and the first
                // match wins.
                if (warning.GetObjectName() != null) {
                    foreach (global::App.Facility.AttachedObjectType candidate in this.owner.GetFacility().GetElements()) {
                        if (candidate.Name == warning.GetObjectName()) {
                            element = candidate;
                            break;
                        }
                    }
                }
                if (element != null) {
                    element.AddRuntimeWarning(warning);
                } else {
                    // The list is created on the first warning that finds no element.
                    if (this.owner.pendingItems == null) {
                        this.owner.pendingItems = new System.Collections.Generic.List<global::App.Diagnostics.RuntimeWarning>();
                    }
                    this.owner.pendingItems.Add(warning);
                }
                return true;
            }
        }

        /// <summary>
        /// The delegates the model's property items share.
        /// </summary>
        private sealed class DelegateCache {
            /// <summary>
            /// The single shared instance that itemSelector and the property items bind to.
            /// </summary>
            public static readonly DelegateCache Instance = new DelegateCache();

            // The setters of read-only items: the grid never changes these values.
            internal void IgnoreName(string value) {
            }

            internal void IgnoreLabel(string value) {
            }

            internal void IgnoreClass(global::Dorvetec.ObjectClass value) {
            }

            internal void IgnoreText(string value) {
            }

            internal void IgnoreCount(int value) {
            }

            /// <summary>
            /// A replication limit may not be negative; 0 lets the program choose it.
            /// </summary>
            internal bool ValidateCount(int newValue, ref string invalidityExplanation) {
                // invalidityExplanation is never set; 0 and any positive value pass.
                return newValue >= 0;
            }

            internal ObjectClassImages CreateImages(global::AgentStatistics.ModelContext context) {
                return new ObjectClassImages();
            }

            /// <summary>
            /// An import script that runs with every run (its run frequency is Always, the scripts
            /// the run-time imports read), so the run starts the model's Python host.
            /// </summary>
            internal bool HasNoRunFrequency(global::App.Experimentation.ImportScriptItem item) {
                return item.GetRunFrequency() == global::Dorvetec.DorvetecEnums.RunFrequency.Always;
            }

            /// <summary>
            /// A scripted step with items: some step of the model's processes is an instance of it,
            /// so its script runs during the run.
            /// </summary>
            internal bool HasItems(global::App.Inventory.ScriptedStep step) {
                // Each step instance's definition is compared with this step by reference, through
                // the cast to object; a step without ParentObjDef gives false.
                return step.ParentObjDef != null && global::System.Linq.Enumerable.Any(step.ParentObjDef.Experiments2, process => global::System.Linq.Enumerable.Any(process.Steps(), instance => (object)instance.definition == step));
            }
        }
    }
}
