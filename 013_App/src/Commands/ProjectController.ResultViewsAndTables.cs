/*
 * Implements the command handlers behind result plots, response exports, statistics and
 * input-analysis views, named views and dashboard reports. Each feature pairs an Update method
 * that sets a command's enabled, visible, available or current value with an action method that
 * works on the matching view. Every lookup helper returns a view only when activeViewKey equals
 * the key the view container gives for one view type, and returns null otherwise. The CSV exports
 * share one pattern: build a default file name, ask the host for a path, write escaped rows using
 * the project's separator character, then open the file or report the exception's message.
 * Named-view commands walk all the model's view holders through ForEachViewInModel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AddInLoader;
using AddInRegistry;
using App.Adapters;
using App.Adapters2;
using App.Caching;
using App.Commands;
using App.Drawing;
using App.Experimentation;
using App.ListViews;
using App.Memory;
using App.Model;
using App.ResourceLocations;
using App.ResourceLogs;
using App.Support2;
using App.ViewStates;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Dorvetec.Subdermal;
using ExperimentRunner = AddInRegistry.ExperimentRunner;

namespace Commands
{
	internal sealed partial class ProjectController : IDisposable
	{
		/// <summary>
		/// Flips ShowObservations on the active model view; it does nothing when no model view is
		/// active.
		/// </summary>
		private void ToggleSettingA(CommandItem command)
		{
			if (ActiveModelView3() != null)
			{
				ActiveModelView3().ShowObservations = !ActiveModelView3().ShowObservations;
			}
		}


		/// <summary>
		/// Sets the command's state through WriteActiveFlag first, and reads the view only while
		/// that left the command enabled. It reports ShowBounds as the checked value.
		/// </summary>
		private void UpdateSettingA(CommandItem command)
		{
			WriteActiveFlag(command);
			if (command.IsEnabled())
			{
				command.SetCurrentValue(ActiveModelView3().ShowBounds);
			}
		}


		/// <summary>
		/// Flips ShowBounds on the active model view, if there is one.
		/// </summary>
		private void ToggleSettingB(CommandItem command)
		{
			if (ActiveModelView3() != null)
			{
				ActiveModelView3().ShowBounds = !ActiveModelView3().ShowBounds;
			}
		}


		/// <summary>
		/// Reports ShowHistogram as the checked value, and only when WriteActiveFlag left the
		/// command enabled.
		/// </summary>
		private void UpdateSettingB(CommandItem command)
		{
			WriteActiveFlag(command);
			if (command.IsEnabled())
			{
				command.SetCurrentValue(ActiveModelView3().ShowHistogram);
			}
		}


		/// <summary>
		/// Flips ShowHistogram on the active model view, if there is one.
		/// </summary>
		private void ToggleSettingC(CommandItem command)
		{
			if (ActiveModelView3() != null)
			{
				ActiveModelView3().ShowHistogram = !ActiveModelView3().ShowHistogram;
			}
		}


		/// <summary>
		/// Reports ShowLinesBetweenMeans as the checked value once WriteActiveFlag has set the
		/// enabled state.
		/// </summary>
		private void UpdateSettingC(CommandItem command)
		{
			WriteActiveFlag(command);
			if (command.IsEnabled())
			{
				command.SetCurrentValue(ActiveModelView3().ShowLinesBetweenMeans);
			}
		}


		/// <summary>
		/// Flips ShowLinesBetweenMeans on the active model view, if there is one.
		/// </summary>
		private void ToggleSettingD(CommandItem command)
		{
			if (ActiveModelView3() != null)
			{
				ActiveModelView3().ShowLinesBetweenMeans = !ActiveModelView3().ShowLinesBetweenMeans;
			}
		}


		/// <summary>
		/// Reports ShowExpectedValue as the checked value once WriteActiveFlag has set the enabled
		/// state.
		/// </summary>
		private void UpdateSettingD(CommandItem command)
		{
			WriteActiveFlag(command);
			if (command.IsEnabled())
			{
				command.SetCurrentValue(ActiveModelView3().ShowExpectedValue);
			}
		}


		/// <summary>
		/// Flips ShowExpectedValue on the active model view, if there is one.
		/// </summary>
		private void ToggleSettingE(CommandItem command)
		{
			if (ActiveModelView3() != null)
			{
				ActiveModelView3().ShowExpectedValue = !ActiveModelView3().ShowExpectedValue;
			}
		}


		/// <summary>
		/// Reports ShowDescription as the checked value once WriteActiveFlag has set the enabled
		/// state.
		/// </summary>
		private void UpdateSettingE(CommandItem command)
		{
			WriteActiveFlag(command);
			if (command.IsEnabled())
			{
				command.SetCurrentValue(ActiveModelView3().ShowDescription);
			}
		}


		/// <summary>
		/// Flips ShowDescription and calls ActiveModelView3() directly, with no null check.
		/// </summary>
		private void ToggleSettingF(CommandItem command)
		{
			ActiveModelView3().ShowDescription = !ActiveModelView3().ShowDescription;
		}


		/// <summary>
		/// Reports ShowSMORERotated as the checked value once WriteActiveFlag has set the enabled
		/// state.
		/// </summary>
		private void UpdateSettingF(CommandItem command)
		{
			WriteActiveFlag(command);
			if (command.IsEnabled())
			{
				command.SetCurrentValue(ActiveModelView3().ShowSMORERotated);
			}
		}


		/// <summary>
		/// Flips ShowSMORERotated and calls ActiveModelView3() directly, with no null check.
		/// </summary>
		private void ToggleSettingG(CommandItem command)
		{
			ActiveModelView3().ShowSMORERotated = !ActiveModelView3().ShowSMORERotated;
		}


		/// <summary>
		/// Copies the active plot's image through a clipboard session. It needs a model view, a
		/// host and a session factory, and it returns silently when the plot has no image.
		/// </summary>
		private void SaveViewImage(CommandItem command)
		{
			if (ActiveModelView3() != null && host != null && CreateClipboardTarget != null)
			{
				System.Drawing.Image image = ActiveModelView3().PlotImage;
				if (image != null)
				{
					// The using block disposes the session as soon as the image is set.
					using (IClipboardPayload session = CreateClipboardTarget.GetSession())
					{
						session.SetImage(image);
					}
				}
			}
		}


		/// <summary>
		/// Zooms the active plot in one step, if a model view is active.
		/// </summary>
		private void ZoomInPlot(CommandItem command)
		{
			if (ActiveModelView3() != null)
			{
				ActiveModelView3().ZoomIn();
			}
		}


		/// <summary>
		/// Reports whether the plot is zoomed, and reads IsZoomed only while WriteActiveFlag left
		/// the command enabled.
		/// </summary>
		private void UpdatePlotZoomed(CommandItem command)
		{
			WriteActiveFlag(command);
			if (command.IsEnabled())
			{
				command.SetCurrentValue(ActiveModelView3().IsZoomed);
			}
		}


		/// <summary>
		/// Zooms the active plot out one step, if a model view is active.
		/// </summary>
		private void ZoomOutPlot(CommandItem command)
		{
			if (ActiveModelView3() != null)
			{
				ActiveModelView3().ZoomOut();
			}
		}


		/// <summary>
		/// Resets the active plot to its full extent, if a model view is active.
		/// </summary>
		private void ZoomAllPlot(CommandItem command)
		{
			if (ActiveModelView3() != null)
			{
				ActiveModelView3().ZoomAll();
			}
		}


		/// <summary>
		/// Returns cGQ only while the experiment container's Responses view is active. Otherwise,
		/// including when there is no active view or container, it returns null.
		/// </summary>
		private ExperimentResponseSource CurrentPivotView() => activeViewKey != null && GetExperimentViewContainer() != null && activeViewKey == GetExperimentViewContainer().A(ExperimentViewType.Responses) ? GetExperimentViewContainer().cGQ : null;



		/// <summary>
		/// Enables the command only while the Responses view is active.
		/// </summary>
		private void UpdateHasPivotView(CommandItem command)
		{
			command.SetEnabled(CurrentPivotView() != null);
		}


		/// <summary>
		/// Writes one CSV row per statistic collector of the active experiment, with sixteen
		/// columns ranging from Scenario to the upper percentile's interval end. Numbers use the
		/// default ToString format, so the current culture decides decimal marks.
		/// </summary>
		private void ExportResponseSummary(CommandItem command)
		{
			if (host != null && GetActiveExperiment() != null)
			{
				Experiment2 experiment = GetActiveExperiment();
				// For example, a project path of Line.proj, model Model and experiment Exp1 give
				// the default name Line_Model_Exp1_ResponseSummary.csv.
				string fileName = new StringBuilder(BuildExportFileName(GetProjectContext().a(), experiment.GetModelName(), experiment.Name, "ResponseSummary")).Append(".csv").ToString();
				string saveFileName = host.GetSaveFileName(FileDialogMode.Option5, fileName, FileFilterKind.Option0);
				// A cancelled save dialog returns null or empty, and then no file is written.
				if (!string.IsNullOrEmpty(saveFileName))
				{
					try
					{
						// The separator comes from the project settings. It is used both to join
						// fields and to tell CsvEscaping which character needs quoting.
						char separatorChar = this.GetProjectContext().A().bB();
						using (StreamWriter streamWriter = File.CreateText(saveFileName))
						{
							streamWriter.WriteLine(string.Format("Scenario{0}Response{0}Count{0}Mean{0}Median{0}Minimum{0}Maximum{0}HalfWidth{0}Mean Confidence Interval Start{0}Mean Confidence Interval End{0}Lower Percentile{0}Lower Percentile Confidence Interval Start{0}Lower Percentile Confidence Interval End{0}Upper Percentile{0}Upper Percentile Confidence Interval Start{0}Upper Percentile Confidence Interval End", separatorChar));
							StringBuilder stringBuilder = new StringBuilder();
							foreach (StatisticCollector statistic in experiment.GetResponseStatistics())
							{
								// The builder is reused across rows, and resetting Length clears
								// the previous row without allocating a new buffer.
								stringBuilder.Length = 0;
								stringBuilder.Append(CsvEscaping.Escape(statistic.ScenarioName, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statistic.ResponseName, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statistic.Count.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statistic.Average.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statistic.Median.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statistic.Minimum.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statistic.Maximum.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statistic.HalfWidth.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statistic.AverageConfidenceIntervalStart.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statistic.AverageConfidenceIntervalEnd.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statistic.LowerPercentile.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statistic.LowerPercentileConfidenceIntervalStart.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statistic.LowerPercentileConfidenceIntervalEnd.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statistic.UpperPercentile.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statistic.UpperPercentileConfidenceIntervalStart.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statistic.UpperPercentileConfidenceIntervalEnd.ToString(), separatorChar));
								streamWriter.WriteLine(stringBuilder.ToString());
							}
							streamWriter.Close();
						}
						// The file opens only after the writer has been disposed. An exception
						// while creating or writing it skips this step and reaches the catch
						// instead.
						host.OpenLink(saveFileName);
					}
					catch (Exception ex)
					{
						// Any failure is reduced to its message and shown through the host.
						host.NotifyError(ex.Message, false);
					}
				}
			}
		}

		/// <summary>
		/// Writes one CSV row per scenario and replication pair, with one column per experiment
		/// response. A cell is NaN when that replication reported no value for the response.
		/// </summary>
		private void ExportResponseDetail(CommandItem command)
		{
			if (host != null && GetActiveExperiment() != null)
			{
				Experiment2 experiment = GetActiveExperiment();
				string fileName = new StringBuilder(BuildExportFileName(GetProjectContext().a(), experiment.GetModelName(), experiment.Name, "ResponseDetail")).Append(".csv").ToString();
				string saveFileName = host.GetSaveFileName(FileDialogMode.Option5, fileName, FileFilterKind.Option0);
				if (!string.IsNullOrEmpty(saveFileName))
				{
					try
					{
						char separatorChar = this.GetProjectContext().A().bB();
						using (StreamWriter streamWriter = File.CreateText(saveFileName))
						{
							// This state object is shared by every per-scenario collector below,
							// so all scenarios fill the same table.
							ScenarioResponses state = new ScenarioResponses();
							// The escaped response names form both the header columns and the
							// order in which each row's cells are looked up.
							List<string> list = new List<string>();
							foreach (ExperimentResponse response in experiment.Responses())
							{
								list.Add(CsvEscaping.Escape(response.Name, separatorChar));
							}
							string s = string.Format("Scenario{0}Replication", separatorChar);
							// Without responses, the header has only the Scenario and Replication
							// columns, and so does each row.
							if (list.Count > 0)
							{
								s = s + separatorChar + string.Join(separatorChar.ToString(), list);
							}
							streamWriter.WriteLine(s);
							state.ValuesByKey = new Dictionary<LookupKey, Dictionary<string, double>>();
							// Each object from BX() is cast to ExperimentScenario. Any other
							// object throws, and the catch turns that into an error message.
							foreach (ObjectInstance instance in experiment.BX())
							{
								ScenarioResponseCollector scenarioState = new ScenarioResponseCollector();
								scenarioState.Responses = state;
								scenarioState.Scenario = (ExperimentScenario)instance;
								// The collector's A method receives each replication's results and
								// files them under the key (scenario name, replication number).
								scenarioState.Scenario.ForwardReplicationResponses(new ExperimentScenario.ResultCallback(scenarioState.A));
							}
							// The dictionary has no defined order, so its entries are copied into
							// a list and sorted by key to fix the row order.
							List<Tuple<LookupKey, Dictionary<string, double>>> list2 = new List<Tuple<LookupKey, Dictionary<string, double>>>();
							foreach (KeyValuePair<LookupKey, Dictionary<string, double>> keyValuePair in state.ValuesByKey)
							{
								list2.Add(new Tuple<LookupKey, Dictionary<string, double>>(keyValuePair.Key, keyValuePair.Value));
							}
							list2.Sort(DelegateCache.Instance.CompareTuplesByKey);
							StringBuilder stringBuilder = new StringBuilder();
							foreach (Tuple<LookupKey, Dictionary<string, double>> entry in list2)
							{
								stringBuilder.Length = 0;
								// The row starts with the key's Label and Index15, which fill the
								// Scenario and Replication columns.
								stringBuilder.Append(CsvEscaping.Escape(entry.Item1.Label, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(entry.Item1.Index15.ToString(), separatorChar));

								foreach (string text in list)
								{
									// TryGetValue sets result to 0 on a miss, and the code then
									// replaces it with NaN so a missing value is not written as a
									// real zero.
									double result = 0.0;
									if (!entry.Item2.TryGetValue(text, out result))
									{
										result = double.NaN;
									}
									stringBuilder.Append(separatorChar).Append(CsvEscaping.Escape(result.ToString(), separatorChar));
								}
								streamWriter.WriteLine(stringBuilder.ToString());
							}
							streamWriter.Close();
						}
						host.OpenLink(saveFileName);
					}
					catch (Exception ex)
					{
						host.NotifyError(ex.Message, false);
					}
				}
			}
		}

		/// <summary>
		/// Returns cGS only while the experiment container's ResponseSensitivity view is active,
		/// and null otherwise.
		/// </summary>
		private ExperimentSensitivity CurrentStatisticsView() => activeViewKey != null && GetExperimentViewContainer() != null && activeViewKey == GetExperimentViewContainer().A(ExperimentViewType.ResponseSensitivity) ? GetExperimentViewContainer().cGS : null;

		/// <summary>
		/// Enables the command only while the ResponseSensitivity view is active.
		/// </summary>
		private void UpdateHasStatisticsView(CommandItem command)
		{
			command.SetEnabled(CurrentStatisticsView() != null);
		}

		/// <summary>
		/// Returns the sensitivity view's scenario names for a drop-down, or an empty list when
		/// that view is not active.
		/// </summary>
		private object GetStatisticsViewItems(CommandItem command)
		{
			List<string> list = new List<string>();
			if (CurrentStatisticsView() != null)
			{
				list.AddRange(CurrentStatisticsView().GetScenarioNames());
			}
			return list;
		}

		/// <summary>
		/// Reuses UpdateHasStatisticsView for the enabled state, then shows the view's current
		/// scenario name as the selected value.
		/// </summary>
		private void UpdateStatisticsViewSelection(CommandItem command)
		{
			UpdateHasStatisticsView(command);
			if (command.IsEnabled())
			{
				command.SetCurrentValue(CurrentStatisticsView().GetScenarioName());
			}
		}


		/// <summary>
		/// Passes the chosen drop-down text to AnalyseScenario. The value is converted with
		/// ToString before the view is checked.
		/// </summary>
		private void SetStatisticsViewFilter(CommandItem command)
		{
			string text = command.GetCurrentValue().ToString();
			if (CurrentStatisticsView() != null)
			{
				CurrentStatisticsView().AnalyseScenario(text);
			}
		}
		/// <summary>
		/// Enables the command only when the sensitivity view is active and has at least one grid
		/// record.
		/// </summary>
		private void UpdateStatisticsViewHasItems(CommandItem command)
		{
			command.SetEnabled(CurrentStatisticsView() != null && CurrentStatisticsView().GetGridRecords().Count > 0);
		}


		/// <summary>
		/// Clears the sensitivity view's records, if that view is active.
		/// </summary>
		private void ClearStatisticsViewItems(CommandItem command)
		{
			if (CurrentStatisticsView() != null)
			{
				CurrentStatisticsView().ClearRecords();
			}
		}

		/// <summary>
		/// Returns cGs only while the experiment container's InputAnalysis view is active, and null
		/// otherwise.
		/// </summary>
		private InputUncertaintyViewModel CurrentDataView() => activeViewKey != null && GetExperimentViewContainer() != null && activeViewKey == GetExperimentViewContainer().A(ExperimentViewType.InputAnalysis) ? GetExperimentViewContainer().cGs : null;


		/// <summary>
		/// Enables the command only while the InputAnalysis view is active.
		/// </summary>
		private void UpdateHasDataView(CommandItem command)
		{
			command.SetEnabled(CurrentDataView() != null);
		}

		/// <summary>
		/// Returns the input-analysis instance names, or an empty list when that view is not
		/// active.
		/// </summary>
		private object GetDataViewItems(CommandItem command)
		{
			List<string> list = new List<string>();
			if (CurrentDataView() != null)
			{
				list.AddRange(CurrentDataView().GetInstanceNames());
			}
			return list;
		}


		/// <summary>
		/// Enables the command like UpdateHasDataView, then shows the selected instance's name as
		/// the current value.
		/// </summary>
		private void UpdateDataViewSelection(CommandItem command)
		{
			UpdateHasDataView(command);
			if (command.IsEnabled())
			{
				command.SetCurrentValue(CurrentDataView().GetSelectedInstanceName());
			}
		}


		/// <summary>
		/// Selects the input-analysis instance whose name matches the drop-down text.
		/// </summary>
		private void SetDataViewFilter(CommandItem command)
		{
			string text = command.GetCurrentValue().ToString();
			if (CurrentDataView() != null)
			{
				CurrentDataView().SelectInstanceByName(text);
			}
		}
		/// <summary>
		/// While the input-analysis view is active, the command is enabled and shows the selected
		/// instance index; otherwise it is disabled.
		/// </summary>
		private void UpdateDataViewEnabled(CommandItem command)
		{
			if (CurrentDataView() != null)
			{
				command.SetEnabled(true);
				command.SetCurrentValue(CurrentDataView().GetSelectedInstanceIndex());
				return;
			}
			command.SetEnabled(false);
		}


		/// <summary>
		/// While the input-analysis view is active, the command is enabled and shows the instance
		/// count; otherwise it is disabled.
		/// </summary>
		private void UpdateDataViewDefault(CommandItem command)
		{
			if (CurrentDataView() != null)
			{
				command.SetEnabled(true);
				command.SetCurrentValue(CurrentDataView().GetInstanceCount());
				return;
			}
			command.SetEnabled(false);
		}


		/// <summary>
		/// Converts the command's value with Convert.ToInt32 and passes it to SetReplicationCount.
		/// A value that cannot be converted throws here.
		/// </summary>
		private void SetDataViewIndex(CommandItem command)
		{
			if (CurrentDataView() != null)
			{
				CurrentDataView().SetReplicationCount(System.Convert.ToInt32(command.GetCurrentValue()));
			}
		}


		/// <summary>
		/// WriteRunFlag sets the general run state first. This method can then only narrow it, by
		/// also requiring an active input-analysis view with a selected instance.
		/// </summary>
		private void UpdateDataViewRunEnabled(CommandItem command)
		{
			WriteRunFlag(command);
			if (command.IsEnabled())
			{
				command.SetEnabled(CurrentDataView() != null && CurrentDataView().GetSelectedInstance() != null);
			}
		}


		/// <summary>
		/// Runs the active experiment for the selected input instance. The request is checked
		/// against ValidateSampleSize before anything starts.
		/// </summary>
		private void RunInputUncertaintyExperiment(CommandItem command)
		{
			if (IsExperimentRunnable() && CurrentDataView() != null && CurrentDataView().GetSelectedInstance() != null)
			{
				string text = GetActiveExperiment().ValidateSampleSize(CurrentDataView().GetSelectedInstance(), CurrentDataView().GetSelectedInstanceIndex());
				// A non-null result from ValidateSampleSize is an error message: it is shown, and
				// the run is not started.
				if (text != null)
				{
					host.NotifyError(text, false);
					return;
				}
				WriteLog("Run experiment input uncertainty");
				try
				{
					// RunResponseAsync is called inside the try, so only exceptions thrown while
					// starting the run are caught here.
					GetActiveExperiment().RunResponseAsync(CurrentDataView().GetSelectedInstance());
				}
				catch (Exception value)
				{
					// The failure is logged in two parts, and is shown to the user only when a
					// host exists.
					WriteLog("Exception when attempting to run an experiment for input uncertainty:");
					LogException(value);
					if (host != null)
					{
						host.NotifyError(string.Format(LocalizedStrings.ExperimentCouldNotBeRun(), value.Message), false);
					}
				}
			}
		}
		/// <summary>
		/// Enables the command only when the input-analysis view has at least one result entry.
		/// </summary>
		private void UpdateDataViewHasItems(CommandItem command)
		{
			command.SetEnabled(CurrentDataView() != null && CurrentDataView().GetResultEntries().Count > 0);
		}


		/// <summary>
		/// Calls ExportUncertaintyCsv on the input-analysis view, if that view is active.
		/// </summary>
		private void ResetDataView(CommandItem command)
		{
			if (CurrentDataView() != null)
			{
				CurrentDataView().ExportUncertaintyCsv();
			}
		}


		/// <summary>
		/// Returns the model's PivotGridView while its ResultsGrid view is active. The as cast
		/// gives null when that view is not a ResultGridSource.
		/// </summary>
		private ResultGridSource CurrentModelView() => activeViewKey != null && GetModelViewContainer() != null && activeViewKey == ((EnumSelectorBase<ModelViewType>)GetModelViewContainer()).A(ModelViewType.ResultsGrid) ? (GetModelViewContainer().PivotGridView as ResultGridSource) : null;



		/// <summary>
		/// Returns cGr only while the experiment container's ResultGrid view is active, and null
		/// otherwise.
		/// </summary>
		private ExperimentResultSource CurrentExperimentView2() => activeViewKey != null && GetExperimentViewContainer() != null && activeViewKey == GetExperimentViewContainer().A(ExperimentViewType.ResultGrid) ? GetExperimentViewContainer().cGr : null;


		/// <summary>
		/// Picks the first non-null holder in this order: the model results grid, then the
		/// experiment result grid, then GetViewForType48. The first operand is cast to
		/// NamedViewsHolder so the whole ?? chain has one type.
		/// </summary>
		private NamedViewsHolder CurrentView2() => (NamedViewsHolder)CurrentModelView() ?? CurrentExperimentView2() ?? GetViewForType48();



		/// <summary>
		/// Joins the project file's base name, the model name and the optional parts with
		/// underscores. For example, (Line.proj, Model, null, ResultsSummary) gives
		/// Line_Model_ResultsSummary. An empty or null experiment name or suffix adds no segment,
		/// but a null model name still adds a trailing underscore.
		/// </summary>
		public string BuildExportFileName(string projectPath, string modelName, string experimentName, string suffix)
		{
			string text = Path.GetFileNameWithoutExtension(projectPath);
			text = text + "_" + modelName;
			if (!string.IsNullOrEmpty(experimentName))
			{
				text = text + "_" + experimentName;
			}
			if (!string.IsNullOrEmpty(suffix))
			{
				text = text + "_" + suffix;
			}
			return text;
		}

		/// <summary>
		/// Writes summaries as CSV. With includeScenario set, there is a leading Scenario column
		/// and five statistic columns from Average to Standard Deviation. Without it, there is one
		/// Value column filled from Average.
		/// </summary>
		private void WriteStatisticsCsv(string baseName, IEnumerable<IStatisticsReturnValueSummary> summaries, bool includeScenario)
		{
			if (host != null)
			{
				string fileName = baseName + ".csv";
				string saveFileName = host.GetSaveFileName(FileDialogMode.Option5, fileName, FileFilterKind.Option0);
				if (!string.IsNullOrEmpty(saveFileName))
				{
					try
					{
						char separatorChar = GetProjectContext().A().bB();
						using (StreamWriter streamWriter = File.CreateText(saveFileName))
						{
							if (includeScenario)
							{
								streamWriter.Write(string.Format("Scenario{0}", separatorChar));
							}
							streamWriter.Write(string.Format("Object Type{0}Object Name{0}Data Source{0}Time Period{0}Category{0}Data Item{0}Statistic Type{0}", separatorChar));
							if (includeScenario)
							{
								streamWriter.WriteLine(string.Format("Average{0}Minimum{0}Maximum{0}Half Width{0}Standard Deviation", separatorChar));
							}
							else
							{
								streamWriter.WriteLine("Value");
							}
							StringBuilder stringBuilder = new StringBuilder();
							// Copying into a list evaluates a lazy sequence, such as the Select in
							// ExportResultsSummary, exactly once before sorting.
							List<IStatisticsReturnValueSummary> list = new List<IStatisticsReturnValueSummary>(summaries);
							// Sort uses the elements' own comparison. If they are not comparable,
							// it throws, and the catch below reports that.
							list.Sort();
							foreach (IStatisticsReturnValueSummary statisticsReturnValueSummary in list)
							{
								stringBuilder.Length = 0;
								if (includeScenario)
								{
									stringBuilder.Append(CsvEscaping.Escape(statisticsReturnValueSummary.ScenarioName, separatorChar)).Append(separatorChar);
								}
								// An infinite Average is written as the word Infinity, whether it
								// is positive or negative; every other value uses ToString.
								stringBuilder.Append(CsvEscaping.Escape(statisticsReturnValueSummary.ObjectType, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValueSummary.ObjectName, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValueSummary.DataSource, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValueSummary.TimePeriodForDisplay, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValueSummary.StatisticCategory, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValueSummary.DataItem, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValueSummary.StatisticType, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(double.IsInfinity(statisticsReturnValueSummary.Average) ? "Infinity" : statisticsReturnValueSummary.Average.ToString(), separatorChar));
								if (includeScenario)
								{
									stringBuilder.Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValueSummary.Minimum.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValueSummary.Maximum.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValueSummary.HalfWidth.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValueSummary.StandardDeviation.ToString(), separatorChar));
								}
								streamWriter.WriteLine(stringBuilder.ToString());
							}
							streamWriter.Close();
						}
						host.OpenLink(saveFileName);
					}
					catch (Exception ex)
					{
						host.NotifyError(ex.Message, false);
					}
				}
			}
		}

		/// <summary>
		/// Writes one CSV row per statistics return value, including the scenario and replication
		/// number. The rows are the values delivered to the gatherer's callback, sorted by their
		/// own ordering.
		/// </summary>
		private void WriteStatisticsReturnValuesCsv(string baseName, Experiment2 experiment)
		{
			if (host != null)
			{
				string fileName = baseName + ".csv";
				string saveFileName = host.GetSaveFileName(FileDialogMode.Option5, fileName, FileFilterKind.Option0);
				if (!string.IsNullOrEmpty(saveFileName))
				{
					try
					{
						char separatorChar = GetProjectContext().A().bB();
						using (StreamWriter streamWriter = File.CreateText(saveFileName))
						{
							StatisticsGatherer state = new StatisticsGatherer();
							streamWriter.WriteLine(string.Format("Scenario{0}Replication{0}Object Type{0}Object Name{0}Data Source{0}Time Period{0}Category{0}Data Item{0}Statistic Type{0}Value", separatorChar));
							StringBuilder stringBuilder = new StringBuilder();
							state.Values = new List<StatisticsReturnValue>();
							// ExecuteOrDefer hands each value to StatisticsGatherer.A, which
							// appends it to state.Values. Sorting and writing then use whatever
							// has been gathered at that point.
							experiment.ExecuteOrDefer(new Action<StatisticsReturnValue>(state.A));
							state.Values.Sort();
							foreach (StatisticsReturnValue statisticsReturnValue in state.Values)
							{
								stringBuilder.Length = 0;
								stringBuilder.Append(CsvEscaping.Escape(statisticsReturnValue.ScenarioName, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValue.ReplicationNumber.ToString(), separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValue.ObjectType, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValue.ObjectName, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValue.DataSource, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValue.TimePeriodForDisplay, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValue.StatisticCategory, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValue.DataItem, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValue.StatisticType, separatorChar)).Append(separatorChar).Append(CsvEscaping.Escape(statisticsReturnValue.Value.ToString(), separatorChar));
								streamWriter.WriteLine(stringBuilder.ToString());
							}
							streamWriter.Close();
						}
						host.OpenLink(saveFileName);
					}
					catch (Exception ex)
					{
						host.NotifyError(ex.Message, false);
					}
				}
			}
		}

		/// <summary>
		/// Enables the command only while the model's results grid is the active view.
		/// </summary>
		private void UpdateHasModelView(CommandItem command)
		{
			command.SetEnabled(CurrentModelView() != null);
		}

		/// <summary>
		/// Enables the command only while there is an active run that is not ending.
		/// </summary>
		private void UpdateHasResultsSet(CommandItem command)
		{
			command.SetEnabled(ActiveRun != null && !ActiveRun.IsRunEnding());
		}

		/// <summary>
		/// Exports the active run's primary return values without a scenario column. Passing null
		/// as the experiment name leaves that segment out of the file name.
		/// </summary>
		private void ExportResultsSummary(CommandItem command)
		{
			ExperimentRunner runner = ActiveRun;
			if (runner != null)
			{
				string arg = BuildExportFileName(GetProjectContext().a(), runner.Name, null, "ResultsSummary");
				// Each single value is written as a one-value summary in the run's units.
				WriteStatisticsCsv(arg, runner.GetPrimaryDispatcher().GetReturnValues().Select(value => (IStatisticsReturnValueSummary)new StatisticsReturnValueSummary(value.Identifier, value.Value, value.UnitType, runner)), false);
			}
		}

		/// <summary>
		/// Enables the command only while the experiment ResultGrid view is active.
		/// </summary>
		private void UpdateHasExperimentView(CommandItem command)
		{
			command.SetEnabled(CurrentExperimentView2() != null);
		}

		/// <summary>
		/// Enables the command only when there is an active experiment that is not running.
		/// </summary>
		private void UpdateCanExportResultsDetail(CommandItem command)
		{
			command.SetEnabled(GetActiveExperiment() != null && !GetActiveExperiment().IsRunning());
		}


		/// <summary>
		/// Exports the active experiment's statistic summaries, with a scenario column and five
		/// statistic columns.
		/// </summary>
		private void ExportExperimentResultsSummary(CommandItem command)
		{
			Experiment2 experiment = GetActiveExperiment();
			if (experiment != null)
			{
				string arg = BuildExportFileName(GetProjectContext().a(), experiment.GetModelName(), experiment.Name, "ResultsSummary");
				WriteStatisticsCsv(arg, experiment.StatisticsSummaries(), true);
			}
		}


		/// <summary>
		/// Exports every individual return value of the active experiment, with its scenario and
		/// replication.
		/// </summary>
		private void ExportExperimentResultsDetail(CommandItem command)
		{
			Experiment2 experiment = GetActiveExperiment();
			if (experiment != null)
			{
				string arg = BuildExportFileName(GetProjectContext().a(), experiment.GetModelName(), experiment.Name, "ResultsDetail");
				WriteStatisticsReturnValuesCsv(arg, experiment);
			}
		}

		/// <summary>
		/// Enables the command only when GetViewForType48 returns a view.
		/// </summary>
		private void UpdateHasCurrentView(CommandItem command)
		{
			command.SetEnabled(GetViewForType48() != null);
		}

		/// <summary>
		/// Enables the command only when that view exists and IsPlanningMode is false.
		/// </summary>
		private void UpdateCanEditCurrentView(CommandItem command)
		{
			command.SetEnabled(GetViewForType48() != null && !IsPlanningMode());
		}

		/// <summary>
		/// Does the same as ExportResultsSummary, but reads the secondary dispatcher and uses the
		/// suffix PlanResultsSummary.
		/// </summary>
		private void ExportPlanResultsSummary(CommandItem command)
		{
			ExperimentRunner runner = ActiveRun;
			if (runner != null)
			{
				string arg = BuildExportFileName(GetProjectContext().a(), runner.Name, null, "PlanResultsSummary");
				// Each single value is written as a one-value summary in the run's units.
				WriteStatisticsCsv(arg, runner.GetSecondaryDispatcher().GetReturnValues().Select(value => (IStatisticsReturnValueSummary)new StatisticsReturnValueSummary(value.Identifier, value.Value, value.UnitType, runner)), false);
			}
		}


		/// <summary>
		/// Enables the command only when CurrentView2 finds a named-view holder.
		/// </summary>
		private void UpdateHasView(CommandItem command)
		{
			command.SetEnabled(CurrentView2() != null);
		}


		/// <summary>
		/// Asks for a name and adds a named view with that name to the current holder. A null
		/// answer, which is what the host returns on cancel, adds nothing.
		/// </summary>
		private void PromptForNewViewName(CommandItem command)
		{
			if (host != null && CurrentView2() != null)
			{
				// The model is taken from the active run, or else from the active experiment's
				// model document. Name counting covers every holder of that model.
				ExperimentRunner runner = ActiveRun ?? GetActiveExperiment()?.ModelDocument();
				Dictionary<string, int> arg = CountViewNamesByModel(runner);
				string text = host.PromptForString(LocalizedStrings.AddNamedViewTitle(), LocalizedStrings.EditNamedViewPrompt(), GenerateUniqueViewName(arg), DelegateCache.Instance.EmptyStringFallback);
				if (text != null)
				{
					CurrentView2().AddNamedView(text);
				}
			}
		}

		/// <summary>
		/// Counts how often each view name occurs across all holders of the model. The same name in
		/// two holders gives a count of 2.
		/// </summary>
		private Dictionary<string, int> CountViewNamesByModel(ExperimentRunner runner)
		{
			NamedViewCounter state = new NamedViewCounter();
			state.Counts = new Dictionary<string, int>();
			ForEachViewInModel(runner, new Action<NamedViewsHolder>(state.A));
			return state.Counts;
		}

		/// <summary>
		/// Starts at the number of distinct names and counts up until it finds a free name. For
		/// example, {View1, View2} starts at View2, finds it taken, and returns View3; an empty
		/// dictionary returns View0.
		/// </summary>
		private string GenerateUniqueViewName(Dictionary<string, int> viewNames)
		{
			string text = "View";
			int num = viewNames.Count;
			string text2;
			while (viewNames.Keys.Contains(text2 = text + ((int)num).ToString()))
			{
				num++;
			}
			return text2;
		}

		/// <summary>
		/// Builds the replace menu: the current holder's own views sorted by CompareTextAscending,
		/// then an empty CommandMenuItem, then the public views of the model's other holders.
		/// </summary>
		private object GetViewMenuItems(CommandItem command)
		{
			List<IMenuItem> list = new List<IMenuItem>();
			NamedViewsHolder holder = CurrentView2();
			if (holder != null)
			{
				if (holder.GetNamedViews() != null)
				{
					foreach (NamedView namedView in holder.GetNamedViews())
					{
						list.Add(new CommandMenuItem(namedView.GetDisplayName(false), DorvetecCommand.ReplaceNamedPivotView, namedView));
					}
				}
				list.Sort(DelegateCache.Instance.CompareTextAscending);
				// The other holders' views come already sorted from GetViewCommands.
				List<IMenuItem> list2 = GetViewCommands(holder, DorvetecCommand.ReplaceNamedPivotView);
				if (list2.Count > 0)
				{
					list.Add(new CommandMenuItem());
					list.AddRange(list2);
				}
			}
			return list;
		}

		/// <summary>
		/// Asks with the AskApplyCameraToNamedView text, and on yes calls CaptureNamedView with the
		/// chosen view. It does nothing without a NamedView value, a holder or a host.
		/// </summary>
		private void DeleteViewWithConfirmation(CommandItem command)
		{
			NamedView namedView = command.GetCurrentValue() as NamedView;
			if (namedView != null && CurrentView2() != null && host != null && host.AskYesNoQuestion(string.Format(LocalizedStrings.AskApplyCameraToNamedView(), namedView.Name)))
			{
				CurrentView2().CaptureNamedView(namedView);
			}
		}

		/// <summary>
		/// Calls ActivateNextNamedView on the current holder, if there is one.
		/// </summary>
		private void ResetCurrentView(CommandItem command)
		{
			if (CurrentView2() != null)
			{
				CurrentView2().ActivateNextNamedView();
			}
		}

		/// <summary>
		/// Builds the go-to menu: own views with their images sorted ordinally, then the other
		/// holders' public views after an empty item, then one last item whose view is null.
		/// </summary>
		private object GetGoToViewMenuItems(CommandItem command)
		{
			List<IMenuItem> list = new List<IMenuItem>();
			NamedViewsHolder holder = CurrentView2();
			if (holder != null)
			{
				if (holder.GetNamedViews() != null)
				{
					foreach (NamedView namedView in holder.GetNamedViews())
					{
						list.Add(new CommandMenuItem(namedView.GetDisplayName(false), DorvetecCommand.GoToNamedPivotView, namedView, holder.GetNamedViewImage(namedView)));
					}
				}
				list.Sort(DelegateCache.Instance.CompareTextOrdinal);
				List<IMenuItem> list2 = GetViewCommands(holder, DorvetecCommand.GoToNamedPivotView);
				if (list2.Count > 0)
				{
					list.Add(new CommandMenuItem());
					list.AddRange(list2);
				}
				// An empty item is added only when something comes before it, so the menu never
				// starts with one.
				if (list.Count > 0)
				{
					list.Add(new CommandMenuItem());
				}
				list.Add(new CommandMenuItem(LocalizedStrings.kU(), DorvetecCommand.GoToNamedPivotView, null));
			}
			return list;
		}


		/// <summary>
		/// Passes the chosen item's view to ApplyNamedView, so the last go-to item passes null.
		/// </summary>
		private void GoToView2(CommandItem command)
		{
			if (CurrentView2() != null)
			{
				NamedView namedView = command.GetCurrentValue() as NamedView;
				CurrentView2().ApplyNamedView(namedView);
			}
		}

		/// <summary>
		/// Returns the current holder's named views, or null when no holder is found.
		/// </summary>
		private object GetViewList(CommandItem command)
		{
			if (CurrentView2() != null)
			{
				return CurrentView2().GetNamedViews();
			}
			return null;
		}

		/// <summary>
		/// Stores the selected list index for IsSelectedViewValid and the delete and rename
		/// methods. The unboxing cast throws if the value is not a boxed int.
		/// </summary>
		private void SetSelectedViewIndex(CommandItem command)
		{
			operationCount = (int)command.GetCurrentValue();
		}

		/// <summary>
		/// Accepts the stored index only when 0 &lt;= index &lt; Count of the current holder's
		/// views. For example, with 3 views, indexes 0 to 2 pass and -1 or 3 fail.
		/// </summary>
		private bool IsSelectedViewValid() => operationCount >= 0 && CurrentView2() != null && CurrentView2().GetNamedViews() != null && operationCount < CurrentView2().GetNamedViews().Count;

		/// <summary>
		/// Enables the command only when a holder exists and the stored index is inside its view
		/// list.
		/// </summary>
		private void UpdateCanRenameView(CommandItem command)
		{
			UpdateHasView(command);
			if (command.IsEnabled())
			{
				command.SetEnabled(IsSelectedViewValid());
			}
		}

		/// <summary>
		/// Removes the view at the stored index after the user confirms by its name. The name is
		/// read before asking, so the question names the view that will be removed.
		/// </summary>
		private void DeleteSelectedView(CommandItem command)
		{
			if (CurrentView2() != null && IsSelectedViewValid() && host != null)
			{
				string name = CurrentView2().GetNamedViews()[operationCount].Name;
				if (host.AskYesNoQuestion(string.Format(LocalizedStrings.AskRemoveNamedView(), name)))
				{
					CurrentView2().RemoveNamedViewAt(operationCount);
				}
			}
		}

		/// <summary>
		/// Edits a detached copy that has no holder or host, so cancelling the dialog leaves the
		/// real view unchanged.
		/// </summary>
		private void RenameSelectedView(CommandItem command)
		{
			if (CurrentView2() != null && IsSelectedViewValid() && host != null)
			{
				NamedView namedView = CurrentView2().GetNamedViews()[operationCount];
				NamedView obj = new NamedView(namedView.Name, (NamedViewsHolder)null, (INamedViewHost)null, false)
				{
					Public = namedView.Public
				};
				if (host.PromptWithObject(obj, LocalizedStrings.EditNamedViewTitle()))
				{
					// The old name is saved before it is overwritten, because RenameActiveView
					// needs both the old and the new name.
					string text = namedView.Name;
					namedView.Name = obj.Name;
					namedView.Public = obj.Public;
					CurrentView2().RenameActiveView(text, namedView.Name);
				}
			}
		}

		/// <summary>
		/// Lists the public views of every holder in the model except the given one, sorted by
		/// CompareTextDescending. The name counts cover all holders, so a duplicated name gets
		/// GetDisplayName(true).
		/// </summary>
		private List<IMenuItem> GetViewCommands(NamedViewsHolder holder, DorvetecCommand commandId)
		{
			NamedViewCommandLister state = new NamedViewCommandLister();
			state.ExcludedHolder = holder;
			state.CommandId = commandId;
			state.Items = new List<IMenuItem>();
			ExperimentRunner runner = ActiveRun ?? GetActiveExperiment()?.ModelDocument();
			state.NameCounts = CountViewNamesByModel(runner);
			ForEachViewInModel(runner, new Action<NamedViewsHolder>(state.A));
			state.Items.Sort(DelegateCache.Instance.CompareTextDescending);
			return state.Items;
		}

		/// <summary>
		/// Visits the model's pivot grid view, then its detailed results view, then each
		/// experiment's result source, and skips any that are null.
		/// </summary>
		private void ForEachViewInModel(ExperimentRunner runner, Action<NamedViewsHolder> action)
		{
			ModelViewManager manager = GetModelViewContainerFor(runner);
			if (manager.PivotGridView != null)
			{
				action(manager.PivotGridView);
			}
			if (manager.DetailedResultsView != null)
			{
				action(manager.DetailedResultsView);
			}
			foreach (Experiment2 owner in runner.GetExperiments())
			{
				ExperimentResultSource source = GetExperimentViewContainerFor(owner).cGr;
				if (source != null)
				{
					action(source);
				}
			}
		}

		/// <summary>
		/// Returns the dashboard for the active view. It checks the model's interactive dashboard,
		/// then the model's planning dashboard, then the experiment's dashboard, and returns null
		/// when none of them matches.
		/// </summary>
		internal DashboardReportBase CurrentPivotTable()
		{
			if (activeViewKey != null)
			{
				if (GetModelViewContainer() != null)
				{
					if (activeViewKey == ((EnumSelectorBase<ModelViewType>)GetModelViewContainer()).A(ModelViewType.InteractiveDashboardReport))
					{
						return GetModelViewContainer().InteractiveDashboardReportsView;
					}
					if (activeViewKey == ((EnumSelectorBase<ModelViewType>)GetModelViewContainer()).A(ModelViewType.PlanningDashboardReport))
					{
						return GetModelViewContainer().PlanningDashboardReportsView;
					}
				}
				if (GetExperimentViewContainer() != null && activeViewKey == GetExperimentViewContainer().A(ExperimentViewType.DashboardReport))
				{
					return GetExperimentViewContainer().cGR;
				}
			}
			return null;
		}


		/// <summary>
		/// Enables the command only while the model's interactive dashboard view is active.
		/// </summary>
		private void UpdateIsModelTableView(CommandItem command)
		{
			command.SetEnabled(IsModelViewActive(ModelViewType.InteractiveDashboardReport));
		}


		/// <summary>
		/// Enables the command only while that dashboard is active and GetEngine().aq() is true.
		/// Visibility follows the enabled state, so a disabled command is also hidden.
		/// </summary>
		private void UpdateModelTableViewEnabled(CommandItem command)
		{
			command.SetEnabled(IsModelViewActive(ModelViewType.InteractiveDashboardReport) && GetEngine().aq());
			command.SetVisible(command.IsEnabled());
		}


		/// <summary>
		/// Enables the command only while the model's planning dashboard view is active.
		/// </summary>
		private void UpdateIsModelChartView(CommandItem command)
		{
			command.SetEnabled(IsModelViewActive(ModelViewType.PlanningDashboardReport));
		}

		/// <summary>
		/// Enables the command only while the experiment's dashboard view is active.
		/// </summary>
		private void UpdateIsExperimentTableView(CommandItem command)
		{
			command.SetEnabled(IsExperimentViewActive(ExperimentViewType.DashboardReport));
		}


		/// <summary>
		/// Enables the command only while the experiment dashboard is active and aq() is true, and
		/// hides it whenever it is disabled.
		/// </summary>
		private void UpdateExperimentTableEnabled(CommandItem command)
		{
			command.SetEnabled(IsExperimentViewActive(ExperimentViewType.DashboardReport) && GetEngine().aq());
			command.SetVisible(command.IsEnabled());
		}


		/// <summary>
		/// Enables the command only when there is a dashboard and aq() is true. Availability
		/// depends on aq() alone.
		/// </summary>
		private void UpdateTableActionsEnabled(CommandItem command)
		{
			command.SetEnabled(CurrentPivotTable() != null && GetEngine().aq());
			command.SetAvailable(GetEngine().aq());
		}


		/// <summary>
		/// Calls CreateDashboard on the active dashboard, if there is one.
		/// </summary>
		private void RefreshTableData(CommandItem command)
		{
			if (CurrentPivotTable() != null)
			{
				CurrentPivotTable().CreateDashboard();
			}
		}


		/// <summary>
		/// Enables the command only when the dashboard has at least one data source name, and shows
		/// the current dashboard name whenever a dashboard exists.
		/// </summary>
		private void UpdateTableItemsAvailable(CommandItem command)
		{
			command.SetEnabled(CurrentPivotTable() != null && Enumerable.Count<string>(CurrentPivotTable().GetDataSourceNames()) > 0);
			if (CurrentPivotTable() != null)
			{
				command.SetCurrentValue(CurrentPivotTable().GetDashboardName());
			}
		}

		/// <summary>
		/// Sets the dashboard name to the command's value as text.
		/// </summary>
		private void SetTableFilter(CommandItem command)
		{
			if (CurrentPivotTable() != null)
			{
				CurrentPivotTable().SetDashboardName(command.GetCurrentValue().ToString());
			}
		}

		/// <summary>
		/// Returns a list copy of the data source names, or null when no dashboard is active.
		/// </summary>
		private object GetTableItems(CommandItem command)
		{
			if (CurrentPivotTable() != null)
			{
				return Enumerable.ToList<string>(CurrentPivotTable().GetDataSourceNames());
			}
			return null;
		}


		/// <summary>
		/// Enables the command only when aq() is true and a dashboard with a non-null name exists.
		/// The same three conditions recur in most of the handlers below.
		/// </summary>
		private void UpdateTableExportEnabled(CommandItem command)
		{
			command.SetEnabled(CurrentPivotTable() != null && GetEngine().aq() && CurrentPivotTable().GetDashboardName() != null);
			command.SetAvailable(GetEngine().aq());
		}


		/// <summary>
		/// Calls DesignDashboard on the active dashboard, if there is one.
		/// </summary>
		private void ApplyTableChanges(CommandItem command)
		{
			if (CurrentPivotTable() != null)
			{
				CurrentPivotTable().DesignDashboard();
			}
		}


		/// <summary>
		/// Uses the same enabled rule as above, but availability here comes from GetEngine().N()
		/// rather than aq().
		/// </summary>
		private void UpdateTableTotalsEnabled(CommandItem command)
		{
			command.SetEnabled(CurrentPivotTable() != null && GetEngine().aq() && CurrentPivotTable().GetDashboardName() != null);
			command.SetAvailable(GetEngine().N());
		}


		/// <summary>
		/// Enables the command only when aq() is true and a dashboard with a non-null name exists;
		/// availability follows aq().
		/// </summary>
		private void UpdateTableSortEnabled(CommandItem command)
		{
			command.SetEnabled(CurrentPivotTable() != null && GetEngine().aq() && CurrentPivotTable().GetDashboardName() != null);
			command.SetAvailable(GetEngine().aq());
		}


		/// <summary>
		/// Calls EditTraits on the active dashboard, if there is one.
		/// </summary>
		private void ClearTableSelection(CommandItem command)
		{
			if (CurrentPivotTable() != null)
			{
				CurrentPivotTable().EditTraits();
			}
		}


		/// <summary>
		/// The checked value is true only when the command is enabled and IsRefreshing returns
		/// true. The &amp;&amp; short-circuit keeps IsRefreshing from being called when there is no
		/// dashboard.
		/// </summary>
		private void UpdateTableCheckState(CommandItem command)
		{
			command.SetEnabled(CurrentPivotTable() != null && GetEngine().aq() && CurrentPivotTable().GetDashboardName() != null);
			command.SetAvailable(GetEngine().aq());
			command.SetCurrentValue(command.IsEnabled() && CurrentPivotTable().IsRefreshing());
		}


		/// <summary>
		/// Flips the dashboard's refreshing state, if a dashboard is active.
		/// </summary>
		private void ToggleTableCheck(CommandItem command)
		{
			if (CurrentPivotTable() != null)
			{
				CurrentPivotTable().SetRefreshing(!CurrentPivotTable().IsRefreshing());
			}
		}


		/// <summary>
		/// Enables the command only when aq() is true and a dashboard with a non-null name exists;
		/// availability follows aq().
		/// </summary>
		private void UpdateTableVisibleEnabled(CommandItem command)
		{
			command.SetEnabled(CurrentPivotTable() != null && GetEngine().aq() && CurrentPivotTable().GetDashboardName() != null);
			command.SetAvailable(GetEngine().aq());
		}


		/// <summary>
		/// Calls DeleteDashboard on the active dashboard, if there is one.
		/// </summary>
		private void ShowTableItems(CommandItem command)
		{
			if (CurrentPivotTable() != null)
			{
				CurrentPivotTable().DeleteDashboard();
			}
		}


		/// <summary>
		/// Enables the command only when aq() is true and a dashboard with a non-null name exists;
		/// availability follows aq().
		/// </summary>
		private void UpdateTableEditEnabled(CommandItem command)
		{
			command.SetEnabled(CurrentPivotTable() != null && GetEngine().aq() && CurrentPivotTable().GetDashboardName() != null);
			command.SetAvailable(GetEngine().aq());
		}


		/// <summary>
		/// Calls RenameDashboard on the active dashboard, if there is one.
		/// </summary>
		private void CommitTable(CommandItem command)
		{
			if (CurrentPivotTable() != null)
			{
				CurrentPivotTable().RenameDashboard();
			}
		}


		/// <summary>
		/// Enables the command only when a dashboard with a non-null name exists, with no engine
		/// check.
		/// </summary>
		private void UpdateTableHasTarget(CommandItem command)
		{
			command.SetEnabled(CurrentPivotTable() != null && CurrentPivotTable().GetDashboardName() != null);
		}


		/// <summary>
		/// Calls NotifyDashboardChanged on the active dashboard, if there is one.
		/// </summary>
		private void RebuildTable(CommandItem command)
		{
			if (CurrentPivotTable() != null)
			{
				CurrentPivotTable().NotifyDashboardChanged();
			}
		}


		/// <summary>
		/// Enables the command only when a dashboard with a non-null name exists and aq() is true;
		/// availability follows aq().
		/// </summary>
		private void UpdateTableRefreshEnabled(CommandItem command)
		{
			command.SetEnabled(CurrentPivotTable() != null && CurrentPivotTable().GetDashboardName() != null && GetEngine().aq());
			command.SetAvailable(GetEngine().aq());
		}


		/// <summary>
		/// Calls CloneDashboard on the active dashboard, if there is one.
		/// </summary>
		private void UnloadTable(CommandItem command)
		{
			if (CurrentPivotTable() != null)
			{
				CurrentPivotTable().CloneDashboard();
			}
		}


		/// <summary>
		/// Enables the command only when there is a dashboard and aq() is true; the dashboard name
		/// is not checked.
		/// </summary>
		private void UpdateTableSaveEnabled(CommandItem command)
		{
			command.SetEnabled(CurrentPivotTable() != null && GetEngine().aq());
			command.SetAvailable(GetEngine().aq());
		}


		/// <summary>
		/// Shows the data source names one per line for rearranging. A null answer, from cancel,
		/// changes nothing. A rejected order produces an information message and leaves the order
		/// unchanged.
		/// </summary>
		private void PromptForTableText(CommandItem command)
		{
			if (CurrentPivotTable() != null)
			{
				string text = string.Join(Environment.NewLine, CurrentPivotTable().GetDataSourceNames());
				string text2 = host.PromptForText(LocalizedStrings.DashboardReportsRearrangeTitle(), LocalizedStrings.DashboardReportsRearrangePrompt(), text, text, LocalizedStrings.kQ());
				if (text2 != null && !CurrentPivotTable().TrySetDataSources(text2))
				{
					host.NotifyInformation(LocalizedStrings.DashboardReportsOrderNotUpdatedMessage(), false);
				}
			}
		}


		/// <summary>
		/// Enables the command only when a dashboard with a non-null name exists and aq() is true;
		/// availability follows aq().
		/// </summary>
		private void UpdateTableDeleteEnabled(CommandItem command)
		{
			command.SetEnabled(CurrentPivotTable() != null && CurrentPivotTable().GetDashboardName() != null && GetEngine().aq());
			command.SetAvailable(GetEngine().aq());
		}


		/// <summary>
		/// Calls ExportDashboard on the active dashboard, if there is one.
		/// </summary>
		private void ResetTableLayout(CommandItem command)
		{
			if (CurrentPivotTable() != null)
			{
				CurrentPivotTable().ExportDashboard();
			}
		}


		/// <summary>
		/// Enables the command only when there is a dashboard and aq() is true.
		/// </summary>
		private void UpdateTableCopyEnabled(CommandItem command)
		{
			command.SetEnabled(CurrentPivotTable() != null && GetEngine().aq());
			command.SetAvailable(GetEngine().aq());
		}


		/// <summary>
		/// Calls ImportDashboard on the active dashboard, if there is one.
		/// </summary>
		private void CloseTable(CommandItem command)
		{
			if (CurrentPivotTable() != null)
			{
				CurrentPivotTable().ImportDashboard();
			}
		}


		/// <summary>
		/// Returns the model's interactive table reports view or its planning table reports view,
		/// whichever is active, and null when neither is active or there is no container.
		/// </summary>
		private TableReportController CurrentModelPanel() => activeViewKey != null && GetModelViewContainer() != null ? activeViewKey == ((EnumSelectorBase<ModelViewType>)GetModelViewContainer()).A(ModelViewType.InteractiveTableReports) ? GetModelViewContainer().InteractiveTableReportsView : (activeViewKey == ((EnumSelectorBase<ModelViewType>)GetModelViewContainer()).A(ModelViewType.PlanningTableReports) ? GetModelViewContainer().PlanningTableReportsView : null) : null;

		/// <summary>
		/// Enables the command only for the interactive table reports view; the planning view does
		/// not enable it.
		/// </summary>
		private void UpdateModelPanelEnabled(CommandItem command)
		{
			command.SetEnabled(IsModelViewActive(ModelViewType.InteractiveTableReports));
		}

		/// <summary>The response values of every scenario, by scenario name and replication (ExportResponseDetail).</summary>
		private sealed class ScenarioResponses
		{
			/// <summary>
			/// Maps each (scenario name, replication) key to a map from response name to value.
			/// </summary>
			public Dictionary<LookupKey, Dictionary<string, double>> ValuesByKey;
		}

		/// <summary>Files one scenario's replication responses into the shared table.</summary>
		private sealed class ScenarioResponseCollector
		{
			public ScenarioResponses Responses;
			public ExperimentScenario Scenario;

			/// <summary>
			/// Creates the key's inner map on its first result. A second result with the same name
			/// for the same replication overwrites the earlier value.
			/// </summary>
			internal void A(int replicationNumber, FenleVio.RunReplicationResponseResult result)
			{
				LookupKey key = new LookupKey(Scenario.Name, replicationNumber);
				Dictionary<string, double> values;
				if (!Responses.ValuesByKey.TryGetValue(key, out values))
				{
					values = new Dictionary<string, double>();
					Responses.ValuesByKey[key] = values;
				}
				values[result.Name] = result.Value;
			}
		}

		/// <summary>Gathers the statistics the experiment reports.</summary>
		private sealed class StatisticsGatherer
		{
			public List<StatisticsReturnValue> Values;

			/// <summary>
			/// Appends every delivered value; duplicates are kept.
			/// </summary>
			internal void A(StatisticsReturnValue value)
			{
				Values.Add(value);
			}
		}

		/// <summary>
		/// Lists the public named views of the model's other view holders as commands (GetViewCommands);
		/// a name that stands more than once in the model is shown with its origin.
		/// </summary>
		private sealed class NamedViewCommandLister
		{
			public NamedViewsHolder ExcludedHolder;
			public DorvetecCommand CommandId;
			public List<IMenuItem> Items;
			public Dictionary<string, int> NameCounts;

			/// <summary>
			/// Skips the excluded holder and holders without views. Only views marked Public become
			/// menu items, and a name counted more than once is shown with GetDisplayName(true).
			/// </summary>
			internal void A(NamedViewsHolder holder)
			{
				IList<NamedView> views = holder.GetNamedViews();
				if (holder == ExcludedHolder || views == null)
				{
					return;
				}
				foreach (NamedView view in views)
				{
					if (view.Public)
					{
						int count;
						// A name missing from the counts leaves count at 0, which is treated like
						// a unique name.
						NameCounts.TryGetValue(view.Name, out count);
						Items.Add(new CommandMenuItem(view.GetDisplayName(count > 1), CommandId, view));
					}
				}
			}
		}

		/// <summary>Counts the named views of a model by name (CountViewNamesByModel).</summary>
		private sealed class NamedViewCounter
		{
			public Dictionary<string, int> Counts;

			/// <summary>
			/// A holder without a view list adds nothing. Each view adds one to its name's count,
			/// starting from 0 when the name is first seen.
			/// </summary>
			internal void A(NamedViewsHolder holder)
			{
				IList<NamedView> views = holder.GetNamedViews();
				if (views == null)
				{
					return;
				}
				foreach (NamedView view in views)
				{
					int count;
					Counts.TryGetValue(view.Name, out count);
					Counts[view.Name] = count + 1;
				}
			}
		}
	}
}
