/*
 * Refreshes and runs the commands of the project controller, each handler taking the CommandItem
 * being updated or executed. State handlers set the item's enabled, visible, available flag and
 * current value from the active view, active link, dashboard selection or engine, and action
 * handlers then act on the same objects. Many simple handlers only pass a DelegateCache
 * setter/getter pair, or the item and a DelegateCache predicate, to A. Symbol handlers call
 * SetLayerFromFilter first and can only narrow the result it leaves. Thumbnails share
 * previewImage, infoImage and outputBuffer between refreshes, and the token-state editor handlers
 * all go through ActiveEditor().
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Dorvetec;
using Dorvetec.Subdermal;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using Engine;
using Displays;
using Csv;
using Logs;
using Editing;
using AgentModel;
using AgentPopulations;
using App.ListViews;
using App.Tokens;
using App.Facility;
using App.Properties;
using App.Drawing;
using App.Commands;
using App.Containers;
using App.Experimentation;
using App.Tables;
using App.Inventory;
using App.Elements;
using App.Bindings;
using App.FunctionBases;
using App.Model;
using App.ViewStates;
using App.Expressions3;
using App.ResourceLogs;
using App.Support2;
using ChartSettings = AgentModel.ChartSettings;

namespace Commands
{
	internal sealed partial class ProjectController : IDisposable
	{
    /// <summary>
    /// View type that ActiveEditor and UpdateModelViewFlag compare against, so the token-state
    /// handlers act only while that view is the active one.
    /// </summary>
    private const ModelViewType ActiveEditorViewType = (ModelViewType)24;

    /// <summary>The grid of the active view: the primary view setting (DelegateCache's SetPrimaryFlag sets the grid).</summary>
    public void ViewGrid(CommandItem oa)
	{
		A(DelegateCache.Instance.SetPrimaryFlag, DelegateCache.Instance.IsPrimaryFlag, true);
	}

    public void EnableWhenGrid(CommandItem oa)
	{
		// State handlers of this shape pass the item itself and a DelegateCache predicate to A,
		// unlike ViewGrid, which passes a setter, a getter and true.
		A(oa, DelegateCache.Instance.IsPrimaryEnabled);
	}

    public void EnableWhenSelected(CommandItem oa)
	{
		A(oa, DelegateCache.Instance.IsSecondaryEnabled);
	}

    public void ToggleModifierState(CommandItem oa)
	{
		// The first branch runs only when the engine's f() result is Cancelled and the host's
		// current modifier keys include ciP. A null host or input helper makes the ?? yield false,
		// so the normal flag update in the else branch runs instead.
		if (this.GetEngine().f() == ProcessState.Cancelled && (this.host?.InputHelper?.CurrentModifierKeys.HasFlag(ColumnFlags.ciP) ?? false))
		{
			// Writes back the inverse of the project's ae() value through its A, then
			// NotifyChanged so listeners see the change.
			GetActiveView().GetProject().A(!GetActiveView().GetProject().ae());
			GetActiveView().GetProject().NotifyChanged(null, null, true);
		}
		else
		{
			A(DelegateCache.Instance.SetSecondaryFlag, DelegateCache.Instance.IsTertiaryFlag, true);
		}
	}

    public void UpdateViewOnSelect(CommandItem oa)
	{
		A(DelegateCache.Instance.SetTertiaryFlag, DelegateCache.Instance.IsQuaternaryFlag, true);
		// After the flag update, an ObjectView returned by V() gets its animation setting from the
		// dashboard element's link-label visibility; any other view type is left alone.
		if (GetActiveDashboardElement().V() is ObjectView)
		{
			(GetActiveDashboardElement().V() as ObjectView).SetAnimationEnabled(GetActiveDashboardElement().GetLinkLabelsVisible());
		}
	}

    public void EnableWhenLinked(CommandItem oa)
	{
		A(DelegateCache.Instance.SetQuaternaryFlag, DelegateCache.Instance.IsQuinaryFlag, true);
	}

    public void EnableWhenVisible(CommandItem oa)
	{
		A(DelegateCache.Instance.SetQuinaryFlag, DelegateCache.Instance.IsSenaryFlag, true);
	}

    public void EnableWhenEditable(CommandItem oa)
	{
		A(DelegateCache.Instance.SetSenaryFlag, DelegateCache.Instance.IsSeptenaryFlag, true);
	}

    public void EnableWhenValid(CommandItem oa)
	{
		A(oa, DelegateCache.Instance.IsTertiaryEnabled);
	}

    public void EnableWhenConnected(CommandItem oa)
	{
		A(oa, DelegateCache.Instance.IsQuaternaryEnabled);

		// This check runs after A, so it can only disable: an item that A enabled is turned off
		// again while the active view hides its labels, and an item already disabled stays
		// disabled.
		if (oa.IsEnabled() && !GetActiveView().GetLabelsVisible())
		{
			oa.SetEnabled(false);
		}
	}

    public void EnableWhenLocked(CommandItem oa)
	{
		A(oa, DelegateCache.Instance.IsQuinaryEnabled);
	}

    public void EnableWhenHidden(CommandItem oa)
	{
		A(oa, DelegateCache.Instance.IsSenaryEnabled);
	}

    public void EnableWhenReadOnly(CommandItem oa)
	{
		A(oa, DelegateCache.Instance.IsSeptenaryEnabled);
	}

    public void DisableWhenPending(CommandItem oa)
	{
		// Passes false where the neighbouring setter/getter handlers pass true.
		A(DelegateCache.Instance.SetSenaryEnabled, DelegateCache.Instance.IsOctonaryFlag, false);
	}

    public void EnableWhenActive(CommandItem oa)
	{
		A(oa, DelegateCache.Instance.IsOctonaryEnabled);
	}

    public void EnableWhenDirty(CommandItem oa)
	{
		A(DelegateCache.Instance.SetSeptenaryFlag, DelegateCache.Instance.I, true);
	}

    public void EnableWhenNamed(CommandItem oa)
	{
		A(oa, DelegateCache.Instance.i);
	}

    public void EnableWhenSaved(CommandItem oa)
	{
		A(DelegateCache.Instance.e, DelegateCache.Instance.IsVisible, true);
	}

    public void EnableWhenRunning(CommandItem oa)
    {
        A(oa, DelegateCache.Instance.j);
    }

    private void EnableWhenPaused(CommandItem oa)
	{
		A(DelegateCache.Instance.SetVisible, DelegateCache.Instance.IsLocked, true);
	}

    private void EnableWhenStopped(CommandItem oa)
	{
		A(oa, DelegateCache.Instance.k);
	}

    private void EnableWhenQueued(CommandItem oa)
	{
		A(DelegateCache.Instance.SetLocked, DelegateCache.Instance.L, true);
	}

    private void EnableWhenBusy(CommandItem oa)
	{
		A(oa, DelegateCache.Instance.l);
	}

    private void EnableWhenOpen(CommandItem oa)
	{
		A(DelegateCache.Instance.G, DelegateCache.Instance.M, true);
	}

    private void EnableWhenClosed(CommandItem oa)
	{
		A(oa, DelegateCache.Instance.m);
	}

    private void EnableWhenChecked(CommandItem oa)
    {
        A(DelegateCache.Instance.g, DelegateCache.Instance.N, true);
    }

    private void EnableWhenMarked(CommandItem oa)
    {
        A(oa, DelegateCache.Instance.n);
    }

    private void EnableWhenRemovable(CommandItem oa)
    {
        A(DelegateCache.Instance.H, DelegateCache.Instance.O, true);
    }

    private void EnableWhenMovable(CommandItem oa)
    {
        A(oa, DelegateCache.Instance.o);
    }

    private void EnableWhenCopyable(CommandItem oa)
    {
        A(DelegateCache.Instance.h, DelegateCache.Instance.P, true);
    }

    private void EnableWhenPasteable(CommandItem oa)
    {
        A(oa, DelegateCache.Instance.p);
    }

    private void ToggleFlagState(CommandItem oa)
    {
        if (ResolvedViewContent == null)
        {
            return;
        }
        // Inverts the flag state of C() on the resolved view content; nothing happens when there
        // is no resolved content.
        ResolvedViewContent.C().SetFlagState(!ResolvedViewContent.C().GetFlagState());
    }

    private void UpdateFlagState(CommandItem oa)
    {
        // The item starts disabled and is enabled only when ResolvedViewContent exists. The
        // current value is then read only in the enabled case, so the null case never reaches C().
        oa.SetEnabled(false);
        if (ResolvedViewContent != null)
        {
            oa.SetEnabled(true);
        }
        if (oa.IsEnabled() == true)
        {
            oa.SetCurrentValue(ResolvedViewContent.C().GetFlagState());
        }
    }

    private void EnableWhenEnabledFlag(CommandItem oa)
    {
        A(DelegateCache.Instance.I, DelegateCache.Instance.Q, true);
    }

    private void EnableWhenExportable(CommandItem oa)
    {
        A(oa, DelegateCache.Instance.q);
    }

    public void ShowPrimaryView(CommandItem oa)
    {
        if (GetActiveView() == null)
        {
            return;
        }

        // Frames all content in the active view; with no active view the command does nothing.
        GetActiveView().FrameAll();
    }

    public void ShowSecondaryView(CommandItem oa)
    {
        if (GetActiveView() == null)
        {
            return;
        }

        GetActiveView().RotateView();
    }

    private void SetFalseState(CommandItem oa)
    {
        oa.SetCurrentValue(false);
    }

    private void ClearFalseState(CommandItem oa)
    {
        oa.SetCurrentValue(false);
    }

    private void IgnoreCommandA(CommandItem oa)
    {
    }

    private void IgnoreCommandB(CommandItem oa)
    {
    }

    private void SetColor(CommandItem oa)
    {
        if (GetActiveView() != null)
        {
            // The current value is unboxed as Color, so it must hold a boxed Color; any other
            // value, or null, throws.
            GetActiveView().SetBackgroundColor(((Color)oa.GetCurrentValue()));
        }
    }

    private void UpdateColorState(CommandItem oa)
    {
        // QueryHasActiveView sets the item's state first. The swatch is then rebuilt from the
        // view's background colour, or from Color.Empty when no view is active, and exitTracker's
        // swatch becomes the item's current value.
        QueryHasActiveView(oa);

        if (GetActiveView() != null)
        {
            exitTracker.ApplyColor(GetActiveView().GetBackgroundColor());
        }
        else
        {
            exitTracker.ApplyColor(Color.Empty);
        }
        oa.SetCurrentValue(exitTracker.GetSwatch());
    }

    private void UpdateAutoState(CommandItem oa)
    {
        // The value defaults to false. QueryHasActiveView then sets enabled, CanChangeAuto can
        // narrow it, and IsAuto is read only if the item is still enabled. For example, an active
        // view whose defaults cannot change auto gives a disabled item with value false.
        oa.SetCurrentValue(false);
        QueryHasActiveView(oa);

        if (oa.IsEnabled() == true)
        {
            oa.SetEnabled(this.GetActiveView().GetProject().GetDrawingDefaults().CanChangeAuto());
        }
        if (oa.IsEnabled() == true)
        {
            oa.SetCurrentValue(this.GetActiveView().GetProject().GetDrawingDefaults().IsAuto());
        }
    }

    private void ToggleAutoState(CommandItem oa)
    {
        if (this.GetActiveView() == null)
        {
            return;
        }
        // Inverts the auto setting of the project's drawing defaults, reading and writing the same
        // defaults object.
        this.GetActiveView().GetProject().GetDrawingDefaults().SetAuto(!GetActiveView().GetProject().GetDrawingDefaults().IsAuto());
    }

    private void CommitView(CommandItem oa)
    {
        if (GetActiveLink() == null)
        {
            return;
        }

        GetActiveLink().AddAdditionalSymbol();
    }

    private void EnableWhenSymbolsAvailable(CommandItem oa)
    {
        // SetLayerFromFilter sets the starting state. Each guard below only disables: no link, a
        // selection that is not exactly one item, an item that is not a ChartSettings, or a chart
        // without a current look. When every guard passes, the state from SetLayerFromFilter
        // stays.
        SetLayerFromFilter(oa);
        if (this.GetActiveLink() == null)
        {
            oa.SetEnabled(false);
            return;
        }
        if (this.GetActiveLink().GetFacilityHost().GetSelection().IsSingle() == false)
        {
            oa.SetEnabled(false);
            return;
        }
        if ((!(this.GetActiveLink().GetFacilityHost().GetSelection().GetFirst() is ChartSettings)))
        {
            oa.SetEnabled(false);
            return;
        }
        if (((ChartSettings)this.GetActiveLink().GetFacilityHost().GetSelection().GetFirst()).HasCurrentLook() == false)
        {
            oa.SetEnabled(false);
            return;
        }
    }

    private void IgnoreFlagCommand(CommandItem oa)
    {
    }

    private void UpdateSymbolThumbnail(CommandItem oa)
    {
        SetLayerFromFilter(oa);
        // The enabled state is narrowed to charts with more than one symbol (Ct() > 1) and a
        // current look, so a chart with Ct() of 1 leaves the item disabled.
        if (oa.IsEnabled() == true)
        {
            ChartSettings aKBView = (ChartSettings)this.GetActiveLink().GetFacilityHost().GetSelection().GetFirst();
            oa.SetEnabled(((aKBView.Ct() > 1) && (aKBView.HasCurrentLook())));
        }
        // Defaults 0 and 1 are used when there is no single selected chart, so the identifier is
        // formatted with 1 and 1.
        int index = 0;
        int total = 1;
        if (this.GetActiveLink() != null)
        {
            if (this.GetActiveLink().GetFacilityHost().GetSelection().IsSingle() == true && (this.GetActiveLink().GetFacilityHost().GetSelection().GetFirst() is ChartSettings))
            {
                ChartSettings aKBView = (ChartSettings)this.GetActiveLink().GetFacilityHost().GetSelection().GetFirst();
                // Clamps keep the label in range: a negative CurrentSymbolIndex becomes 0 and a
                // Ct() below 1 becomes 1. The image is fetched only when Cs() holds an entry at
                // that index.
                index = Math.Max(0, aKBView.CurrentSymbolIndex);
                total = Math.Max(1, aKBView.Ct());

                if (aKBView.Cs() != null && aKBView.Cs().Count > index)
                {
                    Image newimage = aKBView.Cs()[index].A(outputBuffer, 128, 128);
                    // Reference comparison: a new thumbnail is made only when the image returned
                    // differs from the cached previewImage. Otherwise the infoImage from an
                    // earlier refresh is reused, which saves scaling on every state update.
                    if (newimage != this.previewImage)
                    {
                        this.previewImage = newimage;
                        this.infoImage = (Image)this.previewImage.GetThumbnailImage(ThumbnailSize, ThumbnailSize, (Image.GetThumbnailImageAbort)null, IntPtr.Zero);
                    }
                }
            }
        }

        oa.SetIdentifier(string.Format(LocalizedStrings.SelectSymbolIdentifier, (index + 1), total));
        // infoImage is set even when nothing is selected, so the item may show the thumbnail kept
        // from a previous selection.
        oa.SetCurrentValue(this.infoImage);
    }

    /// <summary>
    /// Exposes outputBuffer, the IHostProvider passed to each symbol's A call when
    /// UpdateSymbolThumbnail and BuildSymbolMenuItems make images; SetThumbnailSource replaces it,
    /// and later refreshes use the new one.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    public IHostProvider ThumbnailSource()
	{
		return this.outputBuffer; }
		public void SetThumbnailSource(IHostProvider oa)
		{ this.outputBuffer = oa; }
        /// <summary>
        /// Every path returns a List&lt;IMenuItem&gt;, so guard failures give an empty list, never
        /// null.
        /// </summary>
        private object BuildSymbolMenuItems(CommandItem oa)
    {
        // This builds a list of all the symbol stuff currently in the model, to populate the context menu with it.

        List<IMenuItem> symbolContextItemList = new List<IMenuItem>();

        if (GetActiveLink() == null)
        {
            return symbolContextItemList;
        }

        if (GetActiveLink().GetFacilityHost().GetSelection().IsSingle() == false)
        {
            return symbolContextItemList;
        }

        if ((GetActiveLink().GetFacilityHost().GetSelection().GetFirst() is ChartSettings) == false)
        {
            return symbolContextItemList;
        }

        ChartSettings aKBView = (ChartSettings)GetActiveLink().GetFacilityHost().GetSelection().GetFirst();
        string[] mappedSymbols = null;
        string stypeName = aKBView.GetLookNamesSource();
        // The look-names source is expected as "Object.DataRow". Any other number of dot-separated
        // parts, a blank string or a null Cm() leaves mappedSymbols null, and items are then
        // labelled with bare indices.
        if (string.IsNullOrWhiteSpace(stypeName) == false && aKBView.Cm() != null)
        {
            // The property contains the name of the object and data row that can be used
            // to provide lookup values that coresponds to the numeric indices being used
            // in the properties.
            string[] stypeDef = stypeName.Split('.');
            if (stypeDef.Length == 2)
            {
                string stypeObject = stypeDef[0];
                string stypeDataRow = stypeDef[1];
                FacilityModel oModel = aKBView.Cm().dVy as FacilityModel;
                // Walks from the chart's model up through ParentFacility until a name matches
                // under NameComparer.a. A match whose row is not a ResourceVariable stops the
                // search with no names, and running past the root also leaves no names.
                while (oModel != null)
                {
                    if (NameComparer.a(stypeObject, oModel.Name) == true)
                    {
                        ResourceVariable staticData = oModel.GetStates().D(stypeDataRow) as ResourceVariable;
                        if (staticData == null)
                        {
                            break;
                        }
                        mappedSymbols = staticData.GetListValues();
                        break;
                    }
                    oModel = oModel.ParentFacility;
                }
            }
        }

        int i = 0;
        // For example, list values ["Red", "Green"] with three symbols label the items "Red (0)",
        // "Green (1)" and "2"; names past the end of the list fall back to the index.
        foreach (IStaticSymbol image in aKBView.Cs())
        {
            Image m = image.A(outputBuffer, 128, 128);
            m = (Image)m.GetThumbnailImage(ThumbnailSize, ThumbnailSize, (Image.GetThumbnailImageAbort)null, IntPtr.Zero);
            string displayName = i.ToString();
            if (mappedSymbols != null && i < mappedSymbols.Length)
            {
                displayName = string.Format("{0} ({1})", mappedSymbols[i], i.ToString());
            }
            // Each item carries the boxed int index as its value under SwitchActiveSymbol;
            // SetActiveSymbol unboxes it again.
            symbolContextItemList.Add(new CommandMenuItem(displayName, DorvetecCommand.SwitchActiveSymbol, (object)i, m));
            i++;
        }
        return symbolContextItemList;
    }

    private void SetActiveSymbol(CommandItem oa)
    {
        if (this.GetActiveLink() == null)
        {
            return;
        }

        // The value must be a boxed int. The invariant culture keeps the index string
        // culture-neutral, for example "12", before it is passed to SelectActiveLook.
        GetActiveLink().SelectActiveLook(((int)oa.GetCurrentValue()).ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    private void EnableWhenMultiSymbol(CommandItem oa)
    {
        SetLayerFromFilter(oa);
        // Same narrowing as the symbol thumbnail: enabled only for a chart with more than one
        // symbol and a current look, applied on top of SetLayerFromFilter.
        if (oa.IsEnabled() == true)
        {
            ChartSettings aKBView = (ChartSettings)this.GetActiveLink().GetFacilityHost().GetSelection().GetFirst();
            oa.SetEnabled(((aKBView.Ct() > 1) && (aKBView.HasCurrentLook())));
        }
    }

    private void ResetActiveView(CommandItem oa)
    {
        if (GetActiveLink() == null)
        {
            return;
        }

        // Removes the active symbol from the active link; with no link the command does nothing.
        GetActiveLink().RemoveActiveSymbol();
    }

    private void EnableWhenSymbolCountAbove(CommandItem oa)
    {
        SetLayerFromFilter(oa);
        if (oa.IsEnabled() == true)
        {
            ChartSettings aKBView = (ChartSettings)this.GetActiveLink().GetFacilityHost().GetSelection().GetFirst();
            oa.SetEnabled(((aKBView.Ct() > 1) && (aKBView.HasCurrentLook())));
        }
    }

    private void ReloadView(CommandItem oa)
    {
        if (GetActiveLink() == null)
        {
            return;
        }

        // Resets the active link's symbol to the external symbol; with no link the command does
        // nothing.
        GetActiveLink().ResetActiveSymbolToExternal();
    }

    private void UpdateSymbolMetadata(CommandItem oa)
    {
        // Hidden by default. Once SetLayerFromFilter leaves the item enabled, it shows when the
        // chart has a current look symbol, and is enabled only if that symbol exists and the chart
        // is not showing an external symbol.
        oa.SetVisible(false);
        SetLayerFromFilter(oa);
        if (oa.IsEnabled() == true)
        {
            ChartSettings aKBView = (ChartSettings)this.GetActiveLink().GetFacilityHost().GetSelection().GetFirst();
            oa.SetVisible((aKBView.CurrentLookSymbol != null));
            oa.SetEnabled(((aKBView.CurrentLookSymbol != null) && (!aKBView.ShowsExternalSymbol())));
        }
    }

    private void PromptAnimationList(CommandItem oa)
    {
        if (GetActiveLink() == null)
        {
            return;
        }

        if (GetActiveLink().GetFacilityHost().GetSelection().IsSingle() == false)
        {
            return;
        }

        if ((!(GetActiveLink().GetFacilityHost().GetSelection().GetFirst() is ChartSettings)))
        {
            return;
        }

        ChartSettings aKBView = (ChartSettings)GetActiveLink().GetFacilityHost().GetSelection().GetFirst();
        // Needs a list of animations (hAK) and a host for the prompt; either being null ends the
        // command.
        if (aKBView.hAK == null || host == null)
        {
            return;
        }
        IWorkbenchServices promptingHelper = host;
        // Each (int, string) tuple in hAK becomes an AnimationInfo. The list is passed with
        // localized title and prompt strings and both flags false.
        IEnumerable<AnimationInfo> enumerable = aKBView.hAK.Select((Func<Tuple<int, string>, AnimationInfo>)(n => new AnimationInfo(n.Item1, n.Item2)));
        string str1 = LocalizedStrings.AvailableAnimationsTitle();
        string str2 = LocalizedStrings.AvailableAnimationsPrompt();
        promptingHelper.PromptWithDataList(enumerable.ToList<AnimationInfo>(), str1, str2, false, false);
    }

    private void UpdateAnimationFlag(CommandItem oa)
    {
        oa.SetVisible(false);
        SetLayerFromFilter(oa);
        if (oa.IsEnabled() == true)
        {
            ChartSettings aKBView = (ChartSettings)this.GetActiveLink().GetFacilityHost().GetSelection().GetFirst();
            // Visibility and enabled state follow whether hAK is non-null, so an item that
            // SetLayerFromFilter disabled stays hidden.
            bool hasAnimations = aKBView.hAK != null;
            oa.SetEnabled(hasAnimations);
            oa.SetVisible(hasAnimations);
        }
    }

    private void SyncFlagPair(CommandItem oa)
    {
        // Available, visible and enabled all come from the engine's BD(), so the three flags
        // always agree after this call.
        bool available = this.GetEngine().BD();
        oa.SetAvailable(available);
        oa.SetVisible(available);
        oa.SetEnabled(available);
    }

    private void OpenReportDesignerFor(CommandItem oa)
    {
        object obj = null;
        string value = null;

        // The command picks the sample data and, for the log designers, the name of the matching
        // SummaryDataType. The results designer keeps value null. Any other command leaves obj
        // null and returns before the designer opens.
        switch (oa.GetCommand())
        {
            case DorvetecCommand.OpenReportDesignerForResults:
                obj = CreateResultsReportData();
                break;
            case DorvetecCommand.OpenReportDesignerForResourceUsageLog:
                obj = CreateResourceUsageData();
                value = ResourceSummaryView.SummaryDataType.ResourceUsage.ToString();
                break;
            case DorvetecCommand.OpenReportDesignerForResourceStateLog:
                obj = CreateResourceStateData();
                value = ResourceSummaryView.SummaryDataType.ResourceState.ToString();
                break;
            case DorvetecCommand.OpenReportDesignerForConstraintLog:
                obj = CreateConstraintData();
                value = ResourceSummaryView.SummaryDataType.Constraints.ToString();
                break;
        }

        if (obj == null)
        {
            return;
        }

        host.OpenReportDesigner(obj, value);
    }

    private object CreateResultsReportData()
    {
        // Builds 2 scenarios × 2 objects × 2 categories × 2 statistics × 3 statistic types = 48
        // summaries of sample data. Each summary has 4 observations with time steps 1 to 4 and
        // random values from 0 to 99.
        Random r = new Random();
        BindingList<StatisticsReturnValueSummary> rval = new BindingList<StatisticsReturnValueSummary>();
        for (int three = 1; three <= 2; three++)
        {
            string scenarioName = string.Format("Scenario{0}", three);
            for (int four = 1; four <= 2; four++)
            {
                string objectName = string.Format("Object{0}", four);
                for (int five = 1; five <= 2; five++)
                {
                    string statCategoryName = string.Format("Category{0}", five);
                    for (int six = 1; six <= 2; six++)
                    {
                        string statName = string.Format("Statistic{0}", six);
                        for (int seven = 0; seven <= 2; seven++)
                        {
                            StatisticsReturnValueSummary x = new StatisticsReturnValueSummary(new ResultKey(scenarioName, statName, string.Format("StatisticType{0}", seven), statCategoryName, objectName + "_TIMEPERIOD", objectName + "_DATASOURCE", objectName, objectName + "_CLASS", objectName + "_DISPLAYNAME"));
                            for (int ts = 1; ts <= 4; ts++)
                            {
                                x.AddObservation(new Observation(ts, r.Next(0, 100), true));
                            }
                            // The even-numbered statistic, Statistic2, is marked as a time unit
                            // and Statistic1 as unspecified.
                            x.UnitType = ((six % 2 == 0) ? UnitType.Time : UnitType.Unspecified);
                            rval.Add(x);
                        }
                    }
                }
            }
        }
        return rval;
    }

    private object CreateConstraintData()
    {
        Random r = new Random();
        DateTime baseDateTime = DateTime.Now;
        ConstraintLogList rval = new ConstraintLogList(ActiveRun, true, false);
        // Makes 5 entities × 5 facility locations × 5 stations × 7 constraint types × 5 items =
        // 4375 sample records.
        for (int num = 1; num <= 5; num++)
        {
            string itemLabel = string.Format("Entity{0}", num);
            for (int facNum = 1; facNum <= 5; facNum++)
            {
                string facLocLabel = string.Format("FacilityLocation{0}", facNum);
                for (int stationNum = 1; stationNum <= 5; stationNum++)
                {
                    string stationLabel = string.Format("Station{0}", stationNum);
                    for (int typeNum = 0; typeNum < 7; typeNum++)
                    {
                        // Each integer from 0 to 6 is cast to ConstraintType, and its ToString
                        // text goes into the record.
                        GalteZa.ConstraintType constraintType = (GalteZa.ConstraintType)typeNum;
                        for (int itemNum = 1; itemNum <= 5; itemNum++)
                        {
                            string constraintItem = string.Format("ConstraintItem{0}", itemNum);
                            // Starts fall 1 to 99 hours after the current time, and each end falls
                            // 1 to 99 hours after its start, so every interval has a positive
                            // length; priorities run from 1 to 19.
                            DateTime start = baseDateTime + TimeSpan.FromHours(r.Next(1, 100));
                            DateTime end = start + TimeSpan.FromHours(r.Next(1, 100));
                            int priority = r.Next(1, 20);
                            ConstraintRecord item = new ConstraintRecord(itemLabel, itemLabel, priority, facLocLabel, stationLabel, constraintType.ToString(), constraintItem, constraintItem, "This is a description", start, end, true, null);
                            // Every constraint expression of the active run's facility model gets
                            // a random value for each record, so ActiveRun must be non-null here.
                            foreach (ConstraintLogExpression obj in ActiveRun.GetFacilityModel().GetConstraintExpressions())
                            {
                                item.ExpressionLog.SetResult(obj, obj.CreateRandomValue());
                            }
                            rval.Add(item);
                        }
                    }
                }
            }
        }
        return rval;
    }

    private object CreateResourceUsageData()
    {
        Random r = new Random();
        DateTime baseDateTime = DateTime.Now;
        ResourceUsageLog rval = new ResourceUsageLog(ActiveRun, true, false);
        // ownerNum − 1 indexes this array, so Owner1 to Owner5 each get one of the five colours,
        // used for both colour arguments.
        Color[] resouceColors = new Color[] { Color.Red, Color.Blue, Color.Green, Color.Yellow, Color.Purple };
        for (int resNum = 1; resNum <= 5; resNum++)
        {
            string resourceName = string.Format("Resource{0}", resNum);
            for (int ownerNum = 1; ownerNum <= 5; ownerNum++)
            {
                string ownerName = string.Format("Owner{0}", ownerNum);
                DateTime start = baseDateTime + TimeSpan.FromHours(r.Next(1, 100));
                DateTime end = start + TimeSpan.FromHours(r.Next(1, 100));
                int priority = r.Next(1, 20);
                // 25 records (5 resources × 5 owners). The random utilization-like value runs from
                // 0.00 to 0.99 in steps of 0.01.
                ResourceUsageRecord m = new ResourceUsageRecord(resourceName, resourceName, string.Empty, ownerName, ownerName, priority, false, true, start, end, resouceColors[ownerNum - 1], resouceColors[ownerNum - 1], (string)null, (double)r.Next(0, 100) / 100.0, 0.0, 1.0, ActiveRun, (string)null, (string)null, (string)null, (string)null, false, null);
                foreach (ResourceUsageLogExpression aAndRiObject in ActiveRun.GetFacilityModel().GetResourceLogExpressions())
                {
                    m.Expressions.SetResult(aAndRiObject, aAndRiObject.CreateRandomValue());
                }
                rval.Add(m);
                // Adds five state intervals to each record, visiting State1, State2, State3,
                // State2 and State1. Offsets can be 0 hours, so intervals may start at the
                // record's start, have zero length or overlap.
                foreach (int num in new int[] { 1, 2, 3, 2, 1 })
                {
                    string status = string.Format("State{0}", num);
                    string str2 = string.Format("AutoState{0}", num);
                    DateTime clockTime = start + TimeSpan.FromHours(r.Next(0, 100));
                    DateTime end1 = clockTime + TimeSpan.FromHours(r.Next(0, 100));
                    m.StateChanges.Add(new ResourceUsageRecord.StateInterval(status, str2, r.Next(0, 10), clockTime, end1));
                }
            }
        }
        return rval;
    }

    private object CreateResourceStateData()
    {
        Random random = new Random();
        DateTime now = DateTime.Now;
        ResourceStateLog objectsAndRiLog = new ResourceStateLog(ActiveRun, true, false);
        for (int index1 = 1; index1 <= 5; ++index1)
        {
            string str1 = string.Format("Resource{0}", (object)index1);
            for (int index2 = 0; index2 <= 6; ++index2)
            {
                // Integer division maps index2 0 to 6 to states 1,1,2,2,3,3,4, for 7 records per
                // resource and 35 in all. States 1 and 2 get AutoState1 and states 3 and 4 get
                // AutoState2.
                int index3 = index2 / 2 + 1;
                string str2 = string.Format("State{0}", (object)index3);
                string str3 = index3 < 3 ? "AutoState1" : "AutoState2";
                DateTime start = now + TimeSpan.FromHours((double)random.Next(0, 100));
                DateTime end = start + TimeSpan.FromHours((double)random.Next(0, 100));
                IResourceStateRecordImpl yl = new IResourceStateRecordImpl(str1, str1, string.Empty, str2, str3, index3, start, end);
                // Fills each record's HXT through its A with a random value for every resource
                // state expression of the active run's model.
                foreach (ResourceStateLogExpression aAndRiObject in ActiveRun.GetFacilityModel().GetResourceStateExpressions())
                    yl.HXT.A(aAndRiObject, aAndRiObject.CreateRandomValue());
                objectsAndRiLog.Add(yl);
            }
        }
        return (object)objectsAndRiLog;
    }

    private ObjectTokenView ActiveEditor()
    {
        // Returns the container's cjN editor only while activeViewKey equals the key the container
        // gives for ActiveEditorViewType, and null otherwise. Callers call it again each time, so
        // every check sees the current view.
        if ((this.activeViewKey != null) && (this.GetModelViewContainer() != null))
        {
            if (this.activeViewKey == ((EnumSelectorBase<ModelViewType>)this.GetModelViewContainer()).A(ActiveEditorViewType))
            {
                return this.GetModelViewContainer().cjN;
            }
        }
        return null;
    }

    private void UpdateModelViewFlag(CommandItem oa)
    {
        oa.SetEnabled(this.IsModelViewActive(ActiveEditorViewType));
    }

    private void CommitActiveEditor(CommandItem oa)
    {
        if (ActiveEditor() == null)
        {
            return;
        }

        ActiveEditor().AddToken();
    }

    private void EnableWhenOwnedSelection(CommandItem oa)
    {
        IItemDescriptor item = ActiveEditor()?.ad();
        // Short-circuit order matters: the editor and item are null-checked before the
        // TokenDefinition cast and the ownership test. The item must be owned by the editor's
        // SelectionContext, and the editor view must be active.
        oa.SetEnabled((((this.IsModelViewActive(ActiveEditorViewType) == true) && (this.ActiveEditor() != null)) && ((item != null) && (item is TokenDefinition))) && (item as TokenDefinition).IsOwnedBy(ActiveEditor().SelectionContext));
    }

    private void BeginRenameSelected(CommandItem oa)
    {
        if (this.ActiveEditor() == null)
        {
            return;
        }

        ActiveEditor().aE().BeginRenameItemInPlace();
    }

    private void ExecuteActiveEditor(CommandItem oa)
    {
        if (this.ActiveEditor() == null)
        {
            return;
        }

        ActiveEditor().RemoveToken();
    }

    private void EnableWhenSelectionOwned(CommandItem oa)
    {
        // Enabled only when the editor has a current token-state owner (TokenStates.n()) and the
        // selection context owns it.
        oa.SetEnabled((((this.ActiveEditor() != null) && (this.ActiveEditor().TokenStates.n() != null)) && (this.ActiveEditor().TokenStates.n().IsOwnedBy(this.ActiveEditor().SelectionContext))));
    }

    private void ExecuteEditCommand(IDataItemFactory cnS)
    {
        // Shared by the AddToken… handlers, which differ only in the factory passed. Nothing is
        // created unless an editor and its n() target exist.
        if (ActiveEditor() == null || ActiveEditor().TokenStates.n() == null)
        {
            return;
        }

        ActiveEditor().TokenStates.CreateTokenState(cnS);
    }

    private void AddTokenDiscreteState(CommandItem oa)
    {
        this.ExecuteEditCommand((IDataItemFactory)new DiscreteStateFactory());
    }

    private void AddTokenIntegerState(CommandItem oa)
    {
        this.ExecuteEditCommand((IDataItemFactory)new IntegerStateFactory());
    }

    private void AddTokenBooleanState(CommandItem oa)
    {
        this.ExecuteEditCommand((IDataItemFactory)new BooleanStateFactory());
    }

    private void AddTokenDateTimeState(CommandItem oa)
    {
        this.ExecuteEditCommand((IDataItemFactory)new DateTimeStateFactory());
    }

    private void AddTokenLevelState(CommandItem oa)
    {
        this.ExecuteEditCommand((IDataItemFactory)new LevelStateFactory());
    }

    private void AddTokenMovementState(CommandItem oa)
    {
        this.ExecuteEditCommand((IDataItemFactory)new LevelWithAccelerationStateFactory());
    }

    private void AddTokenStringState(CommandItem oa)
    {
        this.ExecuteEditCommand((IDataItemFactory)new StringStateFactory());
    }

    private void AddTokenListReferenceState(CommandItem oa)
    {
        this.ExecuteEditCommand((IDataItemFactory)new ListReferenceStateFactory());
    }

    private void AddTokenStockReservationReferenceState(CommandItem oa)
    {
        this.ExecuteEditCommand((IDataItemFactory)new StockReservationReferenceStateFactory());
    }

    private void AddTokenStockQuantReferenceState(CommandItem oa)
    {
        // A null ActiveRun passes a null facility model through the ?. operator instead of
        // throwing.
        this.ExecuteEditCommand((IDataItemFactory)new ObjectCreationRequest(StockQuantDefinition.Resolve(this.GetServices()), this.ActiveRun?.GetFacilityModel()));
    }

    private void AddTokenReferenceState(CommandItem oa)
    {
        // The chosen value is taken as an ElementDefinitionBase, so a value of any other type
        // reaches the request as null.
        this.ExecuteEditCommand((IDataItemFactory)new ObjectCreationRequest(oa.GetCurrentValue() as ElementDefinitionBase, this.ActiveRun?.GetFacilityModel()));
    }

    private object GetFirstBindingValue(CommandItem oa)
    {
        // Both builders create their menu items for the AddTokenReferenceState command, whose
        // handler reads the picked definition from the item's current value.
        return this.BuildElementTypeItems(DorvetecCommand.AddTokenReferenceState);
    }

    private object GetBindingValue(CommandItem oa)
    {
        return this.BuildObjectAndLinkItems(DorvetecCommand.AddTokenReferenceState);
    }

    private void EnableWhenLinkedOwned(CommandItem oa)
    {
        var objToDeleteFrom = (this.GetCurrentObject() as StateVariable2);
        // Requires an ownership chain: the current object must be a StateVariable2 owned by the
        // editor's n() target, and that target must in turn be owned by the SelectionContext, with
        // the editor view active.
        oa.SetEnabled(((this.IsModelViewActive(ActiveEditorViewType) == true) && (this.ActiveEditor() != null)) && ((this.ActiveEditor().TokenStates.n() != null) && (objToDeleteFrom != null) && objToDeleteFrom.IsOwnedBy(ActiveEditor().TokenStates.n()) && this.ActiveEditor().TokenStates.n().IsOwnedBy(ActiveEditor().SelectionContext)));
    }

    private void BeginRenameInPlace2(CommandItem oa)
    {
        if (this.ActiveEditor() == null)
        {
            return;
        }

        ActiveEditor().aE().BeginRenameItemInPlace();
    }

    private void ApplyDefaults(CommandItem oa)
    {
        if (this.ActiveEditor() == null)
        {
            return;
        }

        // Calls RemoveTokenState on the active editor's TokenStates; with no editor the command
        // does nothing.
        ActiveEditor().TokenStates.RemoveTokenState();
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    private bool HasMatchingItem()
    {
        if (this.GetActiveDashboardElement() != null)
        {
            // True only when a dashboard element exists and the selection's A returns true for the
            // IsAKaObject predicate.
            if (this.GetActiveDashboardElement().V().GetSelection().A((Predicate<IPositionedObject>)DelegateCache.Instance.IsAKaObject) == true)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Runs the callback through LinkActionDispatcher over the current dashboard selection. With no
    /// dashboard element the callback is never called.
    /// </summary>
    private void AddSelectionChanged(Action<NetworkLink> callback)
    {
        LinkActionDispatcher dispatcher = new LinkActionDispatcher();
        dispatcher.Action = callback;
        if (this.GetActiveDashboardElement() != null)
        {
            this.GetActiveDashboardElement().V().GetSelection().ForEach((Action<IPositionedObject>)dispatcher.Dispatch);
        }
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    private bool HasMatchingOwner()
    {
        if (this.GetActiveDashboardElement() != null)
        {
            // Same test as HasMatchingItem, with DelegateCache's r predicate.
            if (this.GetActiveDashboardElement().V().GetSelection().A((Predicate<IPositionedObject>)DelegateCache.Instance.r) == true)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Overload for FacilityNode callbacks: OwnedItemAction passes on only charts whose Cm() result
    /// is a FacilityNode.
    /// </summary>
    private void AddSelectionChanged(Action<FacilityNode> callback)
    {
        OwnedItemAction dispatcher = new OwnedItemAction();
        dispatcher.Action = callback;
        if (this.GetActiveDashboardElement() != null)
        {
            this.GetActiveDashboardElement().V().GetSelection().ForEach((Action<IPositionedObject>)dispatcher.Dispatch);
        }
    }

    private AttachedObjectType ResolveTarget(IPositionedObject oam)
    {
        // A chart whose Cm() is a FacilityNode with a non-null HIX resolves to null. Any other
        // FacilityNode, an AgentInstance or a BreakpointElement resolves to the Cm() result
        // itself, and other charts resolve to null.
        ChartSettings canvasView = oam as ChartSettings;
        if (canvasView != null)
        {
            FacilityNode tn = canvasView.Cm() as FacilityNode;
            if (tn != null && (tn.HIX != null))
            {
                return null;
            }
            else if (tn != null ||
                (canvasView.Cm() is AgentInstance) ||
                (canvasView.Cm() is BreakpointElement))
            {
                return canvasView.Cm();
            }
            else
            {
                return null;
            }
        }
        else
        {
            // A non-chart path segment resolves to its ObjectInstance, which may itself be null;
            // any other object resolves to null.
            IPathSegment objView = oam as IPathSegment;
            if (objView != null)
            {
                return objView.ObjectInstance;
            }
        }
        return null;
    }

    /// <summary>A selected object that resolves to an object instance (see ResolveTarget).</summary>
    private bool HasSelectionTarget(IPositionedObject oam)
    {
        return ResolveTarget(oam) != null;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    private bool HasMatchingSource()
    {
        // Like HasMatchingItem, but uses HasSelectionTarget, so the test passes the selection's A
        // the ResolveTarget rules.
        if ((this.GetActiveDashboardElement() != null) && this.GetActiveDashboardElement().V().GetSelection().A((Predicate<IPositionedObject>)HasSelectionTarget))
        {
            return true;
        }
        return false;
    }

    private void AddSelectionChanged(Action<AttachedObjectType> callback)
    {
        // Owner must be set before dispatch because Dispatch calls Owner.ResolveTarget; only
        // non-null targets reach the callback.
        ResolvedActionDispatcher dispatcher = new ResolvedActionDispatcher();
        dispatcher.Owner = this;
        dispatcher.Action = callback;
        if (this.GetActiveDashboardElement() != null)
        {
            this.GetActiveDashboardElement().V().GetSelection().ForEach((Action<IPositionedObject>)dispatcher.Dispatch);
        }
    }

    private void EnableWhenHasItems(CommandItem oa)
    {
        // Disabled when the replace-instance builder returns no list or an empty one. Otherwise it
        // is enabled unless ActiveRun.Be() is true, and visibility then follows the enabled state.
        List<IMenuItem> rval = BuildReplaceInstanceItems(null) as List<IMenuItem>;
        if (rval == null || rval.Count == 0)
        {
            oa.SetEnabled(false);
        }
        else
        {
            oa.SetEnabled(!this.ActiveRun.Be());
        }
        oa.SetVisible(oa.IsEnabled());
    }

    /// <summary>Hands each selected link to the action.</summary>
    private sealed class LinkActionDispatcher
    {
        public Action<NetworkLink> Action;

        internal void Dispatch(IPositionedObject item)
        {
            IPathSegment segment = item as IPathSegment;
            if (segment != null)
            {
                // Any IPathSegment is passed on, so the action receives null when the segment's
                // ObjectInstance is not a NetworkLink.
                Action(segment.ObjectInstance as NetworkLink);
            }
        }
    }

    /// <summary>Hands each selected node (a chart whose object is a FacilityNode) to the action.</summary>
    private sealed class OwnedItemAction
    {
        public Action<FacilityNode> Action;

        internal void Dispatch(IPositionedObject item)
        {
            ChartSettings settings = item as ChartSettings;
            if (settings != null && settings.Cm() is FacilityNode)
            {
                Action(settings.Cm() as FacilityNode);
            }
        }
    }

    /// <summary>Hands each selected object that resolves to an object instance (see ResolveTarget) to the action.</summary>
    private sealed class ResolvedActionDispatcher
    {
        public ProjectController Owner;
        public Action<AttachedObjectType> Action;

        internal void Dispatch(IPositionedObject item)
        {
            // Uses the owning controller's ResolveTarget, so these dispatches follow the same
            // rules as HasSelectionTarget.
            AttachedObjectType target = Owner.ResolveTarget(item);
            if (target != null)
            {
                Action(target);
            }
        }
    }

}
}
