using ChangeKind = AgentPopulations.ChangeKind;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using AddInContexts;
using AgentPopulations;
using AgentStatistics;
using App.Adapters;
using App.Model;
using App.Model2;
using App.ModelHelper;
using Containers;
using Parsing;
using Presentation;
using PropertyGrid;
using ValueProviders;

namespace Displays
{
    /// <summary>
    /// Reusable path decoration: cross-section extrusions plus groups of objects repeated along the
    /// path. Any change to either list drops the cached thumbnails and the unique ID, and raises
    /// Changed.
    /// </summary>
    sealed class PathDecorator : ILibraryItem, INotifyPropertyChanged, IGridObject, Dorvetec.IItemDescriptor, IDisposable
    {
        public const string ElementName = "PathDecorator";
        public const string ReferenceElementName = "PathDecoratorRef";
        private const string X_PATH_DECORATOR_STORE_ROOT = "PathDecoratorStore";
        private const string STORE_XML_NAMESPACE = "http://www.vendor.example/projects/v1";

        private readonly RepeatPartList m_RepeatParts;
        private string m_Name;
        private string m_Description;
        private Dictionary<Size, Image> m_Thumbnails;
        private NotifyingBindingList<Extrusion> m_Extrusions = new NotifyingBindingList<Extrusion>();
        private Guid m_UniqueId = Guid.Empty;

        #region Constructors
        /// <summary>
        /// Constructs the decorator.
        /// </summary>
        /// <param name="context">the context.</param>
        public PathDecorator(ModelContext context)
        {
            m_Name = "Decorator";
            m_RepeatParts = new RepeatPartList(context);

            m_UniqueId = Guid.NewGuid();
            hookupEventHandling();
        }

        #endregion

        #region Event Handling

        private void hookupEventHandling()
        {
            m_Extrusions.ListChanged += RepeatParts_ListChanged;
            m_RepeatParts.ListChanged += RepeatParts_ListChanged;
        }

        private void unhookEventHandling()
        {
            m_Extrusions.ListChanged -= RepeatParts_ListChanged;
            m_RepeatParts.ListChanged -= RepeatParts_ListChanged;       
        }

        private void RepeatParts_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            // The cache stays null until the first thumbnail request, so a change before that has
            // nothing to clear.
            if (m_Thumbnails != null)
            {
                m_Thumbnails.Clear();
            }

            // An edited decorator no longer matches what was saved under its old ID. Clearing the
            // ID makes UniqueID hand out a fresh one the next time it is read.
            m_UniqueId = Guid.Empty;
            TriggerChange();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the list of extrusions that make up the path.
        /// </summary>
        public NotifyingBindingList<Extrusion> GetExtrusions()
        {
            return m_Extrusions;
        }

        /// <summary>
        /// Gets the maximum Y value of the extrusions.
        /// </summary>
        public double MaxHeight()
        {
            // Starts at 0, so a decorator with nothing in it, or lying entirely below zero,
            // reports a height of 0.
            var result = 0.0;
            foreach (Extrusion extrusion in m_Extrusions)
            {
                foreach (Extrusion.Surface2 segment in extrusion.GetSurfaces())
                {
                    foreach (PointF point in segment)
                    {
                        result = Math.Max(result, point.Y);
                    }
                }
            }

            // Also search the repeats for the actual model size.
            foreach (RepeatPart repeatPart in m_RepeatParts)
            {
                foreach (IDisplayContainer modelObj in repeatPart.GetContext().GetObjects())
                {
                    // Repeated objects are measured in model space, where Y is the height above
                    // the path.
                    result = Math.Max(result, modelObj.BoundingBox.Maximum.y);
                }
            }

            return result;
        }

        public double MaxWidth()
        {
            // Starts at 0, so a decorator with no points or objects reports a width of 0.
            var result = 0.0;
            foreach (Extrusion extrusion in m_Extrusions)
            {
                foreach (Extrusion.Surface2 segment in extrusion.GetSurfaces())
                {
                    foreach (PointF point in segment)
                    {
                        // Uses the distance from the path centreline on either side, which is why
                        // the result is doubled at the end.
                        result = Math.Max(result, Math.Abs(point.X));
                    }
                }
            }

            // Also search the repeats for the actual model size.
            foreach (RepeatPart repeatPart in m_RepeatParts)
            {
                foreach (IDisplayContainer modelObj in repeatPart.GetContext().GetObjects())
                {
                    // For repeated objects the sideways axis is Z. Both ends of the bounding box
                    // are checked because an object may sit on either side of the path.
                    result = Math.Max(result, Math.Abs(modelObj.BoundingBox.Maximum.z));
                    result = Math.Max(result, Math.Abs(modelObj.BoundingBox.Minimum.z));
                }
            }

            // The widest half-extent mirrored across the centreline. For example, a point at X =
            // -1.5 gives a width of 3.
            return result * 2;
        }

        /// <summary>
        /// Passes the symbols referenced by each object in the repeat parts to the action.
        /// </summary>
        /// <param name="action"></param>
        public void ForEachReferencedSymbol(Action<SymbolDefinition> action)
        {
            // A null action is ignored rather than raising an error.
            if (action != null)
            {
                foreach (RepeatPart repeatPart in m_RepeatParts)
                {
                    foreach (IDisplayContainer entity in repeatPart.GetContext().GetObjects())
                    {
                        // Only objects that can visit their references add symbols. Other objects
                        // are skipped.
                        if (entity is IReferenceVisitor multiTypeObject)
                        {
                            multiTypeObject.ForEachReferencedSymbol(action);
                        }
                    }
                }
            }
        }

        #endregion

        #region Repeat Parts

        /// <summary>
        /// Gets the list of repeat part extrusions.
        /// </summary>
        public RepeatPartList GetRepeatParts()
        {
            return m_RepeatParts;
        }

        #endregion
        #region Name and Description

