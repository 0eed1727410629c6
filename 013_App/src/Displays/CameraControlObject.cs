#nullable disable
using System;
using AddInContexts;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.ModelHelper;
using App.Properties;
using App.Tables;
using App.Tokens;
using AgentStatistics;
using AutoCompleteProviders;
using Engine;
using Parsing;
using Presentation;
using PropertyGrid;
using ValueProviders;
using Dorvetec.DorvetecEnums;
using AldaLix;
using Dorvetec;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace Displays
{
    /// <summary>
    /// This class implements control of the camera during runtime
    /// </summary>
    internal class CameraControlObject : IGridObject, IParentObjectListener
    {
        #region Constructor and Fields

        /// <summary>
        /// Used both as the XML element name and as the grid class name, so changing it would stop
        /// existing saved files from loading.
        /// </summary>
        private const string SchemaName = "CameraControl";

        private readonly ObjectView _definition;
        private bool _isShowingChildren = false;

        public readonly UnitProperty CameraMode;
        public readonly UnitProperty CameraPositionX;
        public readonly UnitProperty CameraPositionY;
        public readonly UnitProperty CameraPositionZ;
        public readonly UnitProperty CameraDirectionX;
        public readonly UnitProperty CameraDirectionY;
        public readonly UnitProperty CameraDirectionZ;
        public readonly UnitProperty CameraZoom;
        public readonly UnitProperty NamedViewIndex;
        public readonly UnitProperty NextNamedViewIndex;
        public readonly UnitProperty NamedViewBlend;

        public readonly UnitProperty CameraProjection;
        public readonly UnitProperty ObjectReference;
        public readonly UnitProperty ObjectFollowMode;


        /// <summary>
        /// Every property is an expression bound to the host view's model context. Only the three
        /// position properties carry a length unit; the rest are unitless.
        /// </summary>
        public CameraControlObject(ObjectView definition)
        {
            _definition = definition;
            ModelContext constructionInfo = _definition.GetHostView().ModelContext;
            CameraMode = new UnitProperty(_definition.GetHostView().GetFacilityModel(), false, false, this, () => UnitType.Unspecified, null, constructionInfo, "Expression", null);
            CameraProjection = new UnitProperty(_definition.GetHostView().GetFacilityModel(), false, false, this, () => UnitType.Unspecified, null, constructionInfo, "Expression", null);
            CameraPositionX = new UnitProperty(_definition.GetHostView().GetFacilityModel(), false, false, this, () => UnitType.Length, null, constructionInfo, "Expression", null);
            CameraPositionY = new UnitProperty(_definition.GetHostView().GetFacilityModel(), false, false, this, () => UnitType.Length, null, constructionInfo, "Expression", null);
            CameraPositionZ = new UnitProperty(_definition.GetHostView().GetFacilityModel(), false, false, this, () => UnitType.Length, null, constructionInfo, "Expression", null);
            CameraDirectionX = new UnitProperty(_definition.GetHostView().GetFacilityModel(), false, false, this, () => UnitType.Unspecified, null, constructionInfo, "Expression", null);
            CameraDirectionY = new UnitProperty(_definition.GetHostView().GetFacilityModel(), false, false, this, () => UnitType.Unspecified, null, constructionInfo, "Expression", null);
            CameraDirectionZ = new UnitProperty(_definition.GetHostView().GetFacilityModel(), false, false, this, () => UnitType.Unspecified, null, constructionInfo, "Expression", null);
            CameraZoom = new UnitProperty(_definition.GetHostView().GetFacilityModel(), false, false, this, () => UnitType.Unspecified, null, constructionInfo, "Expression", null);
            NamedViewIndex = new UnitProperty(_definition.GetHostView().GetFacilityModel(), false, false, this, () => UnitType.Unspecified, null, constructionInfo, "Expression", null);
            NextNamedViewIndex = new UnitProperty(_definition.GetHostView().GetFacilityModel(), false, false, this, () => UnitType.Unspecified, null, constructionInfo, "Expression", null);
            NamedViewBlend = new UnitProperty(_definition.GetHostView().GetFacilityModel(), false, false, this, () => UnitType.Unspecified, null, constructionInfo, "Expression", null);
            ObjectReference = new UnitProperty(_definition.GetHostView().GetFacilityModel(), false, false, this, () => UnitType.Unspecified, null, constructionInfo, "Expression", null);
            ObjectFollowMode = new UnitProperty(_definition.GetHostView().GetFacilityModel(), false, false, this, () => UnitType.Unspecified, null, constructionInfo, "Expression", null);
        }

        #endregion

        #region Active State

        /// <summary>
        /// Backed by _isShowingChildren. It is only stored here and does not affect evaluation in
        /// this class.
        /// </summary>
        public bool IsActive { get => _isShowingChildren; set => _isShowingChildren = value; }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns null when the expression is absent or evaluates to something other than a
        /// number, so callers can use ?? to fall back to a default. The error sink throws, so
        /// evaluation errors reach the caller as exceptions rather than as null.
        /// </summary>
        private double? GetDoubleResult(UnitProperty usage, ObjectRunSpace context)
        {
            // An empty expression has no compiled form. It is treated the same as a non-numeric
            // result.
            if (usage.CompiledExpression != null)
            {
                // The result is requested without a unit, so length expressions for position come
                // back as plain numbers.
                var result = usage.CompiledExpression.GetExpressionValue(context, context, null, UnitType.Unspecified, 0, null, false, new ThrowingErrorSink());
                if (result.ResultType == ExpressionResultType.Number)
                {
                    return result.GetNumber();
                }
            }
            return null;
        }

        #endregion

        #region Camera Settings

        /// <summary>
        /// Evaluates the camera expressions against the running object and writes the result into
        /// data, starting from a copy of inOut so that anything not set here keeps its incoming
        /// value. Only mode 1 changes data; any other mode value leaves it equal to inOut.
        /// </summary>
        public bool TryApplyCameraSettings(CameraSettings inOut, out CameraSettings data, ObjectRunSpace context)
        {
            // Assigned before the try so the out parameter holds the incoming settings even when
            // evaluation throws part way through.
            data = inOut;
            try
            {
                if (CameraMode.CompiledExpression != null)
                {
                    // A mode expression that does not yield a number counts as 0, so it behaves
                    // like the Off setting.
                    var mode = GetDoubleResult(CameraMode, context) ?? 0;
                    if (mode == 1)
                    {
                        AldaLix.Vector3 position;
                        // Each coordinate falls back on its own to the incoming location when its
                        // expression is empty or not numeric. For example, with only X set to 10
                        // and an incoming location of (1, 2, 3), the result is (10, 2, 3).
                        position.x = GetDoubleResult(CameraPositionX, context) ?? inOut.Location.x;
                        position.y = GetDoubleResult(CameraPositionY, context) ?? inOut.Location.y;
                        position.z = GetDoubleResult(CameraPositionZ, context) ?? inOut.Location.z;
                        AldaLix.Vector3 direction;
                        // Direction components fall back one by one in the same way, so a partly
                        // filled direction mixes new and incoming values.
                        direction.x = GetDoubleResult(CameraDirectionX, context) ?? inOut.Direction.x;
                        direction.y = GetDoubleResult(CameraDirectionY, context) ?? inOut.Direction.y;
                        direction.z = GetDoubleResult(CameraDirectionZ, context) ?? inOut.Direction.z;
                        // Location and direction are both written whenever mode is 1, even if
                        // every component fell back to the incoming value.
                        data.Location = position;
                        data.Direction = direction;

                        var projectionValue = GetDoubleResult(CameraProjection, context);
                        // An empty or non-numeric projection leaves the incoming orientation and
                        // zoom unchanged. Values other than 0 or 1 are ignored the same way.
                        if (projectionValue != null)
                        {
                            if (projectionValue == 1)
                            {
                                data.Orientation = EvlaRex.DisplayOrientation.Top;
                                // Zoom is only read in the top-down branch, which matches the
                                // property help text. A missing zoom keeps the incoming zoom.
                                data.Zoom = GetDoubleResult(CameraZoom, context) ?? inOut.Zoom;
                            }
                            else if (projectionValue == 0)
                            {
                                // Switching to perspective leaves zoom at the incoming value.
                                data.Orientation = EvlaRex.DisplayOrientation.Perspective;
                            }
                        }
                        return true;
                    }
                }
            }
            catch (ExpressionException) { }   // Don't propagate exceptions just because we can't evaluate this
            return false;
        }

        #endregion

        #region Grid Properties

        public string GetGridObjectClassName() => SchemaName;
        public string GetGridObjectDescription() => "Controls camera position at runtime";
        public string GetGridObjectInstanceName() => "Camera Control";

        /// <summary>
        /// The category headings reuse shared resource strings. The help text gives the numeric
        /// codes that users type for mode, projection and follow mode.
        /// </summary>
        public GridItemList GetGridPropertyItemList(GridItemList itemList, PropertyGridContext gridProperties)
        {
            var catCamMain = itemList.AddCategory(ResourceStrings.General());
            var catCamProperties = itemList.AddCategory(ResourceStrings.Layout());
            var catNamedViews = itemList.AddCategory(ResourceStrings.Animation());
            var catFollow = itemList.AddCategory(ResourceStrings.EquationDisplay());

            // Mode codes shown to users are 0 to 3, but only code 1 is acted on in
            // TryApplyCameraSettings.
            CameraMode.AddPropertyItems(itemList, catCamMain, "Camera Mode", "The mode of camera control. 0 = Off, 1 = Specify Position and Direction, 2 = Named View, 3 = Follow an Object", BitmapFactory.ExpressionImageKey(), BitmapFactory.ExpressionSelectedImageKey(), null);

            CameraProjection.AddPropertyItems(itemList, catCamProperties, "Camera Projection", "The camera projection type. 0 = Perspective, 1 = Top Down", BitmapFactory.ExpressionImageKey(), BitmapFactory.ExpressionSelectedImageKey(), null);

            CameraPositionX.AddPropertyItems(itemList, catCamProperties, "Camera Position X", "The X value of the camera position", BitmapFactory.ExpressionImageKey(), BitmapFactory.ExpressionSelectedImageKey(), null);

            CameraPositionY.AddPropertyItems(itemList, catCamProperties, "Camera Position Y", "The Y value of the camera position", BitmapFactory.ExpressionImageKey(), BitmapFactory.ExpressionSelectedImageKey(), null);

            CameraPositionZ.AddPropertyItems(itemList, catCamProperties, "Camera Position Z", "The Z value of the camera position", BitmapFactory.ExpressionImageKey(), BitmapFactory.ExpressionSelectedImageKey(), null);

            CameraDirectionX.AddPropertyItems(itemList, catCamProperties, "Camera Direction X", "The X value of the camera direction", BitmapFactory.ExpressionImageKey(), BitmapFactory.ExpressionSelectedImageKey(), null);

            CameraDirectionY.AddPropertyItems(itemList, catCamProperties, "Camera Direction Y", "The Y value of the camera direction", BitmapFactory.ExpressionImageKey(), BitmapFactory.ExpressionSelectedImageKey(), null);

            CameraDirectionZ.AddPropertyItems(itemList, catCamProperties, "Camera Direction Z", "The Z value of the camera direction", BitmapFactory.ExpressionImageKey(), BitmapFactory.ExpressionSelectedImageKey(), null);

            CameraZoom.AddPropertyItems(itemList, catCamProperties, "Camera Zoom", "The camera zoom value. Only applicable if the Camera Project is set to Top Down (value 1)", BitmapFactory.ExpressionImageKey(), BitmapFactory.ExpressionSelectedImageKey(), null);

            NamedViewIndex.AddPropertyItems(itemList, catNamedViews, "Named View Index", "The index of the named view to use as the current camera position.", BitmapFactory.ExpressionImageKey(), BitmapFactory.ExpressionSelectedImageKey(), null);

            NextNamedViewIndex.AddPropertyItems(itemList, catNamedViews, "Next Named View Index", "The index of the named view to use as the next camera position.", BitmapFactory.ExpressionImageKey(), BitmapFactory.ExpressionSelectedImageKey(), null);

            NamedViewBlend.AddPropertyItems(itemList, catNamedViews, "Named View Blend", "The amount to blend between the Named View and Next Named View, from 0 (use Named View), to 1 (use Next Named View).", BitmapFactory.ExpressionImageKey(), BitmapFactory.ExpressionSelectedImageKey(), null);

            ObjectReference.AddPropertyItems(itemList, catFollow, "Object Reference", "A reference to the object to follow.", BitmapFactory.ExpressionImageKey(), BitmapFactory.ExpressionSelectedImageKey(), null);

            ObjectFollowMode.AddPropertyItems(itemList, catFollow, "Object Follow Mode", "Indicates how to follow the object. 0 = Keep object centered, 1 = Watch from a distance, 2 = Follow behind, 3 = Lead in front", BitmapFactory.ExpressionImageKey(), BitmapFactory.ExpressionSelectedImageKey(), null);

            return itemList;
        }

        /// <summary>
        /// Lists every expression property once. Refresh and the parent-change forwarding both go
        /// through this list, so a new property must be added here as well as to the grid and to
        /// the XML methods.
        /// </summary>
        private UnitProperty[] GetPropertyUsageArray() => new UnitProperty[]
        {
            CameraMode, CameraProjection, CameraPositionX, CameraPositionY, CameraPositionZ, CameraDirectionX, CameraDirectionY, CameraDirectionZ, CameraZoom,
            NamedViewIndex, NextNamedViewIndex, NamedViewBlend, ObjectReference, ObjectFollowMode
        };

        /// <summary>
        /// Re-evaluates the expressions. An indirect change refreshes every property; otherwise
        /// only properties that currently show an error are refreshed, so that valid expressions
        /// are not recompiled needlessly.
        /// </summary>
        public void Refresh(ReferenceKind level)
        {
            foreach (var p in GetPropertyUsageArray())
            {
                if (level == ReferenceKind.Indirect || p.ExpressionErrorMessage != null)
                {
                    // Assigning the source to itself makes the property recompile and revalidate
                    // against the current parent state, which clears or updates the stored error
                    // message.
                    p.ExpressionSource = p.ExpressionSource;  // force an update of the value
                }
            }
        }

        /// <summary>
        /// Helper to simplify splitting various actions between our usage properties.
        /// </summary>
        /// <param name="action">The action to take on each listener</param>
        private void ApplyToPropertyProviders(Action<IParentObjectListener> action)
        {
            // Properties with no compiled expression are skipped, because an empty expression
            // cannot depend on anything in the parent.
            foreach (var usage in GetPropertyUsageArray())
            {
                if (usage.CompiledExpression != null)
                {
                    // Each compiled expression is wrapped in a listener that, when it reports a
                    // relevant change, re-assigns the expression source to force a recompile. The
                    // wrapper is created anew on every call, so it holds no state between
                    // notifications.
                    action(ReferenceListenerFactory.Create(usage.CompiledExpression, _ => usage.ExpressionSource = usage.ExpressionSource, null));
                }
            }
        }

        /// <summary>
        /// This is called when a property of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's properties is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectPropertyChange(PropertyDefinition identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectPropertyChange(identity, connection));
        }

        /// <summary>
        /// This is called when a state of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's states is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectStateChange(StateVariable2 identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectStateChange(identity, connection));
        }

        /// <summary>
        /// This is called when a event of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's events is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectEventChange(EventDefinition identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectEventChange(identity, connection));
        }

        /// <summary>
        /// This is called when a member element of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's member element is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectMemberElementChange(Element identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectMemberElementChange(identity, connection));
        }

        /// <summary>
        /// This is called when a Picklist of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's Picklist is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectListChange(ListDefinition identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectListChange(identity, connection));
        }

        /// <summary>
        /// This is called when a PicklistItem of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's PicklistItem is changed</param>
        /// <param name="tupleIdentity">Identifies which picklist item that is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectListTupleChange(ListDefinition identity, TableRow tupleIdentity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectListTupleChange(identity, tupleIdentity, connection));
        }

        /// <summary>
        /// This is called when a Table of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's Table is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectTableChange(Table2 identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectTableChange(identity, connection));
        }

        /// <summary>
        /// This is called when a TableColumn of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's TableColumn is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectTableColumnChange(Table2 identity, PropertyDefinition tupleIdentity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectTableColumnChange(identity, tupleIdentity, connection));
        }

        /// <summary>
        /// This is called when a TableKey of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="tableIdentity">Identifies which table that contains the key</param>
        /// <param name="keyIdentity">Identifies which table key that is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectTableKeyChange(Table2 tableIdentity, TableRow keyIdentity, PropertyInstance columnIdentity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectTableKeyChange(tableIdentity, keyIdentity, columnIdentity, connection));
        }

        /// <summary>
        /// This is called when a WorkSchedule of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's WorkSchedule is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectWorkScheduleChange(WorkSchedule identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectWorkScheduleChange(identity, connection));
        }

        /// <summary>
        /// This is called when a DayPattern of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's DayPattern is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectDayPatternChange(DayPattern2 identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectDayPatternChange(identity, connection));
        }

        /// <summary>
        /// This is called when a ChangeoverMatrix of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's ChangeoverMatrix is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectChangeoverMatrixChange(identity, connection));
        }

        /// <summary>
        /// This is called when a LookupTable of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's LookupTable is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectLookupTableChange(UserFunctionTable identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectLookupTableChange(identity, connection));
        }

        /// <summary>
        /// This is called when a RateTable of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's RateTable is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectRateTableChange(RateTable identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectRateTableChange(identity, connection));
        }

        /// <summary>
        /// This is called when a NeuralNetworkModel of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's NeuralNetworkModel is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectNeuralNetworkModelChange(identity, connection));
        }

        /// <summary>
        /// This is called when a TokenDefinition of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's TokenDefinition is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectTokenDefinitionChange(identity, connection));
        }

        /// <summary>
        /// This is called when a LibraryDefinition of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's LibraryDefinition is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectLibraryDefinitionChange(identity, connection));
        }

        /// <summary>
        /// This is called when a TransferPoint of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's TransferPoint is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectTransferPointChange(ExternalNode identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectTransferPointChange(identity, connection));
        }

        /// <summary>
        /// This is called when a ExpressionFunction of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's ExpressionFunction is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectExpressionFunctionChange(identity, connection));
        }

        /// <summary>
        /// This is called when a InputParameter of the parent project object is changed.
        /// This allows us to refresh a dependent expression's errors.
        /// </summary>
        /// <param name="identity">Identifies which one of the parent's InputParameter is changed</param>
        /// <param name="connection">The kind of change</param>
        public void UpdateForParentObjectInputParameterChange(InputParameter2 identity, ChangeKind connection)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentObjectInputParameterChange(identity, connection));
        }

        /// <summary>
        /// Update the properties of this object in the grid in response to an element reference property
        /// being changed in the parent obejct which references an element function property of this object.
        /// </summary>
        ///
        /// <param name="name">Indicates the name of the private function property of this object.</param>
        public void UpdateForParentElementFunctionHasDuplicateName(string name)
        {
            ApplyToPropertyProviders(p => p.UpdateForParentElementFunctionHasDuplicateName(name));
        }

        /// <summary>
        /// Called to collect all the objects that this instance references.
        /// </summary>
        /// <param name="referencedObjectList">A list to which the grid logic objects should add
        /// any references that they are currently refering to.  This is used to then hook property
        /// update and remove events for the specific objects returned in this list.</param>
        public void CollectReferencedObjects(IReferenceCollector referencedObjectList)
        {
            ApplyToPropertyProviders(p => p.CollectReferencedObjects(referencedObjectList));
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Writes one element with a child for each property. The child names must match the ones
        /// in IsXmlOfThisType exactly, and position uses shorter names such as CameraPosX, which
        /// differ from the property names.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer, XmlWriteContext context)
        {
            writer.WriteStartElement(SchemaName);
            // The unit passed here must match the unit used when reading, otherwise position
            // values could be converted inconsistently when loaded.
            CameraMode.WriteXml(writer, "CameraMode", UnitType.Unspecified);
            CameraProjection.WriteXml(writer, "CameraProjection", UnitType.Unspecified);
            CameraPositionX.WriteXml(writer, "CameraPosX", UnitType.Length);
            CameraPositionY.WriteXml(writer, "CameraPosY", UnitType.Length);
            CameraPositionZ.WriteXml(writer, "CameraPosZ", UnitType.Length);

            CameraDirectionX.WriteXml(writer, "CameraDirX", UnitType.Unspecified);
            CameraDirectionY.WriteXml(writer, "CameraDirY", UnitType.Unspecified);
            CameraDirectionZ.WriteXml(writer, "CameraDirZ", UnitType.Unspecified);

            CameraZoom.WriteXml(writer, "CameraZoom", UnitType.Unspecified);
            NamedViewIndex.WriteXml(writer, "NamedViewIndex", UnitType.Unspecified);
            NextNamedViewIndex.WriteXml(writer, "NextNamedViewIndex", UnitType.Unspecified);
            NamedViewBlend.WriteXml(writer, "NamedViewBlend", UnitType.Unspecified);
            ObjectReference.WriteXml(writer, "ObjectReference", UnitType.Unspecified);

            // Saved as FollowMode rather than ObjectFollowMode. The reader uses the same name.
            ObjectFollowMode.WriteXml(writer, "FollowMode", UnitType.Unspecified);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the children of a CameraControl element. The delegate returns true when a child
        /// was consumed by one of the properties and false when the child is not recognised.
        /// </summary>
        private bool IsXmlOfThisType(System.Xml.XmlReader reader, LoadContext parent)
        {
            return XmlHelper.ReadElementIfExactNameMatches(reader, SchemaName, null, delegate
            {
                // The checks stop at the first property that accepts the child, so each child name
                // must belong to exactly one property.
                if (CameraMode.ReadXml(reader, "CameraMode", UnitType.Unspecified))
                {
                    return true;
                }
                if (CameraProjection.ReadXml(reader, "CameraProjection", UnitType.Unspecified))
                {
                    return true;
                }
                if (CameraPositionX.ReadXml(reader, "CameraPosX", UnitType.Length))
                {
                    return true;
                }
                if (CameraPositionY.ReadXml(reader, "CameraPosY", UnitType.Length))
                {
                    return true;
                }
                if (CameraPositionZ.ReadXml(reader, "CameraPosZ", UnitType.Length))
                {
                    return true;
                }
                if (CameraDirectionX.ReadXml(reader, "CameraDirX", UnitType.Unspecified))
                {
                    return true;
                }
                if (CameraDirectionY.ReadXml(reader, "CameraDirY", UnitType.Unspecified))
                {
                    return true;
                }
                if (CameraDirectionZ.ReadXml(reader, "CameraDirZ", UnitType.Unspecified))
                {
                    return true;
                }
                if (CameraZoom.ReadXml(reader, "CameraZoom", UnitType.Unspecified))
                {
                    return true;
                }
                if (NamedViewIndex.ReadXml(reader, "NamedViewIndex", UnitType.Unspecified))
                {
                    return true;
                }
                if (NextNamedViewIndex.ReadXml(reader, "NextNamedViewIndex", UnitType.Unspecified))
                {
                    return true;
                }
                if (NamedViewBlend.ReadXml(reader, "NamedViewBlend", UnitType.Unspecified))
                {
                    return true;
                }
                if (ObjectReference.ReadXml(reader, "ObjectReference", UnitType.Unspecified))
                {
                    return true;
                }
                if (ObjectFollowMode.ReadXml(reader, "FollowMode", UnitType.Unspecified))
                {
                    return true;
                }

                // An unknown child is reported as not handled, which leaves the helper to decide
                // what to do with it.
                return false;
            });
        }

        /// <summary>
        /// Returns a new object loaded from the current element, or null when the reader is
        /// positioned on some other element. In that case the reader is not advanced.
        /// </summary>
        private CameraControlObject ReadFromXml(System.Xml.XmlReader reader, LoadContext parent, ObjectView definition)
        {
            if (reader.Name == SchemaName)
            {
                var obj = new CameraControlObject(definition);
                // The result telling whether the element matched is ignored, because the name was
                // already checked above.
                obj.IsXmlOfThisType(reader, parent);

                return obj;
            }

            return null;
        }

        #endregion
    }
}
