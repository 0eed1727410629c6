namespace AddInContexts {
    using System;

    using App.Containers;

	using App.Elements;

	using Dorvetec.DorvetecEnums;

	internal static class LinkSelector {
        
		/// <summary>
		/// Returns null when the node has no path node or no outbound links, or when no rule gives
		/// a result.
		/// </summary>
		public static LinkRuntime SelectLink(global::App.Containers.TravelingEntity entity, global::App.Containers.TransferNode node, global::AddInContexts.LinkSelector.SelectionCriteria criteria) {
			global::App.Collections.ShortestPathNode pathNode = node.A(entity.RaiseInitialized());
			if ((pathNode == null || pathNode.GetOutboundLinks().Count == 0)) {
				return null;
			}
			// A specific link is only used if it is outbound from this node. Otherwise null is
			// returned, with no fallback to the other rules.
			if ((criteria.Preference == global::AddInContexts.LinkSelector.SelectionPreference.Specific)) {
				if (pathNode.GetOutboundLinks().Contains(criteria.SpecificLink)) {
					return criteria.SpecificLink;
				}
				return null;
			}
			// A single link is taken directly unless the shortest path search is still needed.
			// That is the case for a discrete transfer whose N() count is not 1.
			if ((pathNode.GetOutboundLinks().Count == 1 
						&& ((criteria.Rule != global::AddInContexts.LinkSelector.SelectionRule.ShortestPath 
						|| (criteria.Reason == global::AddInContexts.LinkSelector.SelectionReason.FlowTransfer 
						|| entity.ReleaseChildrenOnRun().GetIntegerValue() == 1))))) {
				return pathNode.GetOutboundLinks()[0];
			}
			switch (criteria.Rule) {
				case SelectionRule.ShortestPath:
					bool preferAvailable = (criteria.Preference == global::AddInContexts.LinkSelector.SelectionPreference.Available);
					return pathNode.FindNextLink(criteria.Origin.A(entity.RaiseInitialized()), entity.bj(), preferAvailable, entity);
				// This is a weighted random pick. Example: weights 2, 0 and 3 give cumulative
				// totals 2, 2 and 5; a draw of 2.5 picks the third link, and the zero-weight link
				// is never picked.
				case SelectionRule.RandomByLinkWeight:
					var weights = new double[pathNode.GetOutboundLinks().Count];
					for ((int index, int count) = (0, pathNode.GetOutboundLinks().Count); index < count; index += 1) {
						// A false argument here, while LargestLinkWeight and SplitAllocations pass
						// true.
						weights[index] = pathNode.GetOutboundLinks()[index].GetTravelDelay(entity, false);
					}
					LinkRuntime selected = null;
					double total = 0.0;
					var cumulative = new double[pathNode.GetOutboundLinks().Count];
					// First try only the available links. If none are available, or nothing is
					// picked, fall back to all links.
					if ((criteria.Preference == global::AddInContexts.LinkSelector.SelectionPreference.Available)) {
						var availableCount = 0;
						var available = new bool[pathNode.GetOutboundLinks().Count];
						for ((int index, int count) = (0, pathNode.GetOutboundLinks().Count); index < count; index += 1) {
							if (IsLinkAvailable(entity, pathNode.GetOutboundLinks()[index])) {
								available[index] = true;
								availableCount += 1;
							}
						}
						if ((availableCount > 0)) {
							double draw;
							for ((int index, int count) = (0, pathNode.GetOutboundLinks().Count); index < count; index += 1) {
								if (available[index]) {
									total += weights[index];
									cumulative[index] = total;
								}
							}
							// If every available link has weight zero, give each one an equal
							// share. Example: 3 available links give 1/3, 2/3 and 1.
							if ((total == 0.0)) {
								for ((int index, int count) = (0, pathNode.GetOutboundLinks().Count); index < count; index += 1) {
									if (available[index]) {
										total += 1.0 / availableCount;
										cumulative[index] = total;
									}
								}
							}
							// The draw comes from the random stream picked by Rank, spread over 0
							// to total.
							draw = ((ElementRunSpace)node).GetRunSpaceContext().GetRandomStreams().A(criteria.Rank).A(0.0, total, ((ElementRunSpace)node).GetRunSpaceContext().GetRandomnessDisabled());
							for ((int index, int count) = (0, pathNode.GetOutboundLinks().Count); index < count; index += 1) {
								// Unavailable links keep a cumulative value of 0, and the > 0
								// check skips them.
								if ((available[index] 
											&& (cumulative[index] > 0.0 
											&& (draw <= cumulative[index])))) {
									selected = pathNode.GetOutboundLinks()[index];
									break;
								}
							}
						}
					}
					if ((selected == null)) {
						// The weights are added up again over all links; the cumulative array is
						// overwritten.
						total = 0.0;
						double draw;
						for ((int index, int count) = (0, pathNode.GetOutboundLinks().Count); index < count; index += 1) {
							total += weights[index];
							cumulative[index] = total;
						}
						if ((total == 0.0)) {
							for ((int index, int count) = (0, pathNode.GetOutboundLinks().Count); index < count; index += 1) {
								total += 1.0 / pathNode.GetOutboundLinks().Count;
								cumulative[index] = total;
							}
						}
						draw = ((ElementRunSpace)node).GetRunSpaceContext().GetRandomStreams().A(criteria.Rank).A(0.0, total, ((ElementRunSpace)node).GetRunSpaceContext().GetRandomnessDisabled());
						for ((int index, int count) = (0, pathNode.GetOutboundLinks().Count); index < count; index += 1) {
							if ((cumulative[index] > 0.0 
										&& (draw <= cumulative[index]))) {
								selected = pathNode.GetOutboundLinks()[index];
								break;
							}
						}
					}
					return selected;
				case SelectionRule.LargestLinkWeight:
					var linkWeights = new double[pathNode.GetOutboundLinks().Count];
					for ((int index, int count) = (0, pathNode.GetOutboundLinks().Count); index < count; index += 1) {
						linkWeights[index] = pathNode.GetOutboundLinks()[index].GetTravelDelay(entity, true);
					}
					LinkRuntime best = null;
					// Starting at negative infinity lets any finite weight win. Ties keep the
					// earliest link.
					var bestWeight = Double.NegativeInfinity;
					for ((int index, int count) = (0, pathNode.GetOutboundLinks().Count); index < count; index += 1) {
						if ((linkWeights[index] > bestWeight)) {
							best = pathNode.GetOutboundLinks()[index];
							bestWeight = linkWeights[index];
						}
					}
					// Only when the heaviest link is unavailable, search again among available
					// links. If none is available, the last best link is kept.
					if ((criteria.Preference == global::AddInContexts.LinkSelector.SelectionPreference.Available 
								&& !IsLinkAvailable(entity, best))) {
						bestWeight = Double.NegativeInfinity;
						for ((int index, int count) = (0, pathNode.GetOutboundLinks().Count); index < count; index += 1) {
							if ((IsLinkAvailable(entity, pathNode.GetOutboundLinks()[index]) 
										&& (linkWeights[index] > bestWeight))) {
								best = pathNode.GetOutboundLinks()[index];
								bestWeight = linkWeights[index];
							}
						}
					}
					return best;
			}
			return null;
		}

        /// <summary>
        /// For the link the entity is on now, unless it turns around in detail at the node,
        /// GetNominalSize decides. Otherwise the link's CanTransferIn decides.
        /// </summary>
        public static bool IsLinkAvailable(global::App.Containers.TravelingEntity entity, global::App.Containers.LinkRuntime link) {
            if ((object.ReferenceEquals(entity.bj(), link) 
                        && (entity.GetMinimumSize() != global::Dorvetec.DorvetecEnums.NetworkTurnaroundMethod.DetailedNode))) {
                return entity.GetNominalSize();
            }
            return link.CanTransferIn(entity);
        }
        
        /// <summary>
        /// Reads the node definition's outbound settings, so node.Definition must be a
        /// FacilityNode.
        /// </summary>
        public static global::AddInContexts.LinkSelector.SelectionCriteria CreateSelection(global::AddInContexts.LinkSelector.SelectionReason reason, global::App.Containers.TravelingEntity entity, global::App.Containers.TransferNode node, global::App.Containers.TransferNode origin) {
            return global::AddInContexts.LinkSelector.CreateSelectionFromPreferences(reason, (global::AutoCompleteProviders.IRunSpaceContext)entity, node.ParentObjectRunSpace2, (node.Definition as global::App.Containers.FacilityNode).GetOutboundTime(), (node.Definition as global::App.Containers.FacilityNode).GetOutboundRule(), (node.Definition as global::App.Containers.FacilityNode).GetLocationTable(), (node.Definition as global::App.Containers.FacilityNode).GetServiceLevel(), origin);
        }
        
        public static global::AddInContexts.LinkSelector.SelectionCriteria CreateSelectionFromPreferences(global::AddInContexts.LinkSelector.SelectionReason reason, global::AutoCompleteProviders.IRunSpaceContext context, global::App.Facility.ObjectRunSpace runSpace, global::App.Storage.EnumPropertyItem preferenceProperty, global::App.Storage.EnumPropertyItem ruleProperty, global::App.Facility.LinkNameProperty linkProperty, global::App.Storage.ExpressionProperty rankProperty, global::App.Containers.TransferNode origin) {
			SelectionPreference selectionPreference = global::AddInContexts.LinkSelector.SelectionPreference.Any;
			LinkSelectionPreference linkSelectionPreference = (global::Dorvetec.DorvetecEnums.LinkSelectionPreference)preferenceProperty.GetEnumValue(context, runSpace);
			if (linkSelectionPreference == global::Dorvetec.DorvetecEnums.LinkSelectionPreference.Available) {
				selectionPreference = global::AddInContexts.LinkSelector.SelectionPreference.Available;
			} else if (linkSelectionPreference == global::Dorvetec.DorvetecEnums.LinkSelectionPreference.Specific) {
				selectionPreference = global::AddInContexts.LinkSelector.SelectionPreference.Specific;
			}
			global::AddInContexts.LinkSelector.SelectionRule selectionRule = global::AddInContexts.LinkSelector.SelectionRule.ShortestPath;
			// Weight-based rules only apply to the Any and Available preferences; Specific always
			// keeps ShortestPath. ShortestPath with no origin falls back to weights.
			if ((selectionPreference == global::AddInContexts.LinkSelector.SelectionPreference.Any 
						|| selectionPreference == global::AddInContexts.LinkSelector.SelectionPreference.Available)) {
				Dorvetec.DorvetecEnums.LinkSelectionRule linkSelectorRule = (Dorvetec.DorvetecEnums.LinkSelectionRule)ruleProperty.GetEnumValue(context, runSpace);
				if ((linkSelectorRule == global::Dorvetec.DorvetecEnums.LinkSelectionRule.ByLinkWeight 
							|| (linkSelectorRule == global::Dorvetec.DorvetecEnums.LinkSelectionRule.ShortestPath 
							&& origin == null))) {
					// Discrete transfers pick at random by weight, and flow transfers take the
					// largest weight.
					if ((reason == global::AddInContexts.LinkSelector.SelectionReason.DiscreteTransfer)) {
						selectionRule = global::AddInContexts.LinkSelector.SelectionRule.RandomByLinkWeight;
					}
					else {
						selectionRule = global::AddInContexts.LinkSelector.SelectionRule.LargestLinkWeight;
					}
				}
			}
			LinkRuntime linkFromEntityProcess = (selectionPreference == global::AddInContexts.LinkSelector.SelectionPreference.Specific 
						? (global::App.Bindings.ElementResolver.ResolveSpecificElementInParent<LinkRuntime>(context, linkProperty, runSpace, false, false)) 
						: null);
			// The rank is only read for the random rule, rounded down. A negative rank is
			// reported, but still passed on.
			int rank = (int)(selectionRule == global::AddInContexts.LinkSelector.SelectionRule.RandomByLinkWeight 
						? (Math.Floor(rankProperty.F(context, runSpace))) 
						: 0.0);
			if ((rank < 0)) {
				global::App.Bindings.ErrorReporter.Report(context, rankProperty, string.Format(global::AddInContexts.ResourceStrings.lN(), rank.ToString()));
			}
			return new global::AddInContexts.LinkSelector.SelectionCriteria(reason, selectionPreference, selectionRule, linkFromEntityProcess, rank, origin);
		}
        
        /// <summary>
        /// Gives one entry per outbound link. With the Equally rule every weight is NaN, so callers
        /// must split evenly.
        /// </summary>
        public static global::AddInContexts.LinkWeight[] SplitAllocations(global::App.Containers.TravelingEntity entity, global::App.Containers.TransferNode node, global::App.Containers.TransferNode destinationNode, global::Dorvetec.DorvetecEnums.NodeSplitAllocationRule rule) {
            global::App.Collections.ShortestPathNode pathNode = node.A(entity.RaiseInitialized());
            if (((pathNode == null) 
                        || (pathNode.GetOutboundLinks().Count == 0))) {
                return null;
            }
            System.Collections.Generic.List<global::AddInContexts.LinkWeight> splittableOutboundConnectors = new System.Collections.Generic.List<global::AddInContexts.LinkWeight>();
			using (global::Resources.ReadOnlyList<global::App.Containers.LinkRuntime>.ItemEnumerator linkEnumerator = pathNode.GetOutboundLinks().A()) {
				while (linkEnumerator.MoveNext()) {
					global::App.Containers.LinkRuntime link = linkEnumerator.Hyi;
					double weight = double.NaN;
					if ((rule != global::Dorvetec.DorvetecEnums.NodeSplitAllocationRule.EvenlyIfPossible)) {
						weight = link.GetTravelDelay(entity, true);
						if ((rule == global::Dorvetec.DorvetecEnums.NodeSplitAllocationRule.PreferredOrderByLinkWeight 
									|| rule == global::Dorvetec.DorvetecEnums.NodeSplitAllocationRule.ProportionalBasedOnLinkWeights)) {
							// Infinite weights are reported for the two weight-based rules only
							// when bC() is false, and are still included.
							if ((!((ElementRunSpace)node).GetRunSpaceContext().IsInfinityLinkWeightAllowed() 
										&& Double.IsInfinity(weight))) {
								global::App.Bindings.ErrorReporter.Report((global::AutoCompleteProviders.IRunSpaceContext)link, string.Format(global::AddInContexts.ResourceStrings.le(), weight, ((NetworkLink)(link.Definition)).AutoAlignOptionsProperty().bD()));
							}
						}
					}
					splittableOutboundConnectors.Add(new LinkWeight(link, weight));
				}
			}
			// Always true here, since the list gets one entry per link and the empty case already
			// returned.
			if ((splittableOutboundConnectors.Count > 0)) {
				return splittableOutboundConnectors.ToArray();
			}
			return null;
		}
        
        [System.Reflection.Obfuscation(Exclude=true)]
        public enum SelectionReason {
			DiscreteTransfer,
			FlowTransfer,
		}

        /// <summary>
        ///  Enumerates that preference when choosing a link from a set of links.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude=true)]
        public enum SelectionPreference {
			Any,
			Available,
			Specific
		}

        /// <summary>
        ///  Enumerates the method used when choosing a link from a set of links.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude=true)]
        public enum SelectionRule {
			ShortestPath,
			RandomByLinkWeight,
			LargestLinkWeight
		}

        /// <summary>
        /// Immutable settings for SelectLink. Default means a discrete transfer, any link, shortest
        /// path and rank 0.
        /// </summary>
        public struct SelectionCriteria {

			public readonly global::AddInContexts.LinkSelector.SelectionReason Reason;

			public readonly global::AddInContexts.LinkSelector.SelectionPreference Preference;

			public readonly global::AddInContexts.LinkSelector.SelectionRule Rule;

			public readonly global::App.Containers.LinkRuntime SpecificLink;

			public readonly int Rank;

			public readonly global::App.Containers.TransferNode Origin;

			public static readonly global::AddInContexts.LinkSelector.SelectionCriteria Default = new global::AddInContexts.LinkSelector.SelectionCriteria(global::AddInContexts.LinkSelector.SelectionReason.DiscreteTransfer, global::AddInContexts.LinkSelector.SelectionPreference.Any, global::AddInContexts.LinkSelector.SelectionRule.ShortestPath, null, 0, null);

			public SelectionCriteria(global::AddInContexts.LinkSelector.SelectionReason reason, global::AddInContexts.LinkSelector.SelectionPreference preference, global::AddInContexts.LinkSelector.SelectionRule rule, global::App.Containers.LinkRuntime specificLink, int rank, global::App.Containers.TransferNode origin) {
				this.Reason = reason;
				this.Preference = preference;
				this.Rule = rule;
				this.SpecificLink = specificLink;
				this.Rank = rank;
				this.Origin = origin;
			}
		}
	}
}