        /// <summary>
        /// Gets or sets the name of the decorator.
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
                NotifyPropertyChanged("Name");
                TriggerChange();
            }
        }

        /// <summary>
        /// Gets or sets the description of the decorator. This value may be null.
        /// </summary>
        public string Description
        {
            get
            {
                return m_Description;
            }
            set
            {
                m_Description = value;
                NotifyPropertyChanged("Description");
            }
        }

        #endregion

        #region Thumbnails

        /// <summary>  
        /// Gets or creates a thumbnail image for the decorator.  
        /// </summary>  
        /// <param name="aContext">The context.</param>  
        /// <param name="aWidth">The width.</param>  
        /// <param name="aHeight">The height.</param>  
        /// <returns>The thumbnail image or null if an image cannot be created.</returns>  
        public Image GetOrCreateThumbnail(IHostProvider aContext, int aWidth, int aHeight)
        {
            // The cache is created lazily and keyed by the exact requested size, so 64x64 and
            // 64x48 are stored as separate entries.
            if (m_Thumbnails == null)
            {
                m_Thumbnails = new System.Collections.Generic.Dictionary<Size, Image>();
            }

            var thumbnailSize = new Size(aWidth, aHeight);
            Image image = null;
            if (!m_Thumbnails.TryGetValue(thumbnailSize, out image))
            {
                // first we will try to re-use an existing large thumbnail  
                // if none exist, then we will have to render one ourselves.  
                var largestImage = GetLargestImage();
                // Scaling is only ever done down from a strictly wider image. An equal or smaller
                // width falls through to a fresh render.
                if (largestImage != null && largestImage.Width > aWidth)
                {
                    // we have an acceptable large thumbnail, so let's use it  
                    image = largestImage.GetThumbnailImage(aWidth, aHeight, null, IntPtr.Zero);
                    // The scaled copy is cached, so later requests at this size skip both the
                    // scaling and the render.
                    m_Thumbnails[thumbnailSize] = image;
                }
                else
                {
                    // otherwise, create a new thumbnail  
                    if (aContext != null)
                    {
                        // create an instance of this decorator so that we can generate an image  
                        using (var instance = new PathInstance(this, false))
                        {
                            // Lays out a straight preview segment 7.5 units long, centred on the
                            // origin along X.
                            instance.ShowPath(new AldaLix.Vector3[] { new AldaLix.Vector3(-3.75, 0, 0), new AldaLix.Vector3(3.75, 0, 0) });
                            // A failed render is traced rather than thrown, so a broken decorator
                            // just shows no thumbnail.
                            try
                            {
                                image = instance.GenerateImage(aContext, aWidth, aHeight);
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.TraceError("Exception creating thumbnail for path decorator. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
                            }

                            // A failed render is not cached, so the next request tries again.
                            if (image != null)
                            {
                                m_Thumbnails[thumbnailSize] = image;
                            }
                        }
                    }
                }
            }

            return image;
        }

        /// <summary>  
        /// Gets the largest image.  
        /// </summary>  
        /// <returns>The largest image that we've generated for this path</returns>  
        private Image GetLargestImage()
        {
            Image result = null;

            if (m_Thumbnails != null)
            {
                // Starting at -1 means any cached entry is accepted, even one of width 0. On equal
                // widths the first entry found is kept.
                var maximumWidth = -1;
                foreach (var item in m_Thumbnails)
                {
                    if (item.Key.Width > maximumWidth)
                    {
                        result = item.Value;
                        maximumWidth = item.Key.Width;
                    }
                }
            }

            return result;
        }

        #endregion
        #region Modified event

        /// <summary>
        /// Raised when this decorator changes.
        /// </summary>
        public event Action<ILibraryItem> Changed;

        private void TriggerChange()
        {
            // Raised by Name changes and list changes. Description changes only raise
            // PropertyChanged.
            Changed?.Invoke(this);
        }

        #endregion

        #region PropertyGridObject Interface

        /// <summary>
        /// Gets the property interface object.
        /// </summary>
        public IGridObject PropertyGridObject
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Raised when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies that a property changed.
        /// </summary>
        /// <param name="aPropName">The name of the property.</param>
        private void NotifyPropertyChanged(string aPropName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(aPropName));
            }
        }

        #endregion

        #region UniqueID

        private void ensureUniqueIdAssigned()
        {
            // Guid.Empty stands for "no ID assigned". The constructor sets an ID and list changes
            // clear it, so it is assigned lazily here.
            if (m_UniqueId == Guid.Empty)
            {
                m_UniqueId = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Reading this property can assign a new ID. It therefore changes identity after any edit
        /// to the lists.
        /// </summary>
        public Guid UniqueID
        {
            get
            {
                ensureUniqueIdAssigned();
                return m_UniqueId;
            }
        }

        #endregion

        #region IPropertyGridObject Interface

        /// <summary>
        /// Gets the class name to display at the top of the property grid.
        /// </summary>
        /// <returns>The class name.</returns>
        public string GetGridObjectClassName()
        {
            return BitmapFactory.GetPathDecoratorClassName();
        }

        /// <summary>
        /// Gets the description to display at the top of the property grid.
        /// </summary>
        /// <returns>The class description.</returns>
        public string GetGridObjectDescription()
        {
            return BitmapFactory.GetPathDecoratorClassSummary();
        }

        /// <summary>
        /// Gets the instance name to display at the top of the property grid.
        /// </summary>
        /// <returns>The instance name.</returns>
        public string GetGridObjectInstanceName()
        {
            return Name;
        }

        /// <summary>
        /// Gets the objects properties.
        /// </summary>
        /// <param name="aList">The existing property item list.</param>
        /// <param name="aContext">The context.</param>
        /// <returns></returns>
        public GridItemList GetGridPropertyItemList(GridItemList aList, PropertyGridContext aContext)
        {
            // name
            var nameOwner = aList.AddDefaultOwner(ResourceStrings.GetGeneralCategory());
            // Only Name is offered in the grid. Edits go through setName, which raises both
            // PropertyChanged and Changed.
            aList.Add(new PropertyGridItem(BitmapFactory.GetPathDecoratorNameLabel(), nameOwner, Name, Name, Dorvetec.PropertyGridFeel.none, BitmapFactory.GetPathDecoratorNameSummary(),
                new GridPropertyBase<string>(getName, setName, null, null, null, null, null, null, null)));

            return aList;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Determines if this decorator references the specified symbol.
        /// </summary>
        /// <param name="aSymbol">The symbol to check.</param>
        /// <returns></returns>
        public bool ReferencesSymbol(SymbolDefinition aSymbol)
        {
            // Visit all objects in all repeat parts and check their referenced symbols.
            foreach (RepeatPart repeatPart in m_RepeatParts)
            {
                foreach (IDisplayContainer modelObject in repeatPart.GetContext().GetObjects())
                {
                    if (modelObject is IReferenceVisitor multiTypeModelObject)
                    {
                        // The visitor callback cannot return early, so the result is gathered in a
                        // flag and checked once the visit ends.
                        var hasReference = false;

                        multiTypeModelObject.ForEachReferencedSymbol(symbol =>
                        {
                            if (symbol.ReferencesSymbol(aSymbol))
                            {
                                hasReference = true;
                            }
                        });
                        if (hasReference)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if this decorator references the specified path decorator.
        /// The one it searches for could itself be looking for the one we're checking.
        /// </summary>
        /// <param name="pathDecorator">The path decorator to check.</param>
        /// <returns>True if this path decorator references the one specified, either directly or indirectly.</returns>
        public bool ReferencesDecorator(PathDecorator pathDecorator)
        {
            // Uses reference equality. A decorator counts as referencing itself, which lets
            // callers spot cycles before nesting one decorator in another.
            if (this == pathDecorator)
            {
                return true;
            }

            // Check our references to the other in our own objects.
            foreach (RepeatPart repeatPart in m_RepeatParts)
            {
                foreach (IDisplayContainer modelObject in repeatPart.GetContext().GetObjects())
                {
                    if (modelObject is IReferenceVisitor dorvetecObject)
                    {
                        var hasDecorator = false;

                        // Recurses into each nested decorator, so an indirect chain A to B to C
                        // counts as A referencing C. If a cycle exists that does not contain the
                        // decorator being searched for, the recursion never ends.
                        dorvetecObject.ForEachReferencedPathDecorator(decorator =>
                        {
                            if (decorator.ReferencesDecorator(pathDecorator))
                            {
                                hasDecorator = true;
                            }
                        });
                        if (hasDecorator)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        #endregion
        #region Name

        public object Item => this;

        #endregion
        #region Group

        public string Group => null;

        public int GroupImportance => 0;

        #endregion
        #region DisplayName

        public string DisplayName => Name;

        #endregion
        #region ObjectType

        public string ObjectType => null;

        #endregion
        #region Category

        public string Category => null;

        #endregion
        #region IconIndex

        public int IconIndex => -1;

        #endregion
        #region StateIconIndex

        public int StateIconIndex => -1;

        #endregion
        #region Summary

        public string Summary => null;

        #endregion
        #region Icon

        public Image Icon
        {
            get
            {
                // Returns whichever entry the dictionary yields first, not the largest image. It
                // is null until a thumbnail has been made or loaded.
                if (m_Thumbnails != null && m_Thumbnails.Count > 0)
                {
                    var first = m_Thumbnails.First();
                    return first.Value;
                }

                return null;
            }
        }
        #endregion

        #region Name

        public void Rename(string newName)
        {
            Name = newName;
        }

        /// <summary>
        /// Determines whether we can rename to the specified name.
        /// </summary>
        /// <param name="newName">The new name.</param>
        /// <param name="errorDescription">The error message if we cannot change to the specified name.</param>
        /// <returns>True if the item can be renamed, false otherwise.</returns>
        public bool CanRenameTo(string newName, ref string errorDescription)
        {
            // Any name is accepted, including duplicates. Names are not used as keys; UniqueID is.
            return true;
        }

        #endregion

        #region Serialization

        /// <summary>  
        /// Serializes this decorator to the specified writer.  
        /// </summary>  
        /// <param name="aWriter">The writer.</param>  
        /// <param name="aSaveContext">The save context.</param>  
        public void WriteXml(System.Xml.XmlWriter aWriter, ModelWriter aSaveContext)
        {
            aWriter.WriteStartElement(ElementName);
            // Serialize the name, it can never be null.  
            XmlHelper.WriteNonNullAttribute(aWriter, "Name", Name);

            // We may not always have a description.  
            if (!string.IsNullOrEmpty(Description))
            {
                XmlHelper.WriteNonNullAttribute(aWriter, "Description", Description);
            }

            // Serialize the unique ID.  
            XmlHelper.WriteNonNullAttribute(aWriter, "Id", UniqueID.ToString());

            // Save the repeating parts, if the container has at least one.  
            if (GetRepeatParts() != null && GetRepeatParts().Count > 0)
            {
                aWriter.WriteStartElement("RepeatParts");
                foreach (RepeatPart repeatPart in GetRepeatParts())
                {
                    repeatPart.WriteXml(aWriter, aSaveContext);
                }

                aWriter.WriteEndElement();
            }

            // Save the extrusions, if the container has at least one.  
            if (GetExtrusions() != null && GetExtrusions().Count > 0)
            {
                aWriter.WriteStartElement("Extrusions");
                foreach (Extrusion extrusion in GetExtrusions())
                {
                    extrusion.WriteXml(aWriter, aSaveContext);
                }

                aWriter.WriteEndElement();
            }

            // Save the thumbnail.  
            if (m_Thumbnails != null && m_Thumbnails.Count > 0)
            {
                aWriter.WriteStartElement("Thumbnail");
                // Only the largest cached thumbnail is persisted. It is stored under a name
                // derived from the decorator name.
                Image someThumbnail = GetLargestImage();
                XmlHelper.WriteGZippedImage(aWriter, aSaveContext, null, someThumbnail, string.Format("Thumbnails\\{0}", Name), ".png");
                aWriter.WriteEndElement();
            }

            aWriter.WriteEndElement();
        }

        /// <summary>
        /// Releases the rendering formations of the repeat parts. It does not detach event
        /// handlers; Detach does that.
        /// </summary>
        public void Dispose()
        {
            if (m_RepeatParts != null)
            {
                foreach (RepeatPart repeatPart in m_RepeatParts)
                {
                    repeatPart.Dispose();
                }
            }
        }
        #endregion
        #region Deserialize

        /// <summary>
        /// Lets a caller stop list changes from clearing thumbnails and the ID, for example during
        /// bulk edits. Attach must be paired with it, or handlers are added twice.
        /// </summary>
        public void Detach() {
            unhookEventHandling();
        }

        public void Attach() {
            hookupEventHandling();
        }

        /// <summary>
        /// Gets whether the decorator already has repeat parts or extrusions.
        /// </summary>
        private bool HasContent => GetRepeatParts().Count > 0 || GetExtrusions().Count > 0;

        /// <summary>  
        /// Deserializes the decorator from the specified context.  
        /// </summary>  
        /// <param name="aReader">The reader.</param>  
        /// <param name="aLoadContext">The load context.</param>  
        private bool Deserialize(System.Xml.XmlReader aReader, ModelReader aLoadContext)
        {
            bool lReadSuccess;

            // An already populated decorator is kept and its element is skipped, so loading twice
            // does not duplicate parts.
            if (HasContent)
            {
                // Already populated, so skip the element.
                aReader.Skip();
                lReadSuccess = true;
            }
            else
            {
                string lFileUniqueId = null;
                System.Drawing.Image lImage = null;

                // Read the element root  
                lReadSuccess = XmlHelper.ReadElement(aReader, ElementName, delegate (System.Xml.XmlReader aAttributeReader)
                {
                    // Read the name attribute.  
                    var lNameFromFile = aReader.GetAttribute("Name");
                    // A missing or empty name keeps the default "Decorator" from the constructor.
                    if (!string.IsNullOrEmpty(lNameFromFile))
                    {
                        Name = lNameFromFile;
                    }

                    // Read the description attribute.  
                    var lDescriptionFromFile = aReader.GetAttribute("Description");
                    if (!string.IsNullOrEmpty(lDescriptionFromFile))
                    {
                        Description = lDescriptionFromFile;
                    }

                    // Grab the unique ID, if there is one
                    lFileUniqueId = aReader.GetAttribute("Id");
                }, delegate (System.Xml.XmlReader aChildReader)
                {
                    // If we are loading repeat parts, then store those.                 
                    if (XmlHelper.ReadElement(aChildReader, "RepeatParts", null, delegate (System.Xml.XmlReader aPartReader)
                    {
                        // Each part is appended to this decorator's list as it is read. Every
                        // append fires ListChanged, which clears the ID and the thumbnails; this
                        // is why both are restored only after the read.
                        return RepeatPart.ReadRepeatPart(aPartReader, aLoadContext, this) != null;
                    }))
                    {
                        return true;
                    }

                    // If we are loading extrusions then store those.  
                    if (XmlHelper.ReadElement(aChildReader, "Extrusions", null, delegate (System.Xml.XmlReader aExtrusionReader)
                    {
                        return Extrusion.ReadExtrusion(aExtrusionReader, aLoadContext, this) != null;
                    }))
                    {
                        return true;
                    }

                    // If we are loading a thumbnail, then store it.  
                    if (XmlHelper.ReadElement(aChildReader, "Thumbnail", null, delegate (System.Xml.XmlReader aThumbnailReader)
                    {
                        // We always only expect one type of subelement. The thumbnail.  
                        byte[] lBytes;
                        return XmlHelper.ReadGZippedImage(aThumbnailReader, aLoadContext, out lBytes, delegate (System.Drawing.Image aImage)
                        {
                            lImage = aImage;
                        });
                    }))
                    {
                        return true;
                    }

                    // We failed in reading all the elements we might see.  
                    return false;
                });

                // If we have saved the uniqueId for this path
                if (!string.IsNullOrEmpty(lFileUniqueId))
                {
                    // Throws FormatException when the Id attribute is not a valid GUID.
                    m_UniqueId = new Guid(lFileUniqueId);
                }

                if (lImage != null)
                {
                    // Place the thumbnail into the thumbnail collection and clear out any round trip
                    // thumbnails we may have generated while loading the extrusions and repeating parts.  
                    m_Thumbnails = new System.Collections.Generic.Dictionary<Size, Image>();
                    m_Thumbnails[lImage.Size] = lImage;
                }
            }

            // Return the read success to the caller.  
            return lReadSuccess;
        }

        public static PathDecorator FromXml(System.Xml.XmlReader aReader, ModelReader aLoadContext)
        {
            // Make sure it's our element.  
            if (aReader.Name == ElementName)
            {
                // Create the decorator to deserialize into.  
                var result = new PathDecorator(aLoadContext.GetContext());

                // Deserialize, this will fail if it can't read its own root.  
                result.Deserialize(aReader, aLoadContext);

                // Return the deserialized value to the caller.  
                return result;
            }

            // This decorator family did not deserialize anything.  
            return null;
        }

        /// <summary>
        /// Serializes a reference to another PathDecorator element.
        /// </summary>
        /// <param name="aWriter">The writer.</param>
        /// <param name="aSaveContext">The save context.</param>
        public void WriteReference(System.Xml.XmlWriter aWriter, ModelWriter aSaveContext)
        {
            aWriter.WriteStartElement(ReferenceElementName);
            XmlHelper.WriteNonNullAttribute(aWriter, "Id", UniqueID.ToString());
            aWriter.WriteEndElement();

            // We have to make sure our guys have been put into the cache.
            if (aSaveContext.PathDecorators.Find(isValueEqual) == null)
            {
                aSaveContext.PathDecorators.Add(this);
            }
        }

        public static bool ReadReference(System.Xml.XmlReader aReader, ModelReader aLoadContext, System.Action<PathDecorator> aCallback)
        {
            PathDecorator result = null;

            var readSucceeded = XmlHelper.ReadElement(aReader, ReferenceElementName, delegate (System.Xml.XmlReader aRefReader)
            {
                var uniqueId = aRefReader.GetAttribute("Id");
                // A missing Id attribute makes the Guid constructor throw.
                var guidForDecorator = new Guid(uniqueId);

                // Find the cached decorator.
                result = aLoadContext.FindPathDecorator(guidForDecorator);
            }, null);

            // Check to see if we found anything and send it to the callback.
            if (result != null)
            {
                aCallback(result);
            }

            return readSucceeded;
        }

        /// <summary>
        /// Serializes this decorator to the specified stream.
        /// </summary>
        /// <param name="aStream">The stream.</param>
        /// <param name="aSaveContext">The container factory.</param>
        public void Save(System.IO.Stream aStream, IContainerFactory aSaveContext)
        {
            // Writes an unsigned package. The XML goes into the main stream and images go into the
            // package's stream store.
            using (var lContainer = aSaveContext.OpenContainerForWrite(aStream, ContainerSigningMode.Unsigned))
            {
                using (var lMainStream = lContainer.OpenMainStream())
                {
                    using (var lStreamWriter = new StreamWriter(lMainStream))
                    {
                        using (var lXmlWriter = System.Xml.XmlWriter.Create(lStreamWriter, XmlSettings.DocumentWriterSettings))
                        {
                            var saveContext = new ModelWriter();
                            saveContext.SetStreamStore(lContainer.StreamStore);

                            lXmlWriter.WriteStartDocument();
                            // The namespaced store root wraps the decorator. Load expects this
                            // same root name.
                            lXmlWriter.WriteStartElement(X_PATH_DECORATOR_STORE_ROOT, STORE_XML_NAMESPACE);
                            // BeginDocument and EndDocument surround WriteXml so that the context
                            // can write what the decorator records while it is written.
                            saveContext.BeginDocument(lXmlWriter);

                            WriteXml(lXmlWriter, saveContext);

                            saveContext.EndDocument(lXmlWriter);
                            lXmlWriter.WriteEndElement();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes from the specified stream and current package and model contexts.
        /// </summary>
        /// <param name="aStream">The stream.</param>
        /// <param name="aSaveContext">The container factory.</param>
        /// <param name="aModelContext">The model context.</param>
        /// <returns>True if the Path Decorator was loaded successfully, false otherwise.</returns>
        public bool Load(System.IO.Stream aStream, IContainerFactory aSaveContext, ModelContext aModelContext)
        {
            // The main stream is read twice, so it must support seeking.
            using (var lContainer = aSaveContext.OpenContainerForRead(aStream))
            {
                using (var lMainStream = lContainer.OpenMainStream())
                {
                    // We make a pass to read our context first.
                    var lLoadContext = new ModelReader(aModelContext);
                    lLoadContext.BeginLoadDocument(lContainer.StreamStore);

                    // We need the stream reader for both passes.
                    var streamReader = new StreamReader(lMainStream);
                    {
                        // First we read in the load context.
                        using (var lContextReader = System.Xml.XmlReader.Create(streamReader, XmlSettings.ReaderSettings))
                        {
                            // Read in the the load context.
                            lContextReader.MoveToContent();
                            // The first pass fills the load context, so references can be resolved
                            // before the decorator itself is read.
                            lLoadContext.LoadFromReader(lContextReader);
                        }

                        // Move back to the start of the stream so we can read it again.
                        lMainStream.Position = 0;
                        streamReader = new StreamReader(lMainStream);
                    }

                    // Now, with the load context ready, we deserialize. Dispose the reader when done.
                    using (var lXmlReader = System.Xml.XmlReader.Create(streamReader, XmlSettings.ReaderSettings))
                    {
                        lXmlReader.MoveToContent();
                        var readSuccess = XmlHelper.ReadElement(lXmlReader, X_PATH_DECORATOR_STORE_ROOT, lLoadContext.ReadDocumentAttributes, delegate (System.Xml.XmlReader aReader)
                        {
                            // Deserialize is the real work.
                            return Deserialize(lXmlReader, lLoadContext);
                        });

                        // Return tha value to the caller. True on success, false on failure.
                        return readSuccess;
                    }
                }
            }
        }

        #endregion

        #region Private methods
        private string getName()
        {
            return Name;
        }
        private void setName(string newValue)
        {
            Name = newValue;
        }

        /// <summary>
        /// Compares against the raw field, so a decorator whose ID was just cleared matches nothing
        /// until its ID is read again.
        /// </summary>
        private bool isValueEqual(PathDecorator aDecorator)
        {
            return aDecorator.UniqueID == m_UniqueId;
        }
        #endregion

        #region Repeat Part

        /// <summary>
        /// A group of objects repeated along the path.
        /// </summary>
        public sealed class RepeatPart : INotifyPropertyChanged, IGridObject, Dorvetec.IItemDescriptor, IDisposable
        {
            /// <summary>
            /// Spacing is clamped to the range 0.1 to 100. New parts start at the maximum.
            /// </summary>
            public const float MaxSpacing = 100f;
            private const string RepeatPartElementName = "RepeatPart";

            private GraphicsContainer m_Context;
            private float m_Spacing;
            private IStaticFormation m_Formation;
            private PropertyChangedEventHandler m_InternalChanged;
            private Dictionary<IDisplayContainer, IDrawingElement> m_DisplayMap = new Dictionary<IDisplayContainer, IDrawingElement>();
            private List<IDisplayInstance> m_Displays = new List<IDisplayInstance>();
            private bool m_NotifyEnabled = true;

            public RepeatPart(ModelContext context)
            {
                m_Context = new GraphicsContainer(null, context);
                ((ChangeKind)m_Context).AddChangedHandler(Context_Changed);
                // Called in the constructor, before any handler can be subscribed, so it raises
                // nothing outward.
                SetSpacing(MaxSpacing);
            }

            public GraphicsContainer GetContext()
            {
                return m_Context;
            }

            /// <summary>The graphics of the repeat part, as a symbol's graph is read.</summary>
            public GraphicsContainer GetGraph() => GetContext();

            /// <summary>
            /// Any change to the contained objects makes the built formation stale. It is dropped
            /// and rebuilt on the next CreateFormation call.
            /// </summary>
            private void Context_Changed(object sender, ChangeKind.ChangedEventArgs e)
            {
                if (m_Formation != null)
                {
                    m_Formation.Dispose();
                }

                m_Formation = null;
                NotifyPropertyChanged("Context");
            }

            public float GetSpacing()
            {
                return m_Spacing;
            }

            public void SetSpacing(float value)
            {
                // Clamps the value. For example, 250 gives 100 and 0 gives 0.1.
                m_Spacing = Math.Max(0.1f, Math.Min(MaxSpacing, value));
                NotifyPropertyChanged("SpaceBetween");
            }

            public string Name => "Repeat Part";

            public string Description => string.Format("{0} Objects", m_Context.GetObjects().Count);

            internal void ReleaseFormation()
            {
                if (m_Formation != null)
                {
                    m_Formation.Dispose();
                    m_Formation = null;
                }
            }

            public IEnumerable<IDisplayInstance> GetDisplays()
            {
                return m_Displays;
            }

            /// <summary>
            /// Builds the formation only once per scene. When there is no scene or a formation
            /// already exists, it returns what exists, which may be null.
            /// </summary>
            internal IStaticFormation CreateFormation(IModelScene scene)
            {
                if (scene != null && m_Formation == null)
                {
                    m_Formation = scene.CreateStaticFormation();
                    m_Displays.Clear();
                    foreach (IDisplayContainer modelObject in m_Context.GetObjects())
                    {
                        if (m_DisplayMap == null)
                        {
                            m_DisplayMap = new Dictionary<IDisplayContainer, IDrawingElement>();
                        }

                        IDisplayInstance instance = modelObject.CreateDisplayInstance(scene, m_Context, DisplayRole.Preview, AldaLix.Vector3.ZERO);
                        foreach (IDrawingElement display in instance.TopLevelDisplays)
                        {
                            // Tags each display with its model object so that picks map back to
                            // the object.
                            display.Object = modelObject;
                            m_Formation.Add(display);
                            // The map keeps only the last top-level display for each object.
                            m_DisplayMap[modelObject] = display;
                        }

                        m_Displays.Add(instance);
                    }
                }

                return m_Formation;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(string propertyName)
            {
                // Notifications are muted while reading from XML, so a load does not raise one
                // change per attribute.
                if (!m_NotifyEnabled)
                {
                    return;
                }

                if (m_InternalChanged != null)
                {
                    m_InternalChanged(this, new PropertyChangedEventArgs(propertyName));
                }

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            /// <summary>
            /// A lock-free add: the delegate is re-combined and retried until no other thread has
            /// swapped the field in between.
            /// </summary>
            internal void AddInternalChangedHandler(PropertyChangedEventHandler handler)
            {
                PropertyChangedEventHandler current = m_InternalChanged;
                PropertyChangedEventHandler original;
                do
                {
                    original = current;
                    var combined = (PropertyChangedEventHandler)Delegate.Combine(original, handler);
                    current = Interlocked.CompareExchange(ref m_InternalChanged, combined, original);
                } while (current != original);
            }

            internal void RemoveInternalChangedHandler(PropertyChangedEventHandler handler)
            {
                PropertyChangedEventHandler current = m_InternalChanged;
                PropertyChangedEventHandler original;
                do
                {
                    original = current;
                    var remaining = (PropertyChangedEventHandler)Delegate.Remove(original, handler);
                    current = Interlocked.CompareExchange(ref m_InternalChanged, remaining, original);
                } while (current != original);
            }

            public string GetGridObjectClassName()
            {
                return BitmapFactory.GetRepeatPartClassName();
            }

            public string GetGridObjectDescription()
            {
                return BitmapFactory.GetRepeatPartClassSummary();
            }

            public string GetGridObjectInstanceName()
            {
                return null;
            }

            public GridItemList GetGridPropertyItemList(GridItemList aList, PropertyGridContext aContext)
            {
                var owner = aList.AddDefaultOwner(ResourceStrings.GetGeneralCategory());
                aList.Add(new PropertyGridItem(BitmapFactory.GetRepeatPartSpacingLabel(), owner, GetSpacing(), MaxSpacing, Dorvetec.PropertyGridFeel.none, BitmapFactory.GetRepeatPartSpacingSummary(),
                    new GridPropertyBase<float>(getSpacing, setSpacing, null, null, null, null, null, null, null)));
                return aList;
            }

            public object Item => this;

            public string Group => Name;

            public int GroupImportance => 0;

            public string DisplayName => Name;

            public string ObjectType => Name;

            public string Category => null;

            public int IconIndex => 0;

            public Image Icon => null;

            public int StateIconIndex => 0;

            public string Summary => null;

            public void Rename(string newName)
            {
                // A repeat part has a fixed name and cannot be renamed.
                throw new NotSupportedException();
            }

            public bool CanRenameTo(string newName, ref string errorDescription)
            {
                return true;
            }

            internal void WriteXml(XmlWriter aWriter, ModelWriter aSaveContext)
            {
                aWriter.WriteStartElement(RepeatPartElementName);
                XmlHelper.WriteAttribute(aWriter, "Spacing", GetSpacing());
                GetContext().WriteXml(aWriter, aSaveContext);
                aWriter.WriteEndElement();
            }

            private void Read(XmlReader aReader, ModelReader aLoadContext)
            {
                // Restored only after the read, so an exception while reading leaves notifications
                // muted.
                m_NotifyEnabled = false;
                XmlHelper.ReadElement(aReader, RepeatPartElementName, delegate (XmlReader aAttributeReader)
                {
                    XmlHelper.ReadAttribute(aAttributeReader, "Spacing", new Action<float>(SetSpacing));
                }, delegate (XmlReader aChildReader)
                {
                    return GetContext().ReadXml(aChildReader, aLoadContext);
                });
                m_NotifyEnabled = true;
            }

            internal static RepeatPart ReadRepeatPart(XmlReader aReader, ModelReader aLoadContext, PathDecorator aOwner)
            {
                if (aReader.Name == RepeatPartElementName)
                {
                    // AddNew routes through AddNewCore, which creates the part in the list's model
                    // context and appends it before it is read.
                    var result = aOwner.GetRepeatParts().AddNew();
                    result.Read(aReader, aLoadContext);
                    return result;
                }

                return null;
            }

            public void Dispose()
            {
                if (m_Formation != null)
                {
                    m_Formation.Dispose();
                    m_Formation = null;
                }
            }

            private float getSpacing()
            {
                return GetSpacing();
            }

            private void setSpacing(float newValue)
            {
                SetSpacing(newValue);
            }
        }

        /// <summary>
        /// The list of repeat parts of a decorator.
        /// </summary>
        public class RepeatPartList : BindingList<RepeatPart>
        {
            private readonly ModelContext m_Context;

            public RepeatPartList(ModelContext context)
            {
                m_Context = context;
            }

            protected override void RemoveItem(int index)
            {
                // Releases the part's formation before removal, so the scene display does not
                // outlive the part.
                this[index].ReleaseFormation();
                base.RemoveItem(index);
            }

            protected override object AddNewCore()
            {
                var repeatPart = new RepeatPart(m_Context);
                Add(repeatPart);
                return repeatPart;
            }
        }

        #endregion
    }
}

namespace Displays
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Xml;
    using AgentPopulations;
    using App.Model;
    using App.ModelHelper;
    using Presentation;
    using ChangeKind = AgentPopulations.ChangeKind;

    /// <summary>
    /// A path decorator placed along one path: the path's points, the offset of the decoration
    /// from the path, which repeat parts are used, and the segments of the path it decorates.
    /// The repeat parts are drawn as repeatable formations along the path's points, each at its
    /// part's spacing.
    /// </summary>
    sealed class PathInstance : IDisposable
    {
        /// <summary>
        /// One straight piece of the decorated path, between two consecutive points, with the
        /// addresses of its decorated surfaces.
        /// </summary>
        public sealed class PathSegment
        {
            private readonly List<SurfaceAddress> addresses = new List<SurfaceAddress>();

            public PathSegment(int index, AldaLix.Vector3 start, AldaLix.Vector3 end)
            {
                Index = index;
                Start = start;
                End = end;
            }

            public int Index { get; }

            public AldaLix.Vector3 Start { get; }

            public AldaLix.Vector3 End { get; }

            public IEnumerable<SurfaceAddress> GetAddresses()
            {
                return addresses;
            }
        }

        private const string RepeatUsagesElementName = "RepeatUsages";
        private const string UsageElementName = "Usage";

        private readonly PathDecorator definition;
        private readonly bool includeRepeats;
        private readonly List<AldaLix.Vector3> points = new List<AldaLix.Vector3>();
        private readonly List<PathSegment> segments = new List<PathSegment>();
        private readonly Dictionary<int, Tuple<bool, int>> readUsages = new Dictionary<int, Tuple<bool, int>>();
        private readonly List<IDrawingElement> displays = new List<IDrawingElement>();
        private Func<int, Tuple<bool, int>> repeatFilter;
        private Action<PathDecorator> definitionChanged;
        private double offset;
        private IModelScene projectedScene;

        public PathInstance(PathDecorator definition, bool includeRepeats)
        {
            this.definition = definition;
            this.includeRepeats = includeRepeats;
            this.definition.Changed += OnDefinitionChanged;
        }

        public PathDecorator GetDefinition() => definition;

        public IEnumerable<PathSegment> Segments => segments;

        public void AddDefinitionChangedHandler(Action<PathDecorator> handler)
        {
            definitionChanged += handler;
        }

        public void RemoveDefinitionChangedHandler(Action<PathDecorator> handler)
        {
            definitionChanged -= handler;
        }

        private void OnDefinitionChanged(ILibraryItem item)
        {
            Rebuild();
            definitionChanged?.Invoke(definition);
        }

        /// <summary>
        /// Lays the decoration along the given points.
        /// </summary>
        public void ShowPath(AldaLix.Vector3[] path)
        {
            SetPoints(path);
        }

        public void SetPoints(IEnumerable<AldaLix.Vector3> path)
        {
            points.Clear();
            if (path != null)
            {
                points.AddRange(path);
            }
            Rebuild();
        }

        public void SetOffset(double value)
        {
            offset = value;
            Refresh();
        }

        public void SetRepeatFilter(Func<int, Tuple<bool, int>> filter)
        {
            repeatFilter = filter;
            Refresh();
        }

        /// <summary>
        /// The position of the definition's first repeat part that is in use, or -1 when none is.
        /// </summary>
        public int GetIndex()
        {
            for (int index = 0; index < definition.GetRepeatParts().Count; index++)
            {
                if (GetUsage(index).Item1)
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Whether the repeat part at the index is used and how many times: what was read with
        /// the usage wins, then the filter; without either every part is used once.
        /// </summary>
        private Tuple<bool, int> GetUsage(int index)
        {
            Tuple<bool, int> usage;
            if (readUsages.TryGetValue(index, out usage))
            {
                return usage;
            }
            return repeatFilter != null ? repeatFilter(index) : Tuple.Create(true, 1);
        }

        /// <summary>
        /// Rebuilds the segments from the points and redraws.
        /// </summary>
        public void Rebuild()
        {
            segments.Clear();
            for (int index = 0; index + 1 < points.Count; index++)
            {
                segments.Add(new PathSegment(index, points[index], points[index + 1]));
            }
            Refresh();
        }

        /// <summary>
        /// Puts the drawn repeat parts where the path, offset and usage now say.
        /// </summary>
        public void Refresh()
        {
            if (projectedScene == null)
            {
                return;
            }

            int partIndex = 0;
            foreach (IDisplayFormation display in displays.OfType<IDisplayFormation>())
            {
                // Parts removed from the definition since the decoration was drawn have no
                // settings left; they go when it is drawn again.
                if (partIndex >= definition.GetRepeatParts().Count)
                {
                    break;
                }
                PathDecorator.RepeatPart part = definition.GetRepeatParts()[partIndex];
                display.SetVertices(points);
                display.SetParameters(part.GetSpacing(), includeRepeats && GetUsage(partIndex).Item1, offset);
                partIndex++;
            }
        }

        /// <summary>
        /// The material a decorated surface shows: the decoration its address assigns, else the
        /// one given.
        /// </summary>
        public AgentPopulations.ObjectHandle Resolve(IList<IDisplayContainer> containers, int index, AgentPopulations.ObjectHandle handle)
        {
            foreach (PathSegment segment in segments)
            {
                foreach (SurfaceAddress address in segment.GetAddresses())
                {
                    if (address.Decorator != null && address.MatchesSubparts(containers, index))
                    {
                        return new AgentPopulations.ObjectHandle(address.Decorator, handle.Tag);
                    }
                }
            }
            return handle;
        }

        /// <summary>
        /// Reads the usage of each repeat part, as WriteXml writes it.
        /// </summary>
        public void ReadRepeatUsages(XmlReader reader, ModelReader modelReader)
        {
            readUsages.Clear();
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.ReadStartElement(RepeatUsagesElementName);
            while (reader.IsStartElement(UsageElementName))
            {
                int index = XmlConvert.ToInt32(reader.GetAttribute("Index") ?? "0");
                bool used = XmlConvert.ToBoolean(reader.GetAttribute("Used") ?? "true");
                int count = XmlConvert.ToInt32(reader.GetAttribute("Count") ?? "1");
                readUsages[index] = Tuple.Create(used, count);
                reader.Skip();
            }
            reader.ReadEndElement();
            Refresh();
        }

        public void WriteXml(XmlWriter writer, ModelWriter modelWriter)
        {
            writer.WriteStartElement(RepeatUsagesElementName);
            for (int index = 0; index < definition.GetRepeatParts().Count; index++)
            {
                Tuple<bool, int> usage = GetUsage(index);
                writer.WriteStartElement(UsageElementName);
                writer.WriteAttributeString("Index", XmlConvert.ToString(index));
                writer.WriteAttributeString("Used", XmlConvert.ToString(usage.Item1));
                writer.WriteAttributeString("Count", XmlConvert.ToString(usage.Item2));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Draws the decoration in the scene: each repeat part as a repeatable formation along
        /// the path, moved by the position.
        /// </summary>
        public IDisplayInstance Project(IModelScene scene, ChangeKind changeTarget, DisplayRole role, AldaLix.Vector3 position)
        {
            ReleaseDisplays();
            projectedScene = scene;
            foreach (PathDecorator.RepeatPart part in definition.GetRepeatParts())
            {
                IDisplayFormation display = scene.CreateStaticFormationReferenceRepeatable();
                display.StaticFormation = part.CreateFormation(scene);
                displays.Add(display);
            }
            Refresh();
            return new PathDisplay(this, position);
        }

        /// <summary>
        /// An image of the decoration along the path, drawn in a preview host.
        /// </summary>
        public Image GenerateImage(IHostProvider context, int width, int height)
        {
            using (IModelScene host = context.CreateHost(HostKind.Preview))
            {
                IDisplayInstance display = Project(host, null, DisplayRole.Preview, AldaLix.Vector3.ZERO);
                Image image = host.CreateImage(width, height);
                display.DestroyGraphics(null);
                return image;
            }
        }

        private void ReleaseDisplays()
        {
            foreach (IDrawingElement display in displays)
            {
                display.Destroy();
            }
            displays.Clear();
            foreach (PathDecorator.RepeatPart part in definition.GetRepeatParts())
            {
                part.ReleaseFormation();
            }
            projectedScene = null;
        }

        public void Dispose()
        {
            definition.Changed -= OnDefinitionChanged;
            ReleaseDisplays();
        }

        /// <summary>
        /// The drawn decoration as the scene's display instance.
        /// </summary>
        private sealed class PathDisplay : IDisplayInstance
        {
            private readonly PathInstance owner;

            public PathDisplay(PathInstance owner, AldaLix.Vector3 offset)
            {
                this.owner = owner;
                Offset = offset;
            }

            public void UpdateGraphics(DisplayGroupKind groupKind, IModelScene host, ChangeKind context, AldaLix.Vector3 offset, IDisplayTransform transform, App.Facility.ObjectRunSpace runSpace, PlacementContext placement)
            {
                owner.Refresh();
            }

            public void DestroyGraphics(IDisplayTransform transform)
            {
                owner.ReleaseDisplays();
            }

            public IEnumerable<IDrawingElement> TopLevelDisplays => owner.displays;

            public AldaLix.Vector3 Offset { get; set; }

            public IEnumerable<IDisplayInstance> ChildDisplays => Enumerable.Empty<IDisplayInstance>();

            public IDisplayContainer Source => null;

            public IEnumerable<AldaLix.IMaterial> AppliedMaterials => Enumerable.Empty<AldaLix.IMaterial>();
        }
    }
}
