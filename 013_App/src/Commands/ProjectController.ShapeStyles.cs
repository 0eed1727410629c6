/*
 * Turns menu and toolbar commands into edits on whatever is selected in the active facility view.
 * Each region covers one kind of selected object: floor labels, queue shapes, queue set shapes,
 * styled or heightful displays, lockable items, rotation behaviors, external-view options and
 * queue lines. Each region pairs a presence check, a helper that visits only the matching objects,
 * and Report/Apply handlers. Report handlers set a CommandItem's enabled state and current value
 * from what CommonValueFinder returns across the matching objects, falling back to null or false
 * when it reports no shared value. Apply handlers write the item's value, or a value chosen from
 * its command id, to every match. Every ForEach helper runs its callbacks inside an edit batch
 * from the project context, so one Apply wraps all its writes in one batch.
 */
using App.Support2;
namespace Commands
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using AgentModel;
    using AgentPopulations;
    using App.Commands;
    using App.Drawing;
    using QueueShape = App.Drawing.QueueShape;
    using App.Gauges;
    using App.ListViews;
    using App.Memory;
    using App.Model2;
    using App.Tokens;
    using Displays;
    using Editing;
    using Dorvetec.Subdermal;
    using EvlaRex;

    internal sealed partial class ProjectController : IDisposable
    {
        #region Floor labels

        /// <summary>
        /// True only when there is an active object and its facility view selection contains at
        /// least one FloorLabel; other selected kinds don't count.
        /// </summary>
        private bool HasAnySelected
        {
            get
            {
                if (this.GetActiveObject() != null)
                {
                    return this.GetActiveObject().GetFacilityView().GetSelection().Exists(obj => obj is FloorLabel);
                }
                return false;
            }
        }

        /// <summary>
        /// Visits each FloorLabel in the active selection and skips every other object. The whole
        /// pass runs inside one edit batch, so setting a property on several labels happens within
        /// a single batch. Report handlers also pass this method to CommonValueFinder for reading,
        /// so reads open a batch too.
        /// </summary>
        private void ForEachFloorLabel(Action<FloorLabel> action)
        {
            using (this.GetProjectContext().EditBatches.Begin(null, null))
            {
                if (this.GetActiveObject() != null)
                {
                    this.GetActiveObject().GetFacilityView().GetSelection().ForEach(obj =>
                    {
                        if (obj is FloorLabel label)
                        {
                            action(label);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Enables the command only while at least one floor label is selected.
        /// </summary>
        private void ReportHasSelection(CommandItem commandItem)
        {
            commandItem.SetEnabled(this.HasAnySelected);
        }

        /// <summary>
        /// Asks the host for new label text and writes it to every selected label. It does nothing
        /// when no label is selected or there is no host to show the prompt.
        /// </summary>
        private void PromptAndApplyText(CommandItem commandItem)
        {
            if (this.HasAnySelected && this.host != null)
            {
                var labels = new List<FloorLabel>();
                // The labels are gathered first so the prompt can name what they are attached to
                // before anything is edited.
                this.ForEachFloorLabel(label => labels.Add(label));
                // Only attached labels contribute, and Distinct removes repeats. For example, two
                // labels on object A and one on B give "A,B".
                string attachedNames = string.Join(",", labels.Where(label => label.IsAttached).Select(label => label.AttachedObject.InstanceName).Distinct());
                string prompt = LocalizedStrings.LabelTextPrompt();
                // When no label is attached, the joined string is empty and the plain prompt is
                // used.
                if (!string.IsNullOrWhiteSpace(attachedNames))
                {
                    // Appends the attached-object line after a blank line, using the localized
                    // template filled with the joined names.
                    prompt = string.Format("{0}\n\n{1}", prompt, string.Format(LocalizedStrings.LabelTextAttachedPrompt(), attachedNames));
                }
                // The prompt's initial text is what CommonValueFinder returns for the labels'
                // current texts.
                var text = this.host.PromptForText(LocalizedStrings.LabelTextTitle(), prompt, CommonValueFinder.GetCommonValue<string, FloorLabel>(this.ForEachFloorLabel, label => label.GetText()));
                // A null result leaves every label unchanged. An empty string is not null, so it
                // is written to all labels.
                if (text != null)
                {
                    this.ForEachFloorLabel(label => label.SetText(text));
                }
            }
        }

        /// <summary>
        /// Same enabled rule as ReportHasSelection. It exists as a separate handler and adds
        /// nothing of its own.
        /// </summary>
        private void ReportHasSelectionState(CommandItem commandItem)
        {
            this.ReportHasSelection(commandItem);
        }

        /// <summary>
        /// Parses the command's current value as an integer and applies it as characters per line
        /// to every selected label. If parsing fails, for example on "abc" or an empty string,
        /// nothing changes. Any value int.TryParse accepts, including zero or a negative number, is
        /// passed on as is.
        /// </summary>
        private void ApplyIntegerValue(CommandItem commandItem)
        {
            int charsPerLine = 0;
            if (this.HasAnySelected && int.TryParse(this.ToStringOrEmpty(commandItem.GetCurrentValue()), out charsPerLine))
            {
                this.ForEachFloorLabel(label => label.SetCharsPerLine(charsPerLine));
            }
        }

        /// <summary>
        /// Shows the shared characters-per-line value, or null when there is no selection or the
        /// finder reports no shared value.
        /// </summary>
        private void ReportIntegerValue(CommandItem commandItem)
        {
            this.ReportHasSelection(commandItem);
            if (this.HasAnySelected)
            {
                bool found = false;
                int charsPerLine = CommonValueFinder.GetCommonValue<int, FloorLabel>(this.ForEachFloorLabel, label => label.GetCharsPerLine(), out found);
                if (found)
                {
                    commandItem.SetCurrentValue(charsPerLine);
                    return;
                }
                commandItem.SetCurrentValue(null);
                return;
            }
            commandItem.SetCurrentValue(null);
        }

        /// <summary>
        /// Writes the chosen background colour to every selected label. A null value is skipped;
        /// any other value must be a System.Drawing.Color for the cast to succeed.
        /// </summary>
        private void ApplyOptionalValue(CommandItem commandItem)
        {
            if (this.HasAnySelected && commandItem.GetCurrentValue() != null)
            {
                // The colour is stored as the unsigned form of its 32-bit ARGB value. For example,
                // opaque red has ARGB 0xFFFF0000, which is -65536 as an int and 4294901760 as a
                // uint.
                this.ForEachFloorLabel(label => label.SetBackColor((uint)((Color)commandItem.GetCurrentValue()).ToArgb()));
            }
        }

        /// <summary>
        /// Reverses ApplyOptionalValue. The shared uint is cast back to int and rebuilt with
        /// Color.FromArgb, so 4294901760 becomes -65536 and then opaque red again.
        /// </summary>
        private void ReportColorValue(CommandItem commandItem)
        {
            this.ReportHasSelection(commandItem);
            if (this.HasAnySelected)
            {
                bool found = false;
                uint backColor = CommonValueFinder.GetCommonValue<uint, FloorLabel>(this.ForEachFloorLabel, label => label.GetBackColor(), out found);
                if (found)
                {
                    // The colour goes through loadTracker, and the item shows whatever swatch the
                    // tracker returns afterwards, not the Color itself.
                    this.loadTracker.ApplyColor(Color.FromArgb((int)backColor));
                    commandItem.SetCurrentValue(this.loadTracker.GetSwatch());
                    return;
                }
                commandItem.SetCurrentValue(null);
                return;
            }
            commandItem.SetCurrentValue(null);
        }

        /// <summary>
        /// Sets the given default font on every selected label. The command item is not read; the
        /// font comes from the caller.
        /// </summary>
        private void ApplyLabelFont(CommandItem commandItem, RichLabelDefaultFont font)
        {
            if (this.HasAnySelected)
            {
                this.ForEachFloorLabel(label => label.SetDefaultFont(font));
            }
        }

        /// <summary>
        /// Checks the item when the labels' shared default font equals the given font. Unlike the
        /// value reports above, a selection with no shared font gives false rather than null, while
        /// no selection at all still gives null.
        /// </summary>
        private void ReportLabelFont(CommandItem commandItem, RichLabelDefaultFont font)
        {
            this.ReportHasSelection(commandItem);
            if (this.HasAnySelected)
            {
                bool found = false;
                RichLabelDefaultFont current = CommonValueFinder.GetCommonValue<RichLabelDefaultFont, FloorLabel>(this.ForEachFloorLabel, label => label.GetDefaultFont(), out found);
                if (found)
                {
                    commandItem.SetCurrentValue(current == font);
                    return;
                }
                commandItem.SetCurrentValue(false);
                return;
            }
            commandItem.SetCurrentValue(null);
        }

        /// <summary>
        /// These four wrappers bind ApplyLabelFont and ReportLabelFont to one font each, so the
        /// proportional and monospaced commands act as a pair of mutually exclusive choices.
        /// </summary>
        private void ApplyProportionalFont(CommandItem commandItem)
        {
            this.ApplyLabelFont(commandItem, RichLabelDefaultFont.Proportional);
        }

        private void ReportProportionalFont(CommandItem commandItem)
        {
            this.ReportLabelFont(commandItem, RichLabelDefaultFont.Proportional);
        }

        private void ApplyMonospacedFont(CommandItem commandItem)
        {
            this.ApplyLabelFont(commandItem, RichLabelDefaultFont.Monospaced);
        }

        private void ReportMonospacedFont(CommandItem commandItem)
        {
            this.ReportLabelFont(commandItem, RichLabelDefaultFont.Monospaced);
        }

        #endregion

        #region Queue alignment

        /// <summary>
        /// True when the active selection is non-empty and holds at least one QueueShape. The
        /// HasItems check runs first, so Exists is only called on a non-empty selection.
        /// </summary>
        private bool HasAlignedItems
        {
            get
            {
                if (this.GetActiveObject() != null && this.GetActiveObject().GetFacilityView().GetSelection().HasItems())
                {
                    if (this.GetActiveObject().GetFacilityView().GetSelection().Exists(obj => obj is QueueShape))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Visits only the QueueShape objects in the selection, inside one edit batch, the same way
        /// ForEachFloorLabel does for labels.
        /// </summary>
        private void ForEachQueueShape(Action<QueueShape> action)
        {
            using (this.GetProjectContext().EditBatches.Begin(null, null))
            {
                if (this.GetActiveObject() != null)
                {
                    this.GetActiveObject().GetFacilityView().GetSelection().ForEach(obj =>
                    {
                        if (obj is QueueShape shape)
                        {
                            action(shape);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Disables first and then enables only when a queue shape is selected. Later reports rely
        /// on IsEnabled reflecting this check.
        /// </summary>
        private void ReportAlignmentAvailable(CommandItem commandItem)
        {
            commandItem.SetEnabled(false);
            if (this.HasAlignedItems)
            {
                commandItem.SetEnabled(true);
            }
        }

        /// <summary>
        /// Maps the command id to an alignment and writes it to every selected queue shape. A
        /// command outside the four cases keeps the starting value None, so it would clear the
        /// alignment.
        /// </summary>
        private void ApplyAlignmentType(CommandItem commandItem)
        {
            if (this.HasAlignedItems)
            {
                var alignment = QueueShape.AlignmentType.None;
                switch (commandItem.GetCommand())
                {
                    case DorvetecCommand.QueueAlignmentNone:
                        alignment = QueueShape.AlignmentType.None;
                        break;
                    case DorvetecCommand.QueueAlignmentInline:
                        alignment = QueueShape.AlignmentType.Inline;
                        break;
                    case DorvetecCommand.QueueAlignmentPoint:
                        alignment = QueueShape.AlignmentType.Point;
                        break;
                    case DorvetecCommand.QueueAlignmentPointOrientation:
                        alignment = QueueShape.AlignmentType.OrientedPoint;
                        break;
                }
                this.ForEachQueueShape(shape => shape.Alignment = alignment);
            }
        }

        /// <summary>
        /// Each of the four alignment commands calls this to decide whether its own choice is
        /// checked. The item starts unchecked so every path that does not match leaves it false.
        /// </summary>
        private void ReportAlignmentType(CommandItem commandItem)
        {
            commandItem.SetCurrentValue(false);
            // Availability must be decided before the IsEnabled test below, which gates the rest
            // of the method.
            this.ReportAlignmentAvailable(commandItem);
            if (commandItem.IsEnabled())
            {
                var shapes = new List<QueueShape>();
                this.ForEachQueueShape(shape => shapes.Add(shape));
                bool found = false;
                // This overload takes a list and an explicit default of None, unlike the delegate
                // form used elsewhere.
                QueueShape.AlignmentType alignment = CommonValueFinder.GetCommonValue<QueueShape.AlignmentType, QueueShape>(shapes, shape => shape.Alignment, QueueShape.AlignmentType.None, out found);
                // With no shared alignment, none of the four commands ends up checked.
                if (found)
                {
                    switch (commandItem.GetCommand())
                    {
                        case DorvetecCommand.QueueAlignmentNone:
                            commandItem.SetCurrentValue(alignment == QueueShape.AlignmentType.None);
                            break;
                        case DorvetecCommand.QueueAlignmentInline:
                            commandItem.SetCurrentValue(alignment == QueueShape.AlignmentType.Inline);
                            break;
                        case DorvetecCommand.QueueAlignmentPoint:
                            commandItem.SetCurrentValue(alignment == QueueShape.AlignmentType.Point);
                            break;
                        case DorvetecCommand.QueueAlignmentPointOrientation:
                            commandItem.SetCurrentValue(alignment == QueueShape.AlignmentType.OrientedPoint);
                            break;
                    }
                    return;
                }
                commandItem.SetCurrentValue(false);
            }
        }

        /// <summary>
        /// Toggles NoShift by negating what the finder returns and writing that to every selected
        /// queue shape. For example, when all shapes have NoShift true, all become false. The read
        /// and the write each open their own edit batch.
        /// </summary>
        private void ApplyUnalignedFlag(CommandItem commandItem)
        {
            if (this.HasAlignedItems)
            {
                bool noShift = false;
                bool found = false;
                noShift = !CommonValueFinder.GetCommonValue<bool, QueueShape>(this.ForEachQueueShape, shape => shape.NoShift, out found);
                this.ForEachQueueShape(shape => shape.NoShift = noShift);
            }
        }

        /// <summary>
        /// Shows the shared NoShift value. The command is disabled when the finder gives no shared
        /// answer to "is the alignment Inline", or when that shared answer is yes. For example, a
        /// mix of Point and OrientedPoint shapes shares the answer no, so the command stays
        /// enabled.
        /// </summary>
        private void ReportCombinedFlag(CommandItem commandItem)
        {
            commandItem.SetCurrentValue(false);
            this.ReportAlignmentAvailable(commandItem);
            if (commandItem.IsEnabled())
            {
                bool found = false;
                bool isInline = CommonValueFinder.GetCommonValue<bool, QueueShape>(this.ForEachQueueShape, shape => shape.Alignment == QueueShape.AlignmentType.Inline, out found);
                if (!found || isInline)
                {
                    commandItem.SetEnabled(false);
                    return;
                }
                // found is reset before it is reused, so the second lookup starts from a clean
                // state.
                found = false;
                bool noShift = CommonValueFinder.GetCommonValue<bool, QueueShape>(this.ForEachQueueShape, shape => shape.NoShift, out found);
                if (found)
                {
                    commandItem.SetCurrentValue(noShift);
                    return;
                }
                commandItem.SetCurrentValue(false);
            }
        }

        /// <summary>
        /// Toggles MatchAnimationSpeed the same way ApplyUnalignedFlag toggles NoShift: it negates
        /// the finder's value and writes it in a second pass.
        /// </summary>
        private void ApplyUnflaggedState(CommandItem commandItem)
        {
            if (this.HasAlignedItems)
            {
                bool matchSpeed = false;
                bool found = false;
                matchSpeed = !CommonValueFinder.GetCommonValue<bool, QueueShape>(this.ForEachQueueShape, shape => shape.MatchAnimationSpeed, out found);
                this.ForEachQueueShape(shape => shape.MatchAnimationSpeed = matchSpeed);
            }
        }

        /// <summary>
        /// Shows the shared MatchAnimationSpeed value. The command is enabled when the active model
        /// view's project facility is an AgentDefinition, or when the finder reports that every
        /// selected shape shares IsAttached true.
        /// </summary>
        private void ReportAlignmentOrFlag(CommandItem commandItem)
        {
            commandItem.SetCurrentValue(false);
            this.ReportAlignmentAvailable(commandItem);
            if (commandItem.IsEnabled())
            {
                bool found = false;
                bool attached = CommonValueFinder.GetCommonValue<bool, QueueShape>(this.ForEachQueueShape, shape => shape.IsAttached, out found);
                // The project is cast to ObjectHost to reach its facility, so the value GetProject
                // returns must be an ObjectHost. Without an active model view this is simply
                // false.
                bool isAgentModel = this.ActiveModelView() != null && ((ObjectHost)this.ActiveModelView().GetProject()).GetFacility() is AgentDefinition;
                // attached alone is not enough. If no shared value was found, the returned value
                // is not trusted, and found must also be true.
                bool allAttached = attached & found;
                if (!isAgentModel && !allAttached)
                {
                    commandItem.SetEnabled(false);
                    return;
                }
                found = false;
                bool matchSpeed = CommonValueFinder.GetCommonValue<bool, QueueShape>(this.ForEachQueueShape, shape => shape.MatchAnimationSpeed, out found);
                if (found)
                {
                    commandItem.SetCurrentValue(matchSpeed);
                    return;
                }
                commandItem.SetCurrentValue(false);
            }
        }

        #endregion

        #region Set queue alignment

        /// <summary>
        /// The same presence rule as HasAlignedItems, but for QueueSetShape objects.
        /// </summary>
        private bool HasSetAlignmentSupport
        {
            get
            {
                if (this.GetActiveObject() != null && this.GetActiveObject().GetFacilityView().GetSelection().HasItems())
                {
                    if (this.GetActiveObject().GetFacilityView().GetSelection().Exists(obj => obj is QueueSetShape))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Visits only the QueueSetShape objects in the selection, inside one edit batch.
        /// </summary>
        private void ForEachQueueSetShape(Action<QueueSetShape> action)
        {
            using (this.GetProjectContext().EditBatches.Begin(null, null))
            {
                if (this.GetActiveObject() != null)
                {
                    this.GetActiveObject().GetFacilityView().GetSelection().ForEach(obj =>
                    {
                        if (obj is QueueSetShape shape)
                        {
                            action(shape);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Enables the command only while a queue set shape is selected. ReportSetAlignment and
        /// ReportSetFlag depend on this through IsEnabled.
        /// </summary>
        private void ReportSetAvailable(CommandItem commandItem)
        {
            commandItem.SetEnabled(false);
            if (this.HasSetAlignmentSupport)
            {
                commandItem.SetEnabled(true);
            }
        }

        /// <summary>
        /// Queue sets offer only three alignments: None, Inline and Point. Any other command id
        /// leaves the value at None before it is written to every selected set.
        /// </summary>
        private void ApplySetAlignment(CommandItem commandItem)
        {
            if (!this.HasSetAlignmentSupport)
            {
                return;
            }
            var alignment = QueueShape.AlignmentType.None;
            switch (commandItem.GetCommand())
            {
                case DorvetecCommand.QueueSetAlignmentNone:
                    alignment = QueueShape.AlignmentType.None;
                    break;
                case DorvetecCommand.QueueSetAlignmentInline:
                    alignment = QueueShape.AlignmentType.Inline;
                    break;
                case DorvetecCommand.QueueSetAlignmentPoint:
                    alignment = QueueShape.AlignmentType.Point;
                    break;
            }
            this.ForEachQueueSetShape(shape => shape.Alignment = alignment);
        }

        /// <summary>
        /// Checks the set-alignment command whose alignment matches the shared alignment of the
        /// selected sets. With no shared value, every such command stays unchecked.
        /// </summary>
        private void ReportSetAlignment(CommandItem commandItem)
        {
            commandItem.SetCurrentValue(false);
            this.ReportSetAvailable(commandItem);
            if (commandItem.IsEnabled())
            {
                var shapes = new List<QueueSetShape>();
                this.ForEachQueueSetShape(shape => shapes.Add(shape));
                bool found = false;
                QueueShape.AlignmentType alignment = CommonValueFinder.GetCommonValue<QueueShape.AlignmentType, QueueSetShape>(shapes, shape => shape.Alignment, QueueShape.AlignmentType.None, out found);
                if (found)
                {
                    switch (commandItem.GetCommand())
                    {
                        case DorvetecCommand.QueueSetAlignmentNone:
                            commandItem.SetCurrentValue(alignment == QueueShape.AlignmentType.None);
                            break;
                        case DorvetecCommand.QueueSetAlignmentInline:
                            commandItem.SetCurrentValue(alignment == QueueShape.AlignmentType.Inline);
                            break;
                        case DorvetecCommand.QueueSetAlignmentPoint:
                            commandItem.SetCurrentValue(alignment == QueueShape.AlignmentType.Point);
                            break;
                    }
                    return;
                }
                commandItem.SetCurrentValue(false);
            }
        }

        /// <summary>
        /// Toggles NoShift on the selected queue sets by negating the finder's value, the same way
        /// as for single queue shapes.
        /// </summary>
        private void ApplyUnsetFlag(CommandItem commandItem)
        {
            if (this.HasSetAlignmentSupport)
            {
                bool noShift = false;
                bool found = false;
                noShift = !CommonValueFinder.GetCommonValue<bool, QueueSetShape>(this.ForEachQueueSetShape, shape => shape.NoShift, out found);
                this.ForEachQueueSetShape(shape => shape.NoShift = noShift);
            }
        }

        /// <summary>
        /// Follows the same rule as ReportCombinedFlag for queue sets. NoShift can be edited only
        /// when the sets share the answer "not Inline", and the item then shows their shared
        /// NoShift.
        /// </summary>
        private void ReportSetFlag(CommandItem commandItem)
        {
            commandItem.SetCurrentValue(false);
            this.ReportSetAvailable(commandItem);
            if (commandItem.IsEnabled())
            {
                bool found = false;
                bool isInline = CommonValueFinder.GetCommonValue<bool, QueueSetShape>(this.ForEachQueueSetShape, shape => shape.Alignment == QueueShape.AlignmentType.Inline, out found);
                if (!found || isInline)
                {
                    commandItem.SetEnabled(false);
                    return;
                }
                found = false;
                bool noShift = CommonValueFinder.GetCommonValue<bool, QueueSetShape>(this.ForEachQueueSetShape, shape => shape.NoShift, out found);
                if (found)
                {
                    commandItem.SetCurrentValue(noShift);
                    return;
                }
                commandItem.SetCurrentValue(false);
            }
        }

        #endregion

        #region Lines and shapes

        /// <summary>
        /// True when any selected object has display styling (line width, tile texture and line
        /// style). Every line and shape command below uses this as its gate.
        /// </summary>
        private bool HasDoubleValues
        {
            get
            {
                if (this.GetActiveObject() != null)
                {
                    return this.GetActiveObject().GetFacilityView().GetSelection().Exists(obj => obj is IDisplayStyled);
                }
                return false;
            }
        }

        /// <summary>
        /// True when any selected object has a height. Only the height value commands use this
        /// gate.
        /// </summary>
        private bool HasFloatValues
        {
            get
            {
                if (this.GetActiveObject() != null)
                {
                    return this.GetActiveObject().GetFacilityView().GetSelection().Exists(obj => obj is IHeightful);
                }
                return false;
            }
        }

        /// <summary>
        /// Visits every selected object that has display styling, whatever its concrete type,
        /// inside one edit batch.
        /// </summary>
        private void ForEachStyledDisplay(Action<IDisplayStyled> action)
        {
            using (this.GetProjectContext().EditBatches.Begin(null, null))
            {
                if (this.GetActiveObject() != null)
                {
                    this.GetActiveObject().GetFacilityView().GetSelection().ForEach(obj =>
                    {
                        if (obj is IDisplayStyled styled)
                        {
                            action(styled);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Visits every selected object that has a height, inside one edit batch.
        /// </summary>
        private void ForEachHeightful(Action<IHeightful> action)
        {
            using (this.GetProjectContext().EditBatches.Begin(null, null))
            {
                if (this.GetActiveObject() != null)
                {
                    this.GetActiveObject().GetFacilityView().GetSelection().ForEach(obj =>
                    {
                        if (obj is IHeightful heightful)
                        {
                            action(heightful);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Shows the shared height, or null when heights differ or nothing with a height is
        /// selected. The command is disabled in the latter case.
        /// </summary>
        private void ReportFloatValue(CommandItem commandItem)
        {
            if (this.HasFloatValues)
            {
                commandItem.SetEnabled(true);
                bool found = false;
                double height = CommonValueFinder.GetCommonValue<double, IHeightful>(this.ForEachHeightful, item => item.Height, out found);
                if (found)
                {
                    commandItem.SetCurrentValue(height);
                    return;
                }
                commandItem.SetCurrentValue(null);
                return;
            }
            commandItem.SetEnabled(false);
            commandItem.SetCurrentValue(null);
        }

        /// <summary>
        /// Parses the value with float.TryParse, which follows the current culture's number format.
        /// Text that does not parse leaves all heights unchanged; otherwise every selected object
        /// gets the parsed height.
        /// </summary>
        private void ApplyFloatValue(CommandItem commandItem)
        {
            float height = 0f;
            if (this.HasFloatValues && float.TryParse(this.ToStringOrEmpty(commandItem.GetCurrentValue()), out height))
            {
                this.ForEachHeightful(item => item.Height = height);
            }
        }

        /// <summary>
        /// Shows the shared line width with the same enable and null rules as ReportFloatValue, but
        /// gated on styled displays.
        /// </summary>
        private void ReportDoubleValue(CommandItem commandItem)
        {
            if (this.HasDoubleValues)
            {
                commandItem.SetEnabled(true);
                bool found = false;
                double lineWidth = CommonValueFinder.GetCommonValue<double, IDisplayStyled>(this.ForEachStyledDisplay, item => item.LineWidth, out found);
                if (found)
                {
                    commandItem.SetCurrentValue(lineWidth);
                    return;
                }
                commandItem.SetCurrentValue(null);
                return;
            }
            commandItem.SetEnabled(false);
            commandItem.SetCurrentValue(null);
        }

        /// <summary>
        /// Parses the value with double.TryParse and writes it as the line width of every styled
        /// selection. Unparsable text changes nothing.
        /// </summary>
        private void ApplyDoubleValue2(CommandItem commandItem)
        {
            double lineWidth = 0d;
            if (this.HasDoubleValues && double.TryParse(this.ToStringOrEmpty(commandItem.GetCurrentValue()), out lineWidth))
            {
                this.ForEachStyledDisplay(item => item.LineWidth = lineWidth);
            }
        }

        /// <summary>
        /// The item's value is whatever the finder returns for TileTexture. This overload has no
        /// found flag, so there is no separate null case for differing values.
        /// </summary>
        private void ReportBoolValue(CommandItem commandItem)
        {
            if (this.HasDoubleValues)
            {
                commandItem.SetEnabled(true);
                commandItem.SetCurrentValue(CommonValueFinder.GetCommonValue<bool, IDisplayStyled>(this.ForEachStyledDisplay, item => item.TileTexture));
                return;
            }
            commandItem.SetEnabled(false);
            commandItem.SetCurrentValue(null);
        }

        /// <summary>
        /// Switches tiling on for every styled object. It pairs with ReportBoolValue.
        /// </summary>
        private void RefreshDoubleItems(CommandItem commandItem)
        {
            if (this.HasDoubleValues)
            {
                this.ForEachStyledDisplay(this.EnableTileTexture);
            }
        }

        private void EnableTileTexture(IDisplayStyled item)
        {
            item.TileTexture = true;
        }

        private void DisableTileTexture(IDisplayStyled item)
        {
            item.TileTexture = false;
        }

        /// <summary>
        /// The opposite choice to ReportBoolValue: it reports the finder's value for the negated
        /// TileTexture, so this command and that one show opposite states.
        /// </summary>
        private void ReportBoolSelection(CommandItem commandItem)
        {
            if (this.HasDoubleValues)
            {
                commandItem.SetEnabled(true);
                commandItem.SetCurrentValue(CommonValueFinder.GetCommonValue<bool, IDisplayStyled>(this.ForEachStyledDisplay, item => !item.TileTexture));
                return;
            }
            commandItem.SetEnabled(false);
            commandItem.SetCurrentValue(null);
        }

        /// <summary>
        /// Switches tiling off for every styled object. It pairs with ReportBoolSelection.
        /// </summary>
        private void RefreshDoubleItemsAlt(CommandItem commandItem)
        {
            if (this.HasDoubleValues)
            {
                this.ForEachStyledDisplay(this.DisableTileTexture);
            }
        }

        /// <summary>
        /// Dot and Dash commands map to their own styles. Every other command id maps to Solid,
        /// which is also how the solid-line command gets its style.
        /// </summary>
        private LineStyle LineStyleFromCommand(DorvetecCommand command)
        {
            LineStyle lineStyle = LineStyle.Solid;
            if (command == DorvetecCommand.DotLineStyle)
            {
                lineStyle = LineStyle.Dot;
            }
            else if (command == DorvetecCommand.DashLineStyle)
            {
                lineStyle = LineStyle.Dash;
            }
            return lineStyle;
        }

        private void ReportLineStyleFlag(CommandItem commandItem)
        {
            if (this.HasDoubleValues)
            {
                commandItem.SetEnabled(true);
                // The command is checked from the finder's answer to whether each object's line
                // style matches the style for this command id.
                commandItem.SetCurrentValue(CommonValueFinder.GetCommonValue<bool, IDisplayStyled>(this.ForEachStyledDisplay, item => item.LineStyle == this.LineStyleFromCommand(commandItem.GetCommand())));
                return;
            }
            commandItem.SetEnabled(false);
            commandItem.SetCurrentValue(null);
        }

        /// <summary>
        /// Writes the style chosen by the command id to every styled object. A command that is
        /// neither Dot nor Dash writes Solid.
        /// </summary>
        private void ApplyLineStyleCommand(CommandItem commandItem)
        {
            if (this.HasDoubleValues)
            {
                this.ForEachStyledDisplay(item => item.LineStyle = this.LineStyleFromCommand(commandItem.GetCommand()));
            }
        }

        #endregion

        #region Editing lock

        /// <summary>
        /// True when any selected object supports edit locking.
        /// </summary>
        private bool HasOsItems
        {
            get
            {
                if (this.GetActiveObject() != null)
                {
                    return this.GetActiveObject().GetFacilityView().GetSelection().Exists(obj => obj is ILockable);
                }
                return false;
            }
        }

        /// <summary>
        /// Runs the action on each lockable item inside one edit batch. It enumerates GetOsItems,
        /// so the selection is read when the loop starts.
        /// </summary>
        private void ForEachOsItem(Action<ILockable> action)
        {
            using (this.GetProjectContext().EditBatches.Begin(null, null))
            {
                foreach (ILockable item in this.GetOsItems)
                {
                    action(item);
                }
            }
        }

        /// <summary>
        /// Returns a lazy filter over the selection. Each enumeration queries the selection again,
        /// and with no active object it is empty.
        /// </summary>
        private IEnumerable<ILockable> GetOsItems
        {
            get
            {
                if (this.GetActiveObject() != null)
                {
                    return this.GetActiveObject().GetFacilityView().GetSelection().GetItems().OfType<ILockable>();
                }
                return Enumerable.Empty<ILockable>();
            }
        }

        /// <summary>
        /// Shows the shared EditsLocked value, using false as the finder's default, or null when
        /// none is found. With no lockable items the command is disabled and cleared.
        /// </summary>
        private void ReportOsPresence(CommandItem commandItem)
        {
            if (this.HasOsItems)
            {
                commandItem.SetEnabled(true);
                bool found = false;
                bool locked = CommonValueFinder.GetCommonValue<bool, ILockable>(this.GetOsItems, item => item.EditsLocked, false, out found);
                if (found)
                {
                    commandItem.SetCurrentValue(locked);
                }
                else
                {
                    commandItem.SetCurrentValue(null);
                }
            }
            else
            {
                commandItem.SetEnabled(false);
                commandItem.SetCurrentValue(null);
            }
            // Availability follows the enabled state, so the command is available exactly when a
            // lockable item is selected.
            commandItem.SetAvailable(commandItem.IsEnabled());
        }

        /// <summary>
        /// Toggles locking. When the finder reports a shared value, every item gets its opposite;
        /// otherwise every item is locked, because locked starts as true. For example, all unlocked
        /// becomes all locked, and all locked becomes all unlocked.
        /// </summary>
        private void ApplyOsPresence(CommandItem commandItem)
        {
            if (this.HasOsItems)
            {
                bool locked = true;
                bool found = false;
                bool current = CommonValueFinder.GetCommonValue<bool, ILockable>(this.GetOsItems, item => item.EditsLocked, false, out found);
                if (found)
                {
                    locked = !current;
                }
                this.ForEachOsItem(item => item.EditsLocked = locked);
            }
        }

        #endregion

        #region Parent rotation

        /// <summary>
        /// Counts only rotation behaviors that support a location change under parent rotation.
        /// Behaviors without that support don't enable the command.
        /// </summary>
        private bool HasOdItems
        {
            get
            {
                if (this.GetActiveObject() != null)
                {
                    return this.GetActiveObject().GetFacilityView().GetSelection().Exists(obj => obj is IRotationBehavior rotation && rotation.SupportsRotationChangesLocation);
                }
                return false;
            }
        }

        /// <summary>
        /// Runs the action on each rotation behavior from GetOdItems inside one edit batch, so
        /// unsupported behaviors are never written.
        /// </summary>
        private void ForEachOdItem(Action<IRotationBehavior> action)
        {
            using (this.GetProjectContext().EditBatches.Begin(null, null))
            {
                foreach (IRotationBehavior item in this.GetOdItems)
                {
                    action(item);
                }
            }
        }

        /// <summary>
        /// Uses the same filter as HasOdItems, so the read in the report and the write in the apply
        /// both see the same kind of object.
        /// </summary>
        private IEnumerable<IRotationBehavior> GetOdItems
        {
            get
            {
                if (this.GetActiveObject() != null)
                {
                    return this.GetActiveObject().GetFacilityView().GetSelection().GetItems().OfType<IRotationBehavior>().Where(item => item.SupportsRotationChangesLocation);
                }
                return Enumerable.Empty<IRotationBehavior>();
            }
        }

        /// <summary>
        /// Shows the shared ParentRotationChangesLocation value, defaulting to false, or null when
        /// none is found. Availability follows enabled, just as for locking.
        /// </summary>
        private void ReportOdPresence(CommandItem commandItem)
        {
            if (this.HasOdItems)
            {
                commandItem.SetEnabled(true);
                bool found = false;
                bool changesLocation = CommonValueFinder.GetCommonValue<bool, IRotationBehavior>(this.GetOdItems, item => item.ParentRotationChangesLocation, false, out found);
                if (found)
                {
                    commandItem.SetCurrentValue(changesLocation);
                }
                else
                {
                    commandItem.SetCurrentValue(null);
                }
            }
            else
            {
                commandItem.SetEnabled(false);
                commandItem.SetCurrentValue(null);
            }
            commandItem.SetAvailable(commandItem.IsEnabled());
        }

        /// <summary>
        /// Toggles ParentRotationChangesLocation. With a shared value it flips; otherwise it sets
        /// true on every supporting item.
        /// </summary>
        private void ApplyOdPresence(CommandItem commandItem)
        {
            if (this.HasOdItems)
            {
                bool changesLocation = true;
                bool found = false;
                bool current = CommonValueFinder.GetCommonValue<bool, IRotationBehavior>(this.GetOdItems, item => item.ParentRotationChangesLocation, false, out found);
                if (found)
                {
                    changesLocation = !current;
                }
                this.ForEachOdItem(item => item.ParentRotationChangesLocation = changesLocation);
            }
        }

        /// <summary>
        /// The orientation counterpart of HasOdItems. It is filtered on support for orientation
        /// changes, so a behavior may qualify for one of the two commands and not the other.
        /// </summary>
        private bool HasOdSecondItems
        {
            get
            {
                if (this.GetActiveObject() != null)
                {
                    return this.GetActiveObject().GetFacilityView().GetSelection().Exists(obj => obj is IRotationBehavior rotation && rotation.SupportsRotationChangesOrientation);
                }
                return false;
            }
        }

        /// <summary>
        /// Runs the action on each orientation-capable rotation behavior inside one edit batch.
        /// </summary>
        private void ForEachOdSecondItem(Action<IRotationBehavior> action)
        {
            using (this.GetProjectContext().EditBatches.Begin(null, null))
            {
                foreach (IRotationBehavior item in this.GetOdSecondItems)
                {
                    action(item);
                }
            }
        }

        /// <summary>
        /// Lazily filters the selection to rotation behaviors that support orientation changes
        /// under parent rotation.
        /// </summary>
        private IEnumerable<IRotationBehavior> GetOdSecondItems
        {
            get
            {
                if (this.GetActiveObject() != null)
                {
                    return this.GetActiveObject().GetFacilityView().GetSelection().GetItems().OfType<IRotationBehavior>().Where(item => item.SupportsRotationChangesOrientation);
                }
                return Enumerable.Empty<IRotationBehavior>();
            }
        }

        /// <summary>
        /// Shows the shared ParentRotationChangesOrientation value, or null when none is found, and
        /// disables the command when no orientation-capable item is selected.
        /// </summary>
        private void ReportOdSecondPresence(CommandItem commandItem)
        {
            if (this.HasOdSecondItems)
            {
                commandItem.SetEnabled(true);
                bool found = false;
                bool changesOrientation = CommonValueFinder.GetCommonValue<bool, IRotationBehavior>(this.GetOdSecondItems, item => item.ParentRotationChangesOrientation, false, out found);
                if (found)
                {
                    commandItem.SetCurrentValue(changesOrientation);
                }
                else
                {
                    commandItem.SetCurrentValue(null);
                }
            }
            else
            {
                commandItem.SetEnabled(false);
                commandItem.SetCurrentValue(null);
            }
            commandItem.SetAvailable(commandItem.IsEnabled());
        }

        /// <summary>
        /// Toggles ParentRotationChangesOrientation with the same rule as ApplyOdPresence: flip a
        /// shared value, otherwise set true everywhere.
        /// </summary>
        private void ApplyOdSecondPresence(CommandItem commandItem)
        {
            if (this.HasOdSecondItems)
            {
                bool changesOrientation = true;
                bool found = false;
                bool current = CommonValueFinder.GetCommonValue<bool, IRotationBehavior>(this.GetOdSecondItems, item => item.ParentRotationChangesOrientation, false, out found);
                if (found)
                {
                    changesOrientation = !current;
                }
                this.ForEachOdSecondItem(item => item.ParentRotationChangesOrientation = changesOrientation);
            }
        }

        #endregion

        #region External view

        /// <summary>
        /// True when any selected object offers the external-view option.
        /// </summary>
        private bool HasOwItems
        {
            get
            {
                if (this.GetActiveObject() != null)
                {
                    return this.GetActiveObject().GetFacilityView().GetSelection().Exists(obj => obj is IExternalViewOption);
                }
                return false;
            }
        }

        /// <summary>
        /// Runs the action on each external-view option item inside one edit batch.
        /// </summary>
        private void ForEachOwItem(Action<IExternalViewOption> action)
        {
            using (this.GetProjectContext().EditBatches.Begin(null, null))
            {
                foreach (IExternalViewOption item in this.GetOwItems)
                {
                    action(item);
                }
            }
        }

        private IEnumerable<IExternalViewOption> GetOwItems
        {
            get
            {
                if (this.GetActiveObject() != null)
                {
                    return this.GetActiveObject().GetFacilityView().GetSelection().GetItems().OfType<IExternalViewOption>();
                }
                return Enumerable.Empty<IExternalViewOption>();
            }
        }

        /// <summary>
        /// Shows the shared UseInExternalView value, defaulting to false, or null when none is
        /// found.
        /// </summary>
        private void ReportOwPresence(CommandItem commandItem)
        {
            if (this.HasOwItems)
            {
                commandItem.SetEnabled(true);
                bool found = false;
                bool useInExternalView = CommonValueFinder.GetCommonValue<bool, IExternalViewOption>(this.GetOwItems, item => item.UseInExternalView, false, out found);
                if (found)
                {
                    commandItem.SetCurrentValue(useInExternalView);
                }
                else
                {
                    commandItem.SetCurrentValue(null);
                }
            }
            else
            {
                commandItem.SetEnabled(false);
                // Unlike the lock and rotation reports, a disabled command here is left unchecked
                // (false) instead of null.
                commandItem.SetCurrentValue(false);
            }
            commandItem.SetAvailable(commandItem.IsEnabled());
        }

        /// <summary>
        /// Toggles UseInExternalView: a shared value is flipped, and with no shared value every
        /// item is switched on.
        /// </summary>
        private void ApplyOwPresence(CommandItem commandItem)
        {
            if (this.HasOwItems)
            {
                bool useInExternalView = true;
                bool found = false;
                bool current = CommonValueFinder.GetCommonValue<bool, IExternalViewOption>(this.GetOwItems, item => item.UseInExternalView, false, out found);
                if (found)
                {
                    useInExternalView = !current;
                }
                this.ForEachOwItem(item => item.UseInExternalView = useInExternalView);
            }
        }

        /// <summary>
        /// Checks for any QueueShape without the HasItems pre-check that HasAlignedItems makes. On
        /// an empty selection the result is the same false.
        /// </summary>
        private bool HasAhItems
        {
            get
            {
                if (this.GetActiveObject() != null)
                {
                    return this.GetActiveObject().GetFacilityView().GetSelection().Exists(obj => obj is QueueShape);
                }
                return false;
            }
        }

        /// <summary>
        /// Runs the action on each selected queue shape inside one edit batch.
        /// </summary>
        private void ForEachAhItem(Action<QueueShape> action)
        {
            using (this.GetProjectContext().EditBatches.Begin(null, null))
            {
                foreach (QueueShape item in this.GetAhItems)
                {
                    action(item);
                }
            }
        }

        private IEnumerable<QueueShape> GetAhItems
        {
            get
            {
                if (this.GetActiveObject() != null)
                {
                    return this.GetActiveObject().GetFacilityView().GetSelection().GetItems().OfType<QueueShape>();
                }
                return Enumerable.Empty<QueueShape>();
            }
        }

        /// <summary>
        /// Shows whether the selected queue lines are externally visible. The finder's default here
        /// is true, unlike the false default used by the other toggles. A disabled command is left
        /// unchecked.
        /// </summary>
        private void ReportAhPresence(CommandItem commandItem)
        {
            if (this.HasAhItems)
            {
                commandItem.SetEnabled(true);
                bool found = false;
                bool visible = CommonValueFinder.GetCommonValue<bool, QueueShape>(this.GetAhItems, item => item.QueueLineExternallyVisible, true, out found);
                if (found)
                {
                    commandItem.SetCurrentValue(visible);
                }
                else
                {
                    commandItem.SetCurrentValue(null);
                }
            }
            else
            {
                commandItem.SetEnabled(false);
                commandItem.SetCurrentValue(false);
            }
            commandItem.SetAvailable(commandItem.IsEnabled());
        }

        /// <summary>
        /// Toggles QueueLineExternallyVisible: a shared value is flipped, and with no shared value
        /// every queue line is made visible.
        /// </summary>
        private void ApplyAhPresence(CommandItem commandItem)
        {
            if (this.HasAhItems)
            {
                bool visible = true;
                bool found = false;
                bool current = CommonValueFinder.GetCommonValue<bool, QueueShape>(this.GetAhItems, item => item.QueueLineExternallyVisible, true, out found);
                if (found)
                {
                    visible = !current;
                }
                this.ForEachAhItem(item => item.QueueLineExternallyVisible = visible);
            }
        }

        #endregion

        #region Move

        /// <summary>
        /// Returns the selected object only when the current view's selection is exactly one
        /// non-null object; otherwise null. The commands below use this to require a single target.
        /// </summary>
        private IPositionedObject CurrentModelObject
        {
            get
            {
                // Read once into a local so the null check and the later calls use the same view
                // content.
                NamedViewsFactory views = this.ResolvedViewContent;
                if (views != null && views.GetCurrentView().GetSelection().IsSingle() && views.GetCurrentView().GetSelection().GetFirst() != null)
                {
                    return views.GetCurrentView().GetSelection().GetFirst();
                }
                return null;
            }
        }

        /// <summary>
        /// Enables, and makes available, the command only while CurrentModelObject finds a single
        /// selected object.
        /// </summary>
        private void ReportHasModel(CommandItem commandItem)
        {
            commandItem.SetEnabled(this.CurrentModelObject != null);
            commandItem.SetAvailable(commandItem.IsEnabled());
        }

        /// <summary>
        /// Builds the move submenu with three entries, in this order: latitude/longitude, address
        /// and current location. Each entry carries the command it raises.
        /// </summary>
        private object BuildMoveOptions(CommandItem commandItem)
        {
            return new List<IMenuItem>
            {
                new CommandMenuItem(LocalizedStrings.MoveObjectToLatLon(), DorvetecCommand.MoveObjectViaLatitudeLongitude, null),
                new CommandMenuItem(LocalizedStrings.MoveObjectToAddress(), DorvetecCommand.MoveObjectViaAddress, null),
                new CommandMenuItem(LocalizedStrings.MoveObjectToCurrentLocation(), DorvetecCommand.MoveObjectViaCurrentLocation, null)
            };
        }

        #endregion
    }
}
