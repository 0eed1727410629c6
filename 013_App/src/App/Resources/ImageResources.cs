/*
 * Exposes named images and text from the application's resources as static, typed accessors on the
 * partial class ImageResources. Each accessor hands one fixed key string, together with the shared
 * resourceCulture value, to the class's Manager. Image accessors call GetObject and cast the
 * result to System.Drawing.Bitmap, while text accessors return GetString's result unchanged. The
 * accessors keep no state of their own and nothing here caches a result, so each call repeats the
 * lookup with whatever resourceCulture holds at that moment. Members come in two calling forms:
 * parameterless methods first, then read-only properties, and callers must use the form a member
 * declares.
 */
namespace App.Resources {
    internal partial class ImageResources {

        /// <summary>
        /// The key literal is the only link between this accessor and its resource entry. Renaming
        /// the method leaves the key as it is, and renaming the entry without editing the literal
        /// sends the lookup to a key that no longer matches.
        /// </summary>
        internal static global::System.Drawing.Bitmap SelectActiveAdditionalSymbolLarge() {
            // GetObject returns a plain object, so the value stays untyped until the following
            // cast and nothing checks its real type before then. The resourceCulture value is read
            // on this call, not captured earlier.
            object obj = Manager.GetObject("SelectActiveAdditionalSymbolLarge", resourceCulture);
            // A direct cast is used, not 'as'. A null from GetObject passes through as a null
            // Bitmap, but an entry of any other type throws InvalidCastException here rather than
            // quietly turning into null. The global:: prefix binds System to the root namespace,
            // so no nearer type or namespace named System can capture the name.
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Small partner of the accessor above. The two sizes are separate keys and nothing derives
        /// one bitmap from the other, so both entries must be present for both calls to succeed.
        /// </summary>
        internal static global::System.Drawing.Bitmap SelectActiveAdditionalSymbolSmall() {
            object obj = Manager.GetObject("SelectActiveAdditionalSymbolSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Same lookup-and-cast shape as the accessors above. The only difference is the key
        /// literal, which repeats the method name exactly, letter case included.
        /// </summary>
        internal static global::System.Drawing.Bitmap SelectNeuralNetworkModelsLarge() {
            object obj = Manager.GetObject("SelectNeuralNetworkModelsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// If this key is missing while SelectNeuralNetworkModelsLarge's key is present, only
        /// callers of this accessor are affected, because each member does its own independent
        /// lookup.
        /// </summary>
        internal static global::System.Drawing.Bitmap SelectNeuralNetworkModelsSmall() {
            object obj = Manager.GetObject("SelectNeuralNetworkModelsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// The result depends on resourceCulture at the moment of the call. If resourceCulture
        /// changes between two calls, the second call looks the key up with the new value, while a
        /// bitmap already returned stays with its caller.
        /// </summary>
        internal static global::System.Drawing.Bitmap SetAdditionalDashboardDatasourcesLarge() {
            object obj = Manager.GetObject("SetAdditionalDashboardDatasourcesLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Keys are plain string literals, so a typo compiles without complaint and only shows up
        /// when this accessor actually runs and the lookup misses or hits the wrong entry.
        /// </summary>
        internal static global::System.Drawing.Bitmap SetAdditionalDashboardDatasourcesSmall() {
            object obj = Manager.GetObject("SetAdditionalDashboardDatasourcesSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Nothing here stores the returned Bitmap. A caller that needs the image repeatedly, for
        /// example on each repaint, can hold the reference it received instead of repeating the
        /// lookup.
        /// </summary>
        internal static global::System.Drawing.Bitmap SetCurrencyExchangeRatesLarge() {
            object obj = Manager.GetObject("SetCurrencyExchangeRatesLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Small variant of SetCurrencyExchangeRates. The size suffix is the only part of the key
        /// that separates it from the Large accessor just above.
        /// </summary>
        internal static global::System.Drawing.Bitmap SetCurrencyExchangeRatesSmall() {
            object obj = Manager.GetObject("SetCurrencyExchangeRatesSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Being static and parameterless, this needs no ImageResources instance. Callers write
        /// ImageResources.SetDefaultCurrencyLarge() with parentheses, unlike the property-style
        /// members further down, which take none.
        /// </summary>
        internal static global::System.Drawing.Bitmap SetDefaultCurrencyLarge() {
            object obj = Manager.GetObject("SetDefaultCurrencyLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Changing this method into a property would break every call site that uses parentheses,
        /// even though the lookup itself would stay the same.
        /// </summary>
        internal static global::System.Drawing.Bitmap SetDefaultCurrencySmall() {
            object obj = Manager.GetObject("SetDefaultCurrencySmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Large and Small variants sit side by side here and in most pairs below, but adjacency
        /// has no effect; each accessor finds its image only through its own literal.
        /// </summary>
        internal static global::System.Drawing.Bitmap SetProtectedViewsLarge() {
            object obj = Manager.GetObject("SetProtectedViewsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Small member of the SetProtectedViews pair. It goes through the same Manager and
        /// resourceCulture as every other accessor, so a change to either affects this one too.
        /// </summary>
        internal static global::System.Drawing.Bitmap SetProtectedViewsSmall() {
            object obj = Manager.GetObject("SetProtectedViewsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Shares the SkyBox stem with the SkyBoxesView accessors later in the file only by name.
        /// The keys differ, so these images and those are looked up independently.
        /// </summary>
        internal static global::System.Drawing.Bitmap SetSkyBoxLarge() {
            object obj = Manager.GetObject("SetSkyBoxLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Completes the SetSkyBox pair. A caller wanting the other size must call SetSkyBoxLarge;
        /// nothing here chooses a size for it.
        /// </summary>
        internal static global::System.Drawing.Bitmap SetSkyBoxSmall() {
            object obj = Manager.GetObject("SetSkyBoxSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// In this run members follow ordinal key order, so Settings comes after SetSkyBox: at the
        /// fourth character uppercase 'S' (0x53) sorts before lowercase 't' (0x74). Member order
        /// has no effect on behavior, so accessors can be moved freely.
        /// </summary>
        internal static global::System.Drawing.Bitmap SettingsLarge() {
            object obj = Manager.GetObject("SettingsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Small member of the Settings pair, looked up with the key exactly as written, including
        /// the capital S of Small.
        /// </summary>
        internal static global::System.Drawing.Bitmap SettingsSmall() {
            object obj = Manager.GetObject("SettingsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// The long run of Show accessors starts here, each pairing a Large and a Small key. A
        /// missing entry in one pair affects only that pair's callers, not its neighbours.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowAxisLarge() {
            object obj = Manager.GetObject("ShowAxisLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Returns the Small axis image. The cast throws InvalidCastException if the stored entry
        /// is not a Bitmap, for example if the entry was replaced with text.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowAxisSmall() {
            object obj = Manager.GetObject("ShowAxisSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowBaselineComparison keys, like the rest, contain no separators. The literal must
        /// match the resource name character for character.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowBaselineComparisonLarge() {
            object obj = Manager.GetObject("ShowBaselineComparisonLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Small member of the ShowBaselineComparison pair, with no logic beyond the shared
        /// lookup-and-cast pattern.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowBaselineComparisonSmall() {
            object obj = Manager.GetObject("ShowBaselineComparisonSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowBounds and ShowButtons below share the ShowBu/ShowBo prefix only by accident of
        /// spelling. Ordinal order puts Bounds first because 'o' sorts before 'u'.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowBoundsLarge() {
            object obj = Manager.GetObject("ShowBoundsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Completes the ShowBounds pair. Callers receive null rather than an exception if
        /// GetObject yields null for this key.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowBoundsSmall() {
            object obj = Manager.GetObject("ShowBoundsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowButtons pair, looked up independently of ShowBounds despite the similar names.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowButtonsLarge() {
            object obj = Manager.GetObject("ShowButtonsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowButtonsSmall() {
            object obj = Manager.GetObject("ShowButtonsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowConfidenceIntervals is another Large/Small pair. The Large accessor here and the
        /// Small one below must both have their own entries in the resources.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowConfidenceIntervalsLarge() {
            object obj = Manager.GetObject("ShowConfidenceIntervalsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowConfidenceIntervalsSmall() {
            object obj = Manager.GetObject("ShowConfidenceIntervalsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// The key keeps the uppercase SMORE run exactly as the method name does. Lookups use the
        /// literal as written, so changing its letter case would name a different key whenever
        /// Manager compares keys case-sensitively.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowDescriptionsForSMORELarge() {
            object obj = Manager.GetObject("ShowDescriptionsForSMORELarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Small member of the ShowDescriptionsForSMORE pair, sharing that uppercase run in its
        /// key.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowDescriptionsForSMORESmall() {
            object obj = Manager.GetObject("ShowDescriptionsForSMORESmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowDirectionArrows is a different entry from ShowDirectionLarge and ShowDirectionSmall
        /// in the property section, because the key continues with Arrows before the size suffix.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowDirectionArrowsLarge() {
            object obj = Manager.GetObject("ShowDirectionArrowsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowDirectionArrowsSmall() {
            object obj = Manager.GetObject("ShowDirectionArrowsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowDynamicLabels is distinct from ShowLabels, ShowLinkLabels and ShowNodeLabels further
        /// down. Each of these stems forms its own pair of keys.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowDynamicLabelsLarge() {
            object obj = Manager.GetObject("ShowDynamicLabelsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowDynamicLabelsSmall() {
            object obj = Manager.GetObject("ShowDynamicLabelsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowEntitiesWindow pair. Its image is fetched afresh on each call, so a caller comparing
        /// two returned references should not rely on them being the same object.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowEntitiesWindowLarge() {
            object obj = Manager.GetObject("ShowEntitiesWindowLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowEntitiesWindowSmall() {
            object obj = Manager.GetObject("ShowEntitiesWindowSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Second SMORE-suffixed pair, keyed ShowExpectedValueForSMORE, and subject to the same
        /// exact-case matching as ShowDescriptionsForSMORE above.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowExpectedValueForSMORELarge() {
            object obj = Manager.GetObject("ShowExpectedValueForSMORELarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowExpectedValueForSMORESmall() {
            object obj = Manager.GetObject("ShowExpectedValueForSMORESmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowFlowMaterial pair, with no parameters and no branching; the key literal is the whole
        /// of what varies.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowFlowMaterialLarge() {
            object obj = Manager.GetObject("ShowFlowMaterialLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowFlowMaterialSmall() {
            object obj = Manager.GetObject("ShowFlowMaterialSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowGrid is not the same resource as SnapToGrid further down. Both contain Grid, but
        /// their keys differ from the first character.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowGridLarge() {
            object obj = Manager.GetObject("ShowGridLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowGridSmall() {
            object obj = Manager.GetObject("ShowGridSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Distinct from ShowHistogramLarge just below despite the shared prefix. The full keys
        /// differ, so the two resolve to separate entries.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowHistogramForTableColumnLarge() {
            object obj = Manager.GetObject("ShowHistogramForTableColumnLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowHistogramForTableColumnSmall() {
            object obj = Manager.GetObject("ShowHistogramForTableColumnSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowHistogram comes after ShowHistogramForTableColumn only in the Large variant:
        /// "ShowHistogramL" sorts after "ShowHistogramF" because 'L' follows 'F'.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowHistogramLarge() {
            object obj = Manager.GetObject("ShowHistogramLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowHistogramSmall() {
            object obj = Manager.GetObject("ShowHistogramSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowLabels pair, the plain form among several Labels-suffixed stems in this class.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowLabelsLarge() {
            object obj = Manager.GetObject("ShowLabelsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowLabelsSmall() {
            object obj = Manager.GetObject("ShowLabelsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowLicensingForm pair. It returns only the image; this code has no link to whatever
        /// form the name refers to.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowLicensingFormLarge() {
            object obj = Manager.GetObject("ShowLicensingFormLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowLicensingFormSmall() {
            object obj = Manager.GetObject("ShowLicensingFormSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowLinkLabels and ShowLinks, just below, are separate stems. Ordinal order puts
        /// LinkLabels first because 'L' sorts before 's'.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowLinkLabelsLarge() {
            object obj = Manager.GetObject("ShowLinkLabelsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowLinkLabelsSmall() {
            object obj = Manager.GetObject("ShowLinkLabelsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowLinks pair, looked up by its own short stem.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowLinksLarge() {
            object obj = Manager.GetObject("ShowLinksLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowLinksSmall() {
            object obj = Manager.GetObject("ShowLinksSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowMeanLines pair, following the same pattern with no extra handling.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowMeanLinesLarge() {
            object obj = Manager.GetObject("ShowMeanLinesLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowMeanLinesSmall() {
            object obj = Manager.GetObject("ShowMeanLinesSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowNodeLabels and ShowNodes form two adjacent pairs, and each of the four keys is
        /// independent.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowNodeLabelsLarge() {
            object obj = Manager.GetObject("ShowNodeLabelsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowNodeLabelsSmall() {
            object obj = Manager.GetObject("ShowNodeLabelsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowNodesLarge() {
            object obj = Manager.GetObject("ShowNodesLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowNodesSmall() {
            object obj = Manager.GetObject("ShowNodesSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowObjectShadows is a different stem from ShowShadows further down. Changing one entry
        /// in the resources leaves the other untouched.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowObjectShadowsLarge() {
            object obj = Manager.GetObject("ShowObjectShadowsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowObjectShadowsSmall() {
            object obj = Manager.GetObject("ShowObjectShadowsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowObservations pair. A null entry reaches callers unchanged, so callers that draw the
        /// image directly must handle null themselves.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowObservationsLarge() {
            object obj = Manager.GetObject("ShowObservationsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowObservationsSmall() {
            object obj = Manager.GetObject("ShowObservationsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowPlotLegend pair, distinct from ShowZeroValuesInLegend at the end of this run.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowPlotLegendLarge() {
            object obj = Manager.GetObject("ShowPlotLegendLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowPlotLegendSmall() {
            object obj = Manager.GetObject("ShowPlotLegendSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowQueues pair, with the same lookup and cast as its neighbours.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowQueuesLarge() {
            object obj = Manager.GetObject("ShowQueuesLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowQueuesSmall() {
            object obj = Manager.GetObject("ShowQueuesSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowShadows pair, separate from ShowObjectShadows above as noted there.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowShadowsLarge() {
            object obj = Manager.GetObject("ShowShadowsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowShadowsSmall() {
            object obj = Manager.GetObject("ShowShadowsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowStatusObjects pair, returned as Bitmap with nothing else done to it.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowStatusObjectsLarge() {
            object obj = Manager.GetObject("ShowStatusObjectsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowStatusObjectsSmall() {
            object obj = Manager.GetObject("ShowStatusObjectsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ShowTableSchema pair, distinct from ShowHistogramForTableColumn even though both mention
        /// tables.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowTableSchemaLarge() {
            object obj = Manager.GetObject("ShowTableSchemaLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowTableSchemaSmall() {
            object obj = Manager.GetObject("ShowTableSchemaSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Last pair of the Show run. ShowZeroValuesInLegend sorts after ShowTableSchema because
        /// 'Z' follows 'T'.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowZeroValuesInLegendLarge() {
            object obj = Manager.GetObject("ShowZeroValuesInLegendLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ShowZeroValuesInLegendSmall() {
            object obj = Manager.GetObject("ShowZeroValuesInLegendSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// A single image with no Large/Small partner, so only one key needs to exist for it. It
        /// breaks the alphabetical run here, which makes no difference to lookup.
        /// </summary>
        internal static global::System.Drawing.Bitmap DorvetecSplashLogo() {
            object obj = Manager.GetObject("DorvetecSplashLogo", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// SkyBoxesView pair. Placement after the single splash image has no effect, because each
        /// accessor is looked up only by its own literal.
        /// </summary>
        internal static global::System.Drawing.Bitmap SkyBoxesViewLarge() {
            object obj = Manager.GetObject("SkyBoxesViewLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap SkyBoxesViewSmall() {
            object obj = Manager.GetObject("SkyBoxesViewSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// First of three zoom image pairs (All, In, Out) whose keys differ only in the middle.
        /// Each of the six keys is looked up on its own.
        /// </summary>
        internal static global::System.Drawing.Bitmap SMOREZoomAllLarge() {
            object obj = Manager.GetObject("SMOREZoomAllLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap SMOREZoomAllSmall() {
            object obj = Manager.GetObject("SMOREZoomAllSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// SMOREZoomIn pair. The uppercase SMORE prefix is part of the key and must be kept as
        /// written.
        /// </summary>
        internal static global::System.Drawing.Bitmap SMOREZoomInLarge() {
            object obj = Manager.GetObject("SMOREZoomInLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap SMOREZoomInSmall() {
            object obj = Manager.GetObject("SMOREZoomInSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// SMOREZoomOut pair, the last of the three zoom variants.
        /// </summary>
        internal static global::System.Drawing.Bitmap SMOREZoomOutLarge() {
            object obj = Manager.GetObject("SMOREZoomOutLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap SMOREZoomOutSmall() {
            object obj = Manager.GetObject("SMOREZoomOutSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// SnapToGrid pair, separate from ShowGrid as noted there.
        /// </summary>
        internal static global::System.Drawing.Bitmap SnapToGridLarge() {
            object obj = Manager.GetObject("SnapToGridLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap SnapToGridSmall() {
            object obj = Manager.GetObject("SnapToGridSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Text accessors skip the cast because GetString already returns string. The key contains
        /// an underscore (Splash_ followed by the rest) that the method name drops, so a search of
        /// the resources by method name alone will not find the entry.
        /// </summary>
        internal static string SplashBuildingGalleries() {
            return Manager.GetString("Splash_BuildingGalleries", resourceCulture);
        }

        /// <summary>
        /// The six Splash accessors only return text. None of them formats or sequences the
        /// messages, so the order in which they are shown is decided by the callers.
        /// </summary>
        internal static string SplashCreatingMainWindow() {
            return Manager.GetString("Splash_CreatingMainWindow", resourceCulture);
        }

        /// <summary>
        /// Returns the Splash_DisplayingMainWindow text for the current resourceCulture, read at
        /// call time.
        /// </summary>
        internal static string SplashDisplayingMainWindow() {
            return Manager.GetString("Splash_DisplayingMainWindow", resourceCulture);
        }

        /// <summary>
        /// Returns the text as stored. There is no fallback here, so a null or missing result goes
        /// straight to the caller.
        /// </summary>
        internal static string SplashInitializingLicensing() {
            return Manager.GetString("Splash_InitializingLicensing", resourceCulture);
        }

        /// <summary>
        /// Like the other Splash accessors, this keeps the underscore in its key while the method
        /// name drops it; both must stay as they are for the lookup to resolve.
        /// </summary>
        internal static string SplashLoadingUserExtensions() {
            return Manager.GetString("Splash_LoadingUserExtensions", resourceCulture);
        }

        /// <summary>
        /// Last of the six Splash text accessors, looked up under Splash_StartingApplicationLogic.
        /// </summary>
        internal static string SplashStartingApplicationLogic() {
            return Manager.GetString("Splash_StartingApplicationLogic", resourceCulture);
        }

        /// <summary>
        /// Paired with the Proportional accessors two members down. The four keys split as font
        /// kind times size, for example Monospaced with Large here and Proportional with Small
        /// last.
        /// </summary>
        internal static global::System.Drawing.Bitmap SquareLabelDefaultFontMonospacedLarge() {
            object obj = Manager.GetObject("SquareLabelDefaultFontMonospacedLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap SquareLabelDefaultFontMonospacedSmall() {
            object obj = Manager.GetObject("SquareLabelDefaultFontMonospacedSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Proportional counterpart of the two Monospaced accessors above.
        /// </summary>
        internal static global::System.Drawing.Bitmap SquareLabelDefaultFontProportionalLarge() {
            object obj = Manager.GetObject("SquareLabelDefaultFontProportionalLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap SquareLabelDefaultFontProportionalSmall() {
            object obj = Manager.GetObject("SquareLabelDefaultFontProportionalSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Three floor display options (Left, None, Right), each in two sizes, give six separate
        /// keys from here to StackedBarFloorDisplayRightSmall.
        /// </summary>
        internal static global::System.Drawing.Bitmap StackedBarFloorDisplayLeftLarge() {
            object obj = Manager.GetObject("StackedBarFloorDisplayLeftLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StackedBarFloorDisplayLeftSmall() {
            object obj = Manager.GetObject("StackedBarFloorDisplayLeftSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// The None variant is a real resource key like Left and Right. It returns a Bitmap, not
        /// null, if the entry exists.
        /// </summary>
        internal static global::System.Drawing.Bitmap StackedBarFloorDisplayNoneLarge() {
            object obj = Manager.GetObject("StackedBarFloorDisplayNoneLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StackedBarFloorDisplayNoneSmall() {
            object obj = Manager.GetObject("StackedBarFloorDisplayNoneSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Right variant, completing the floor display trio.
        /// </summary>
        internal static global::System.Drawing.Bitmap StackedBarFloorDisplayRightLarge() {
            object obj = Manager.GetObject("StackedBarFloorDisplayRightLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StackedBarFloorDisplayRightSmall() {
            object obj = Manager.GetObject("StackedBarFloorDisplayRightSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Two scale types (Linear and Volume) give four keys from here, each looked up separately.
        /// </summary>
        internal static global::System.Drawing.Bitmap StackedBarScaleTypeLinearLarge() {
            object obj = Manager.GetObject("StackedBarScaleTypeLinearLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StackedBarScaleTypeLinearSmall() {
            object obj = Manager.GetObject("StackedBarScaleTypeLinearSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Volume variant of the scale type images.
        /// </summary>
        internal static global::System.Drawing.Bitmap StackedBarScaleTypeVolumeLarge() {
            object obj = Manager.GetObject("StackedBarScaleTypeVolumeLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StackedBarScaleTypeVolumeSmall() {
            object obj = Manager.GetObject("StackedBarScaleTypeVolumeSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Two shapes (Ellipse and Rectangle) give the last four StackedBar keys in this class.
        /// </summary>
        internal static global::System.Drawing.Bitmap StackedBarShapeEllipseLarge() {
            object obj = Manager.GetObject("StackedBarShapeEllipseLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StackedBarShapeEllipseSmall() {
            object obj = Manager.GetObject("StackedBarShapeEllipseSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Rectangle variant, the last StackedBar pair.
        /// </summary>
        internal static global::System.Drawing.Bitmap StackedBarShapeRectangleLarge() {
            object obj = Manager.GetObject("StackedBarShapeRectangleLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StackedBarShapeRectangleSmall() {
            object obj = Manager.GetObject("StackedBarShapeRectangleSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// A text entry among images. It uses GetString and returns string, so changing it to the
        /// bitmap form would throw at the cast instead of producing an image.
        /// </summary>
        internal static string StandardMessageBoxCaption() {
            return Manager.GetString("StandardMessageBoxCaption", resourceCulture);
        }

        /// <summary>
        /// Text for the start page tab header, looked up by a key with no underscores.
        /// </summary>
        internal static string StartPageTabHeader() {
            return Manager.GetString("StartPageTabHeader", resourceCulture);
        }

        /// <summary>
        /// StartView pair, an image resource separate from the StartPageTabHeader text above.
        /// </summary>
        internal static global::System.Drawing.Bitmap StartViewLarge() {
            object obj = Manager.GetObject("StartViewLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StartViewSmall() {
            object obj = Manager.GetObject("StartViewSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Ordinal key order puts StateObservationLogView between StateLarge and StateSmall ('O'
        /// sorts before 'S'), so this accessor's Small partner is the third member after it, not
        /// the next one.
        /// </summary>
        internal static global::System.Drawing.Bitmap StateLarge() {
            object obj = Manager.GetObject("StateLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// StateObservationLogView pair, sitting inside the State pair because of key order only.
        /// </summary>
        internal static global::System.Drawing.Bitmap StateObservationLogViewLarge() {
            object obj = Manager.GetObject("StateObservationLogViewLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StateObservationLogViewSmall() {
            object obj = Manager.GetObject("StateObservationLogViewSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Small partner of StateLarge, three members down from it.
        /// </summary>
        internal static global::System.Drawing.Bitmap StateSmall() {
            object obj = Manager.GetObject("StateSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// StateStatsElement pair, a different stem from State and StateView.
        /// </summary>
        internal static global::System.Drawing.Bitmap StateStatsElementLarge() {
            object obj = Manager.GetObject("StateStatsElementLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StateStatsElementSmall() {
            object obj = Manager.GetObject("StateStatsElementSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// StateView pair, separate keys from State and StateStatsElement.
        /// </summary>
        internal static global::System.Drawing.Bitmap StateViewLarge() {
            object obj = Manager.GetObject("StateViewLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StateViewSmall() {
            object obj = Manager.GetObject("StateViewSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// StaticSymbol pair, following the same lookup pattern.
        /// </summary>
        internal static global::System.Drawing.Bitmap StaticSymbolLarge() {
            object obj = Manager.GetObject("StaticSymbolLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StaticSymbolSmall() {
            object obj = Manager.GetObject("StaticSymbolSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// StationElement pair, with nothing beyond the shared lookup and cast.
        /// </summary>
        internal static global::System.Drawing.Bitmap StationElementLarge() {
            object obj = Manager.GetObject("StationElementLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StationElementSmall() {
            object obj = Manager.GetObject("StationElementSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// StatusUnits pair, whose keys are unrelated to ShowStatusObjects despite the shared word.
        /// </summary>
        internal static global::System.Drawing.Bitmap StatusUnitsLarge() {
            object obj = Manager.GetObject("StatusUnitsLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StatusUnitsSmall() {
            object obj = Manager.GetObject("StatusUnitsSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Step pair, one of the shortest stems in this run.
        /// </summary>
        internal static global::System.Drawing.Bitmap StepLarge() {
            object obj = Manager.GetObject("StepLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StepSmall() {
            object obj = Manager.GetObject("StepSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// StockQuant pair, looked up independently of the StockReservation keys that follow.
        /// </summary>
        internal static global::System.Drawing.Bitmap StockQuantLarge() {
            object obj = Manager.GetObject("StockQuantLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StockQuantSmall() {
            object obj = Manager.GetObject("StockQuantSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Separate from StockReservationReferenceStateSmall in the property section. The shared
        /// prefix does not connect their keys.
        /// </summary>
        internal static global::System.Drawing.Bitmap StockReservationLarge() {
            object obj = Manager.GetObject("StockReservationLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StockReservationSmall() {
            object obj = Manager.GetObject("StockReservationSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Distinct from StopAnimationLarge and StopAnimationSmall further down; each name is a
        /// full key of its own.
        /// </summary>
        internal static global::System.Drawing.Bitmap StopLarge() {
            object obj = Manager.GetObject("StopLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StopSmall() {
            object obj = Manager.GetObject("StopSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Three storage stems (StorageArea, StorageBin and plain Storage) each have an Element
        /// pair, giving six keys.
        /// </summary>
        internal static global::System.Drawing.Bitmap StorageAreaElementLarge() {
            object obj = Manager.GetObject("StorageAreaElementLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StorageAreaElementSmall() {
            object obj = Manager.GetObject("StorageAreaElementSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// StorageBinElement pair, the middle of the three storage stems.
        /// </summary>
        internal static global::System.Drawing.Bitmap StorageBinElementLarge() {
            object obj = Manager.GetObject("StorageBinElementLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StorageBinElementSmall() {
            object obj = Manager.GetObject("StorageBinElementSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Plain StorageElement pair. It sorts after StorageArea and StorageBin because 'E' follows
        /// both 'A' and 'B'.
        /// </summary>
        internal static global::System.Drawing.Bitmap StorageElementLarge() {
            object obj = Manager.GetObject("StorageElementLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StorageElementSmall() {
            object obj = Manager.GetObject("StorageElementSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// StretchTexture pair, with no relation in this code to the other images.
        /// </summary>
        internal static global::System.Drawing.Bitmap StretchTextureLarge() {
            object obj = Manager.GetObject("StretchTextureLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StretchTextureSmall() {
            object obj = Manager.GetObject("StretchTextureSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// As with State, ordinal order puts StringList between StringLarge and StringSmall, so
        /// this accessor's Small partner is the third member after it.
        /// </summary>
        internal static global::System.Drawing.Bitmap StringLarge() {
            object obj = Manager.GetObject("StringLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// StringList pair, nested between the two String accessors by key order.
        /// </summary>
        internal static global::System.Drawing.Bitmap StringListLarge() {
            object obj = Manager.GetObject("StringListLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StringListSmall() {
            object obj = Manager.GetObject("StringListSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StringSmall() {
            object obj = Manager.GetObject("StringSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// StringState pair, a separate stem from String and StringList.
        /// </summary>
        internal static global::System.Drawing.Bitmap StringStateLarge() {
            object obj = Manager.GetObject("StringStateLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap StringStateSmall() {
            object obj = Manager.GetObject("StringStateSmall", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// This has no Small partner in this class, and it is the last long-named method before the
        /// run of short names.
        /// </summary>
        internal static global::System.Drawing.Bitmap SubclassFromLibraryLarge() {
            object obj = Manager.GetObject("SubclassFromLibraryLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

            /// <summary>
            /// Text accessor returning GetString's result for key CM directly, with no cast.
            /// </summary>
            internal static string CM() {
            return Manager.GetString("CM", resourceCulture);
        }

        /// <summary>
        /// Like the other short-named accessors below, the key is the method name itself, so a
        /// rename must change the literal too.
        /// </summary>
        internal static global::System.Drawing.Bitmap CR() {
            object obj = Manager.GetObject("CR", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap Co() {
            object obj = Manager.GetObject("Co", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static string ErrorPanelTitle() {
            return Manager.GetString("ErrorPanelTitle", resourceCulture);
        }

        /// <summary>
        /// Returns the Bitmap stored under GA, using the same lookup as every other image method.
        /// </summary>
        internal static global::System.Drawing.Bitmap GA() {
            object obj = Manager.GetObject("GA", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// GC and Gc (two members on) are distinct names because C# is case-sensitive, and their
        /// keys differ only in case. Inside this class the simple name GC now binds to this method,
        /// so code in ImageResources that needs the garbage collector class must write System.GC or
        /// global::System.GC.
        /// </summary>
        internal static global::System.Drawing.Bitmap GC() {
            object obj = Manager.GetObject("GC", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// GO, Go, and the lowercase gO and go further down are four members whose keys differ only
        /// in letter case. They stay four different resources only while Manager matches keys
        /// case-sensitively.
        /// </summary>
        internal static global::System.Drawing.Bitmap GO() {
            object obj = Manager.GetObject("GO", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Case twin of GC. Its key is Gc with a lowercase c.
        /// </summary>
        internal static global::System.Drawing.Bitmap Gc() {
            object obj = Manager.GetObject("Gc", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap Go() {
            object obj = Manager.GetObject("Go", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// HI and Hi differ only in case, as do HJ and Hj below; the same case-sensitivity rule
        /// applies to both pairs.
        /// </summary>
        internal static global::System.Drawing.Bitmap HI() {
            object obj = Manager.GetObject("HI", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Returns the Bitmap stored under HJ.
        /// </summary>
        internal static global::System.Drawing.Bitmap HJ() {
            object obj = Manager.GetObject("HJ", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap Hi() {
            object obj = Manager.GetObject("Hi", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap Hj() {
            object obj = Manager.GetObject("Hj", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Title text for a panel. It is a plain string with no format placeholders handled here.
        /// </summary>
        internal static string NavigatorPanelTitle() {
            return Manager.GetString("NavigatorPanelTitle", resourceCulture);
        }

        internal static string OutputPanelTitle() {
            return Manager.GetString("OutputPanelTitle", resourceCulture);
        }

        /// <summary>
        /// This pair puts the size before Image (PointChartLargeImage, PointChartSmallImage) rather
        /// than at the end, so any key built by appending Large or Small to a stem would not reach
        /// these entries.
        /// </summary>
        internal static global::System.Drawing.Bitmap PointChartLargeImage() {
            object obj = Manager.GetObject("PointChartLargeImage", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap PointChartSmallImage() {
            object obj = Manager.GetObject("PointChartSmallImage", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// ProgressPanelTitle and ProgressPanelTitleFormat are separate keys; the second is not
        /// derived from the first.
        /// </summary>
        internal static string ProgressPanelTitle() {
            return Manager.GetString("ProgressPanelTitle", resourceCulture);
        }

        /// <summary>
        /// Returned unformatted. Filling in any placeholders is left to the caller, and their
        /// layout is set only by the stored text.
        /// </summary>
        internal static string ProgressPanelTitleFormat() {
            return Manager.GetString("ProgressPanelTitleFormat", resourceCulture);
        }

        /// <summary>
        /// Caption text returned as stored, with no null check.
        /// </summary>
        internal static string QuickAccessToolbarRestoreDefaultCaption() {
            return Manager.GetString("QuickAccessToolbarRestoreDefaultCaption", resourceCulture);
        }

        /// <summary>
        /// bB and bb (further down) differ only in case, as do bC and bc; bD, bG, bH, bJ, ba and bf
        /// have no case twin here.
        /// </summary>
        internal static global::System.Drawing.Bitmap bB() {
            object obj = Manager.GetObject("bB", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap bC() {
            object obj = Manager.GetObject("bC", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap bD() {
            object obj = Manager.GetObject("bD", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap bG() {
            object obj = Manager.GetObject("bG", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap bH() {
            object obj = Manager.GetObject("bH", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap bJ() {
            object obj = Manager.GetObject("bJ", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Returns the Bitmap stored under ba.
        /// </summary>
        internal static global::System.Drawing.Bitmap ba() {
            object obj = Manager.GetObject("ba", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap bb() {
            object obj = Manager.GetObject("bb", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap bc() {
            object obj = Manager.GetObject("bc", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap bf() {
            object obj = Manager.GetObject("bf", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// One of four short-named text accessors, along with CM, gV and gv. It returns the string
        /// directly, so callers must not cast the result to Bitmap.
        /// </summary>
        internal static string bh() {
            return Manager.GetString("bh", resourceCulture);
        }

        /// <summary>
        /// In the c group, cF/cf, cG/cg and cH/ch are case twins, while cB, cI, ca and ce have no
        /// twin here.
        /// </summary>
        internal static global::System.Drawing.Bitmap cB() {
            object obj = Manager.GetObject("cB", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap cF() {
            object obj = Manager.GetObject("cF", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap cG() {
            object obj = Manager.GetObject("cG", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap cH() {
            object obj = Manager.GetObject("cH", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap cI() {
            object obj = Manager.GetObject("cI", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Returns the Bitmap stored under ca.
        /// </summary>
        internal static global::System.Drawing.Bitmap ca() {
            object obj = Manager.GetObject("ca", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ce() {
            object obj = Manager.GetObject("ce", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap cf() {
            object obj = Manager.GetObject("cf", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap cg() {
            object obj = Manager.GetObject("cg", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ch() {
            object obj = Manager.GetObject("ch", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// fO and fo (further down) differ only in case, like fP/fp, fS/fs, fT/ft, fV/fv and fW/fw;
        /// fQ and fr have no such partner.
        /// </summary>
        internal static global::System.Drawing.Bitmap fO() {
            object obj = Manager.GetObject("fO", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap fP() {
            object obj = Manager.GetObject("fP", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap fQ() {
            object obj = Manager.GetObject("fQ", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap fS() {
            object obj = Manager.GetObject("fS", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap fT() {
            object obj = Manager.GetObject("fT", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap fV() {
            object obj = Manager.GetObject("fV", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap fW() {
            object obj = Manager.GetObject("fW", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Lowercase twin of fO, looked up under fo.
        /// </summary>
        internal static global::System.Drawing.Bitmap fo() {
            object obj = Manager.GetObject("fo", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap fp() {
            object obj = Manager.GetObject("fp", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap fr() {
            object obj = Manager.GetObject("fr", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap fs() {
            object obj = Manager.GetObject("fs", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ft() {
            object obj = Manager.GetObject("ft", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap fv() {
            object obj = Manager.GetObject("fv", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap fw() {
            object obj = Manager.GetObject("fw", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// In the g group, gM/gm, gN/gn, gO/go, gR/gr and gV/gv are case twins, while gH, gX, gg,
        /// gl and gz stand alone.
        /// </summary>
        internal static global::System.Drawing.Bitmap gH() {
            object obj = Manager.GetObject("gH", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap gM() {
            object obj = Manager.GetObject("gM", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap gN() {
            object obj = Manager.GetObject("gN", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// gO is one of the four case variants of the same two letters, with GO, Go and go.
        /// </summary>
        internal static global::System.Drawing.Bitmap gO() {
            object obj = Manager.GetObject("gO", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap gP() {
            object obj = Manager.GetObject("gP", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap gR() {
            object obj = Manager.GetObject("gR", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Text accessor; its case twin gv also returns text, and both go through GetString rather
        /// than GetObject.
        /// </summary>
        internal static string gV() {
            return Manager.GetString("gV", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap gX() {
            object obj = Manager.GetObject("gX", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap gg() {
            object obj = Manager.GetObject("gg", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap gl() {
            object obj = Manager.GetObject("gl", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap gm() {
            object obj = Manager.GetObject("gm", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap gn() {
            object obj = Manager.GetObject("gn", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Lowercase go, the fourth case variant alongside GO, Go and gO. Its key has no uppercase
        /// letter.
        /// </summary>
        internal static global::System.Drawing.Bitmap go() {
            object obj = Manager.GetObject("go", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap gr() {
            object obj = Manager.GetObject("gr", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// Text twin of gV, looked up under the all-lowercase key gv.
        /// </summary>
        internal static string gv() {
            return Manager.GetString("gv", resourceCulture);
        }

        /// <summary>
        /// Last method-style accessor; the members after it are properties.
        /// </summary>
        internal static global::System.Drawing.Bitmap gz() {
            object obj = Manager.GetObject("gz", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        /// <summary>
        /// From here on the accessors are read-only static properties rather than methods. Callers
        /// write the name without parentheses, and switching a member between the two forms breaks
        /// every caller. The lookup itself is the same and runs again on each get.
        /// </summary>
        internal static string ActiveAnimationIsDefaultForwardAnimationLongDesc {
            get { return Manager.GetString("ActiveAnimationIsDefaultForwardAnimationLongDesc", resourceCulture); }
        }

        /// <summary>
        /// Long description text for the idle-animation option, separate from the forward-animation
        /// text above.
        /// </summary>
        internal static string ActiveAnimationIsDefaultIdleAnimationLongDesc {
            get { return Manager.GetString("ActiveAnimationIsDefaultIdleAnimationLongDesc", resourceCulture); }
        }

        /// <summary>
        /// Another LongDesc text entry. It returns string directly, with no cast.
        /// </summary>
        internal static string ActiveAnimationSetAsNewBindingPoseLongDesc {
            get { return Manager.GetString("ActiveAnimationSetAsNewBindingPoseLongDesc", resourceCulture); }
        }

        /// <summary>
        /// The property form folds lookup and cast into one expression. Behavior matches the method
        /// form, including InvalidCastException for a non-Bitmap entry and null passing through
        /// unchanged.
        /// </summary>
        internal static global::System.Drawing.Bitmap AddAnimationLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("AddAnimationLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap AddAnimationSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("AddAnimationSmall", resourceCulture))); }
        }

        /// <summary>
        /// Only a Small key exists for this image in this class; a Large variant would need both a
        /// resource entry and a new accessor.
        /// </summary>
        internal static global::System.Drawing.Bitmap AddToTrackWithCameraListSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("AddToTrackWithCameraListSmall", resourceCulture))); }
        }

        /// <summary>
        /// Help text returned as stored, read with the resourceCulture current at each get.
        /// </summary>
        internal static string AddWatchHelpText {
            get { return Manager.GetString("AddWatchHelpText", resourceCulture); }
        }

        /// <summary>
        /// ArrowDown and ArrowUp carry no size suffix, so each is a single key.
        /// </summary>
        internal static global::System.Drawing.Bitmap ArrowDown {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ArrowDown", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ArrowUp {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ArrowUp", resourceCulture))); }
        }

        /// <summary>
        /// BindToInputNode and BindToOutputNode, just below, are separate Small-only images.
        /// </summary>
        internal static global::System.Drawing.Bitmap BindToInputNodeSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("BindToInputNodeSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap BindToOutputNodeSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("BindToOutputNodeSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap DashboardViewSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("DashboardViewSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap DateTimeStateSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("DateTimeStateSmall", resourceCulture))); }
        }

        /// <summary>
        /// Image counterpart of the ActiveAnimationIsDefaultForwardAnimationLongDesc text above.
        /// They are different keys and different resource kinds, one read with GetObject and one
        /// with GetString.
        /// </summary>
        internal static global::System.Drawing.Bitmap DefaultForwardAnimationLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("DefaultForwardAnimationLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap DefaultForwardAnimationSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("DefaultForwardAnimationSmall", resourceCulture))); }
        }

        /// <summary>
        /// DefaultIdleAnimation pair, parallel to DefaultForwardAnimation.
        /// </summary>
        internal static global::System.Drawing.Bitmap DefaultIdleAnimationLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("DefaultIdleAnimationLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap DefaultIdleAnimationSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("DefaultIdleAnimationSmall", resourceCulture))); }
        }

        /// <summary>
        /// The digits and the lowercase x are part of the key literal and must be kept exactly as
        /// written.
        /// </summary>
        internal static global::System.Drawing.Bitmap Delete12x12 {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("Delete12x12", resourceCulture))); }
        }

        /// <summary>
        /// DeleteFirstAnimationFrame pair in the property form.
        /// </summary>
        internal static global::System.Drawing.Bitmap DeleteFirstAnimationFrameLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("DeleteFirstAnimationFrameLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap DeleteFirstAnimationFrameSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("DeleteFirstAnimationFrameSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap DirectedStateSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("DirectedStateSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap DiscreteStateSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("DiscreteStateSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap DrawExtrusionSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("DrawExtrusionSmall", resourceCulture))); }
        }

        /// <summary>
        /// Single-word keys such as Element and Filter are matched exactly as written, with no
        /// suffix added.
        /// </summary>
        internal static global::System.Drawing.Bitmap Element {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("Element", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ElementReferenceStateSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ElementReferenceStateSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap Filter {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("Filter", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap FunctionSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("FunctionSmall", resourceCulture))); }
        }

        /// <summary>
        /// Underscored names here keep their underscores in the key, unlike the Splash methods,
        /// whose names drop them.
        /// </summary>
        internal static string GanttView_ShowLessColumns_TooltipText {
            get { return Manager.GetString("GanttView_ShowLessColumns_TooltipText", resourceCulture); }
        }

        /// <summary>
        /// The key repeats the property name character for character; changing the spelling in one
        /// place only would point the getter at a different entry.
        /// </summary>
        internal static string GanttView_ShowMoreColumns_ToolipText {
            get { return Manager.GetString("GanttView_ShowMoreColumns_ToolipText", resourceCulture); }
        }

        /// <summary>
        /// Menu item text under an underscored key.
        /// </summary>
        internal static string Grid_ExportView_MenuItem {
            get { return Manager.GetString("Grid_ExportView_MenuItem", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap IndexedItemsSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("IndexedItemsSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap InheritedStateImage {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("InheritedStateImage", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap InterfaceProcess {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("InterfaceProcess", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap InventoryStockReservationReferenceStateSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("InventoryStockReservationReferenceStateSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap LoadLibrarySmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("LoadLibrarySmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap LockEdits {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("LockEdits", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap MoveObjectSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("MoveObjectSmall", resourceCulture))); }
        }

        /// <summary>
        /// First of eleven NeuralNetworkTrainerForm_ text properties. They are independent lookups
        /// with no shared state among them.
        /// </summary>
        internal static string NeuralNetworkTrainerForm_BestValidationMessage {
            get { return Manager.GetString("NeuralNetworkTrainerForm_BestValidationMessage", resourceCulture); }
        }

        /// <summary>
        /// Prompt text only. Showing it and acting on the answer are up to the caller.
        /// </summary>
        internal static string NeuralNetworkTrainerForm_CloseWithoutSavingPrompt {
            get { return Manager.GetString("NeuralNetworkTrainerForm_CloseWithoutSavingPrompt", resourceCulture); }
        }

        /// <summary>
        /// A format text returned unformatted, like ProgressPanelTitleFormat; the caller supplies
        /// any values.
        /// </summary>
        internal static string NeuralNetworkTrainerForm_EpochsCompletedFormat {
            get { return Manager.GetString("NeuralNetworkTrainerForm_EpochsCompletedFormat", resourceCulture); }
        }

        /// <summary>
        /// The Start and Stop texts are separate entries. Nothing here chooses between them by
        /// training state; that choice belongs to the caller.
        /// </summary>
        internal static string NeuralNetworkTrainerForm_StartStopTrainingButton_StartText {
            get { return Manager.GetString("NeuralNetworkTrainerForm_StartStopTrainingButton_StartText", resourceCulture); }
        }

        internal static string NeuralNetworkTrainerForm_StartStopTrainingButton_StopText {
            get { return Manager.GetString("NeuralNetworkTrainerForm_StartStopTrainingButton_StopText", resourceCulture); }
        }

        /// <summary>
        /// StatusStopped and StatusTraining are two independent keys, each returned as stored.
        /// </summary>
        internal static string NeuralNetworkTrainerForm_StatusStopped {
            get { return Manager.GetString("NeuralNetworkTrainerForm_StatusStopped", resourceCulture); }
        }

        internal static string NeuralNetworkTrainerForm_StatusTraining {
            get { return Manager.GetString("NeuralNetworkTrainerForm_StatusTraining", resourceCulture); }
        }

        /// <summary>
        /// First of three StopReason texts (Cancelled, EarlyStoppingPatienceLimitReached,
        /// MaxEpochLimitReached). Picking the one to show happens outside these getters.
        /// </summary>
        internal static string NeuralNetworkTrainerForm_StopReason_Cancelled {
            get { return Manager.GetString("NeuralNetworkTrainerForm_StopReason_Cancelled", resourceCulture); }
        }

        internal static string NeuralNetworkTrainerForm_StopReason_EarlyStoppingPatienceLimitReached {
            get { return Manager.GetString("NeuralNetworkTrainerForm_StopReason_EarlyStoppingPatienceLimitReached", resourceCulture); }
        }

        internal static string NeuralNetworkTrainerForm_StopReason_MaxEpochLimitReached {
            get { return Manager.GetString("NeuralNetworkTrainerForm_StopReason_MaxEpochLimitReached", resourceCulture); }
        }

        /// <summary>
        /// Title format text, returned without substitution.
        /// </summary>
        internal static string NeuralNetworkTrainerForm_TitleFormat {
            get { return Manager.GetString("NeuralNetworkTrainerForm_TitleFormat", resourceCulture); }
        }

        /// <summary>
        /// Uses the NeuralNetworkTrainer_ prefix without Form, so it is a separate key family from
        /// the properties above.
        /// </summary>
        internal static string NeuralNetworkTrainer_TrainingAlgorithm_CategoryName {
            get { return Manager.GetString("NeuralNetworkTrainer_TrainingAlgorithm_CategoryName", resourceCulture); }
        }

        /// <summary>
        /// NoResponsesDefined and NoTargetsDefined are two separate message texts.
        /// </summary>
        internal static string NoResponsesDefined {
            get { return Manager.GetString("NoResponsesDefined", resourceCulture); }
        }

        internal static string NoTargetsDefined {
            get { return Manager.GetString("NoTargetsDefined", resourceCulture); }
        }

        /// <summary>
        /// Prompt text for a find panel, returned as stored.
        /// </summary>
        internal static string OutputView_FindPanel_FindNullPrompt {
            get { return Manager.GetString("OutputView_FindPanel_FindNullPrompt", resourceCulture); }
        }

        /// <summary>
        /// ParentRotateChangesLocation and ParentRotateChangesOrientation are two Small-only
        /// images.
        /// </summary>
        internal static global::System.Drawing.Bitmap ParentRotateChangesLocationSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ParentRotateChangesLocationSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ParentRotateChangesOrientationSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ParentRotateChangesOrientationSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap PeriodicStatisticElementSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("PeriodicStatisticElementSmall", resourceCulture))); }
        }

        /// <summary>
        /// PlayAnimation pair, alongside the Pose, Remove, Reorder and Stop animation pairs that
        /// follow.
        /// </summary>
        internal static global::System.Drawing.Bitmap PlayAnimationLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("PlayAnimationLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap PlayAnimationSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("PlayAnimationSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap PoseAnimationLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("PoseAnimationLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap PoseAnimationSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("PoseAnimationSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap PrimaryResponseSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("PrimaryResponseSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ProcessViewSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ProcessViewSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap PropertySmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("PropertySmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap QueueStateSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("QueueStateSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap RegulatorElementSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RegulatorElementSmall", resourceCulture))); }
        }

        /// <summary>
        /// The image property Remove and the text property WatchView_Remove use different keys and
        /// return different types.
        /// </summary>
        internal static global::System.Drawing.Bitmap Remove {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("Remove", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap RemoveAnimationLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RemoveAnimationLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap RemoveAnimationSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RemoveAnimationSmall", resourceCulture))); }
        }

        /// <summary>
        /// RemoveBoneInfluences pair in the property form.
        /// </summary>
        internal static global::System.Drawing.Bitmap RemoveBoneInfluencesLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RemoveBoneInfluencesLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap RemoveBoneInfluencesSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RemoveBoneInfluencesSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap RemoveRootMovementLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RemoveRootMovementLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap RemoveRootMovementSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RemoveRootMovementSmall", resourceCulture))); }
        }

        /// <summary>
        /// A single image with no size suffix.
        /// </summary>
        internal static global::System.Drawing.Bitmap RenameModel {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RenameModel", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ReorderAnimationsLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ReorderAnimationsLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ReorderAnimationsSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ReorderAnimationsSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ResizeInstanceToGraphicSizeSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ResizeInstanceToGraphicSizeSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap RootBoneEditLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RootBoneEditLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap RootBoneEditSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RootBoneEditSmall", resourceCulture))); }
        }

        /// <summary>
        /// RotateCC and RotateClockwise are distinct key stems; this code defines no relation
        /// between them beyond their names.
        /// </summary>
        internal static global::System.Drawing.Bitmap RotateCCLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RotateCCLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap RotateCCSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RotateCCSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap RotateClockwiseLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RotateClockwiseLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap RotateClockwiseSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RotateClockwiseSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap RotateObjectLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RotateObjectLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap RotateObjectSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RotateObjectSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap RoutingGroupElementSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("RoutingGroupElementSmall", resourceCulture))); }
        }

        /// <summary>
        /// ScheduleViewCycleTab and ScheduleViewTableBasedTab are single images with no size
        /// variants.
        /// </summary>
        internal static global::System.Drawing.Bitmap ScheduleViewCycleTab {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ScheduleViewCycleTab", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ScheduleViewTableBasedTab {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ScheduleViewTableBasedTab", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap SelectAnimationLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("SelectAnimationLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap SelectAnimationSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("SelectAnimationSmall", resourceCulture))); }
        }

        /// <summary>
        /// Not the same entry as ShowDirectionArrowsLarge in the method section, because this key
        /// ends at Direction before the size suffix.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowDirectionLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ShowDirectionLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ShowDirectionSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ShowDirectionSmall", resourceCulture))); }
        }

        /// <summary>
        /// ShowLessSmall and ShowMoreSmall are Small-only images, separate from the ShowLessColumns
        /// and ShowMoreColumns texts.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowLessSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ShowLessSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ShowMoreSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ShowMoreSmall", resourceCulture))); }
        }

        /// <summary>
        /// ShowSizeHint pair, returned the same way as the method-form Show accessors.
        /// </summary>
        internal static global::System.Drawing.Bitmap ShowSizeHintLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ShowSizeHintLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ShowSizeHintSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("ShowSizeHintSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap SizeStateSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("SizeStateSmall", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap StockRequirementSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("StockRequirementSmall", resourceCulture))); }
        }

        /// <summary>
        /// Distinct from the InventoryStockReservationReferenceStateSmall key above, despite the
        /// shared suffix.
        /// </summary>
        internal static global::System.Drawing.Bitmap StockReservationReferenceStateSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("StockReservationReferenceStateSmall", resourceCulture))); }
        }

        /// <summary>
        /// StopAnimation pair, separate from the plain Stop pair in the method section.
        /// </summary>
        internal static global::System.Drawing.Bitmap StopAnimationLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("StopAnimationLarge", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap StopAnimationSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("StopAnimationSmall", resourceCulture))); }
        }

        /// <summary>
        /// Label text, read with GetString under its own key.
        /// </summary>
        internal static string TargetResultsComboBoxLabel {
            get { return Manager.GetString("TargetResultsComboBoxLabel", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap UnloadLibrarySmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("UnloadLibrarySmall", resourceCulture))); }
        }

        /// <summary>
        /// The UseBackfaces text sits between its two images because ordinal order puts LongDesc
        /// after Large ('a' before 'o') and before Small ('L' before 'S'). The three share a stem
        /// but are separate keys of two kinds.
        /// </summary>
        internal static global::System.Drawing.Bitmap UseBackfacesLarge {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("UseBackfacesLarge", resourceCulture))); }
        }

        /// <summary>
        /// Text member of the UseBackfaces trio, returned as string without a cast.
        /// </summary>
        internal static string UseBackfacesLongDesc {
            get { return Manager.GetString("UseBackfacesLongDesc", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap UseBackfacesSmall {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("UseBackfacesSmall", resourceCulture))); }
        }

        /// <summary>
        /// Single image keyed UserProcess, distinct from InterfaceProcess above.
        /// </summary>
        internal static global::System.Drawing.Bitmap UserProcess {
            get { return ((global::System.Drawing.Bitmap)(Manager.GetObject("UserProcess", resourceCulture))); }
        }

        /// <summary>
        /// Help text returned as stored.
        /// </summary>
        internal static string WatchDisabledHelpText {
            get { return Manager.GetString("WatchDisabledHelpText", resourceCulture); }
        }

        internal static string WatchView_Remove {
            get { return Manager.GetString("WatchView_Remove", resourceCulture); }
        }

        /// <summary>
        /// Starts with a lowercase letter and so sorts after all the uppercase-initial keys in
        /// ordinal order, matching its place at the end. The lowercase g is part of the key and
        /// must be kept.
        /// </summary>
        internal static string grid_ContextMenu_Watch {
            get { return Manager.GetString("grid_ContextMenu_Watch", resourceCulture); }
        }

    }
}
