/*
 * Hosts a settings editor for training a feedforward model and runs the training on a background
 * task while a line chart of mean squared error grows as the run goes on. Clicking Start splits
 * the model's data set, creates a cancellation token source and starts TrainModelAsync. Training
 * progress is added to a locked list, and a UI-side loop drains that list every quarter second
 * into the full history and into a filtered chart list. A non-null token source means a run is in
 * progress, and UpdateControlState derives every button, grid and panel state from it. A finished
 * network is only published through TrainedNetwork after Save and Close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using App.Collections;
using App.Dashboards;
using App.Editors;
using App.Experimentation;
using App.Support2;

using Commands;

using DevExpress.XtraEditors;

using Humanizer;

using Dorvetec.Controls;
using Dorvetec.Engine.NeuralNetworks;
using Dorvetec.Subdermal.NeuralNetworkTrainer;
using App.Resources;

namespace App.Views;

internal class NeuralNetworkTrainerForm : DevExpress.XtraBars.Ribbon.RibbonForm
{
    /// <summary>
    /// Composite format that receives the last completed epoch number for the status bar message.
    /// </summary>
    private static readonly string _epochsCompletedFormat = ImageResources.NeuralNetworkTrainerForm_EpochsCompletedFormat;

    private readonly IWorkbenchServices _host;
    private readonly FeedforwardModel _element;
    private readonly TrainingSettings _currentSettings;
    /// <summary>
    /// Every progress point of the current run, unfiltered; the chart list is rebuilt from it when
    /// SkipFirstEpochs changes.
    /// </summary>
    private readonly List<Dorvetec.Controls.MeanSquaredErrorValues> _meanSquaredErrors = new List<Dorvetec.Controls.MeanSquaredErrorValues>();

    /// <summary>
    /// Chart data source: the subset of the history that passes the SkipFirstEpochs filter.
    /// </summary>
    private readonly BindingList<Dorvetec.Controls.MeanSquaredErrorValues> _meanSquaredErrorsForCharting = new();

    /// <summary>
    /// Handed to the ProgressAdapter given to the worker; FlushProgress locks this list while it
    /// copies and clears it.
    /// </summary>
    private readonly List<TrainingProgressArgs> _progressMessages = new List<TrainingProgressArgs>();

    /// <summary>
    /// Network from the last run that returned a result; null before any run, during a run, and
    /// after a failed run.
    /// </summary>
    private FeedforwardModel _trainedNetwork;
    /// <summary>
    /// Non-null exactly while a run is in progress, from the Start click until TrainModelAsync
    /// finishes cleanup; closing and editing are gated on it.
    /// </summary>
    private CancellationTokenSource _trainingCancellationTokenSource;
    /// <summary>
    /// Lets the Stop branch await the running TrainModelAsync so cleanup has finished before the
    /// click handler returns.
    /// </summary>
    private Task _trainingTask;

    private System.ComponentModel.IContainer components;
    private DevExpress.XtraBars.Ribbon.RibbonControl _ribbonControl;
    private DevExpress.XtraBars.Ribbon.RibbonStatusBar _ribbonStatusBar;
    private SimpleButton _startStopTrainingButton;
    private SimpleButton _saveAndCloseButton;
    private DevExpress.Utils.Layout.StackPanel _stackPanel;
    private SplitContainerControl _mainSplitContainerControl;
    private SplitContainerControl _chartSplitContainerControl;
    private DevExpress.XtraCharts.ChartControl _chartControl;
    private SplitContainerControl _settingsSplitContainerControl;
    private DevExpress.XtraVerticalGrid.PropertyGridControl _propertyGridControl;
    private DevExpress.XtraVerticalGrid.PropertyDescriptionControl _propertyDescriptionControl;
    private DevExpress.XtraBars.BarStaticItem _statusStaticItem;
    private DevExpress.XtraBars.BarEditItem _progressEditItem;
    private DevExpress.XtraEditors.Repository.RepositoryItemProgressBar _progressRepositoryItem;
    private DevExpress.XtraBars.BarStaticItem _messageStaticItem;
    private System.Windows.Forms.BindingSource _meanSquaredErrorValuesBindingSource;
    private System.Windows.Forms.TableLayoutPanel _resultsTableLayoutPanel;
    private LabelControl _stopReasonValueLabelControl;
    private LabelControl _trainingMeanSquaredErrorLabelControl;
    private LabelControl _trainingMeanSquaredErrorValueLabelControl;
    private LabelControl _validationMeanSquaredErrorLabelControl;
    private LabelControl _validationMeanSquaredErrorValueLabelControl;
    private LabelControl _testMeanSquaredErrorLabelControl;
    private LabelControl _testMeanSquaredErrorValueLabelControl;
    private LabelControl _bestValidationLabelControl;
    private LabelControl _stopReasonLabelControl;
    private LabelControl _bestValidationValueLabelControl;
    private LabelControl _trainingResultsLabelControl;
    private LabelControl _trainingTimeLabelControl;
    private LabelControl _elapsedTimeValueLabelControl;
    private LabelControl _elapsedTimeLabelControl;
    private LabelControl _startTimeValueLabelControl;
    private LabelControl _startTimeLabelControl;
    private PanelControl _trainingResultsPanelControl;

    /// <summary>
    /// Edits a copy built from element.ToSettings(), so the element stays unchanged until
    /// SaveAndClose. The chart data source set here replaces the BindingSource assigned in
    /// InitializeComponent.
    /// </summary>
    public NeuralNetworkTrainerForm(IWorkbenchServices host, FeedforwardModel element)
    {
        InitializeComponent();
        if (components == null)
        {
            components = new System.ComponentModel.Container();
        }
        // Hands DisposeCancellationTokenSource to a DisposeNotifier in the form's container, tying
        // the token source to the container's disposal.
        components.Add(new DisposeNotifier(DisposeCancellationTokenSource));

        _host = host;
        _element = element;
        _currentSettings = new TrainingSettings(_element.ToSettings());
        _currentSettings.PropertyChanged += _propertyChanged;
        _chartControl.DataSource = _meanSquaredErrorsForCharting;
        _propertyGridControl.SelectedObject = _currentSettings;
        _propertyGridControl.ExpandAllRows();
        Text = string.Format(ImageResources.NeuralNetworkTrainerForm_TitleFormat, _element.Name);
        UpdateControlState();
    }

    private void DisposeCancellationTokenSource(bool disposing)
    {
        if (disposing)
        {
            _trainingCancellationTokenSource?.Dispose();
        }
    }

    /// <summary>
    /// A SkipFirstEpochs change rebuilds the chart list by position in the history: with 100 stored
    /// points and a value of 10, points 11 to 100 remain. List events are turned off during the
    /// refill and one ResetBindings follows, so the chart redraws once instead of once per point.
    /// </summary>
    private void _propertyChanged(object sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName == nameof(TrainingSettings.SkipFirstEpochs))
        {
            _meanSquaredErrorsForCharting.RaiseListChangedEvents = false;
            _meanSquaredErrorsForCharting.Clear();
            foreach (var meanSquaredErrorValues in _meanSquaredErrors.Skip(_currentSettings.SkipFirstEpochs))
            {
                _meanSquaredErrorsForCharting.Add(meanSquaredErrorValues);
            }
            _meanSquaredErrorsForCharting.RaiseListChangedEvents = true;
            _meanSquaredErrorsForCharting.ResetBindings();
        }

        if (args.PropertyName == nameof(TrainingSettings.OptimizerType))
        {
            UpdateOptimizerTypeSpecificSettingsVisibility();
        }
    }

    /// <summary>
    /// Only Adam and SGDM change row visibility; any other optimizer type leaves the rows as they
    /// were.
    /// </summary>
    private void UpdateOptimizerTypeSpecificSettingsVisibility()
    {
        var optimzerSettings = _propertyGridControl.GetRowByCaption(ImageResources.NeuralNetworkTrainer_TrainingAlgorithm_CategoryName).ChildRows;
        if (_currentSettings.OptimizerType == OptimizerType.Adam)
        {
            optimzerSettings.GetRowByFieldName(nameof(TrainingSettings.Momentum)).Visible = false;
            optimzerSettings.GetRowByFieldName(nameof(TrainingSettings.Beta1)).Visible = true;
            optimzerSettings.GetRowByFieldName(nameof(TrainingSettings.Beta2)).Visible = true;
        } else if (_currentSettings.OptimizerType == OptimizerType.SGDM)
        {
            optimzerSettings.GetRowByFieldName(nameof(TrainingSettings.Momentum)).Visible = true;
            optimzerSettings.GetRowByFieldName(nameof(TrainingSettings.Beta1)).Visible = false;
            optimzerSettings.GetRowByFieldName(nameof(TrainingSettings.Beta2)).Visible = false;
        }
    }

    /// <summary>
    /// Save is enabled only when idle and a network exists. The results panel shows only when idle
    /// and at least one progress point has arrived.
    /// </summary>
    private void UpdateControlState()
    {
        if (_trainingCancellationTokenSource is null)
        {
            _startStopTrainingButton.Text = ImageResources.NeuralNetworkTrainerForm_StartStopTrainingButton_StartText;
        } else
        {
            _startStopTrainingButton.Text = ImageResources.NeuralNetworkTrainerForm_StartStopTrainingButton_StopText;
        }
        _saveAndCloseButton.Enabled = _trainingCancellationTokenSource is null && _trainedNetwork is not null;
        _propertyGridControl.OptionsBehavior.Editable = _trainingCancellationTokenSource is null;
        _resultsTableLayoutPanel.Visible = _trainingCancellationTokenSource is null && _meanSquaredErrors.Count > 0;
        _statusStaticItem.Caption = _trainingCancellationTokenSource is null ? ImageResources.NeuralNetworkTrainerForm_StatusStopped : ImageResources.NeuralNetworkTrainerForm_StatusTraining;
        UpdateOptimizerTypeSpecificSettingsVisibility();
    }

    /// <summary>
    /// Start and Stop share one button. With no token source this starts a run; otherwise it
    /// requests cancellation and waits for the run's cleanup.
    /// </summary>
    private async void _startStopTrainingButtonClick(object sender, EventArgs e)
    {
        if (_trainingCancellationTokenSource is null)
        {
            var random = new Random();
            var dataSetRows = _element.GetDataSet();
            // Percentages from the grid become fractions, so 20 becomes 0.2.
            var validationPercentage = _currentSettings.ValidationDataPercentage / 100d;
            var testPercentage = _currentSettings.TestDataPercentage / 100d;

            SampleRecord[] trainingData;
            SampleRecord[] validationData;
            SampleRecord[] testingData;
            try
            {
                TrainingRunner.SplitDataset(
                    dataSetRows,
                    validationPercentage, 
                    testPercentage,
                    random, 
                    out trainingData, 
                    out validationData, 
                    out testingData);
            }
            catch (Exception ex)
            {
                // A failed split is reported and no token source is created, so the form stays
                // idle.
                HandleError(ex.Message);
                return;
            }

            // The split sizes are written back and the grid refreshed so the user sees how many
            // rows went to validation and test.
            _currentSettings.ValidationDatasetSize = validationData.Length;
            _currentSettings.TestDatasetSize = testingData.Length;
            _propertyGridControl.RefreshAllProperties();
            // The progress bar counts epochs from zero up to the configured maximum.
            _progressRepositoryItem.Maximum = _currentSettings.EpochsMaximum;
            _meanSquaredErrors.Clear();
            _meanSquaredErrorsForCharting.Clear();
            if (_trainingCancellationTokenSource is not null)
            {
                _trainingCancellationTokenSource.Dispose();
                _trainingCancellationTokenSource = null;
            }
            _trainingCancellationTokenSource = new CancellationTokenSource();
            // The task is stored rather than awaited, so the handler returns at once and the UI
            // stays responsive while training runs.
            _trainingTask = TrainModelAsync(
                trainingData,
                validationData,
                testingData,
                _currentSettings.HiddenLayerSettings.CalculateHiddenNeurons(),
                _currentSettings.EpochsMaximum,
                _currentSettings.OptimizerType,
                _currentSettings.LearningRate,
                _currentSettings.Momentum,
                _currentSettings.Beta1,
                _currentSettings.Beta2,
                _currentSettings.Lambda,
                _currentSettings.EpochsWithoutImprovementMaximum);

            UpdateControlState();
        }
        else
        {
            _trainingCancellationTokenSource.Cancel();
            // Awaiting the stored task means the button's click handler finishes only after
            // TrainModelAsync has disposed the token source and refreshed the controls.
            await _trainingTask;
        }
    }

    /// <summary>
    /// Runs on the UI thread except for the Task.Run body, so the field and control updates after
    /// each await happen on the UI thread.
    /// </summary>
    private async Task TrainModelAsync(
        SampleRecord[] trainingData,
        SampleRecord[] validationData,
        SampleRecord[] testData,
        int[] hiddenNeurons,
        int epochsMaximum,
        OptimizerType optimizerType,
        double learningRate,
        double momentum,
        double beta1,
        double beta2,
        double lambda,
        int earlyStopPatience)
    {
        _trainedNetwork = null;
        // Starts the polling loop before training so progress shows while the worker runs. It
        // shares the run's token, which is also how the loop is stopped.
        var updateProgressTask = UpdateProgress(_trainingCancellationTokenSource.Token);
        // Exceptions thrown by Train are turned into an ErrorMessage outcome, so the awaited task
        // ends normally in that case.
        var localTask = Task.Run(() =>
        {
           try
           {
                var results = TrainingRunner.Train(
                    trainingData,
                    validationData,
                    testData,
                    hiddenNeurons,
                    epochsMaximum,
                    optimizerType,
                    (float)learningRate,
                    (float)momentum,
                    (float)beta1,
                    (float)beta2,
                    (float)lambda,
                    earlyStopPatience,
                    new ProgressAdapter(_progressMessages),
                    _trainingCancellationTokenSource.Token,
                    null,
                    null);

                // Doubles are narrowed to float for Train.
                return new TrainingOutcome
                {
                    Result = results
                };
            } catch (Exception ex)
            {
                return new TrainingOutcome
                {
                    ErrorMessage = ex.Message
                };
            }
        }, _trainingCancellationTokenSource.Token);
        TrainingOutcome trainedModel;
        try
        {
            // If the token was cancelled before Task.Run started the delegate, awaiting throws
            // OperationCanceledException. The default outcome then has neither a result nor a
            // message, so nothing is shown or reported.
            trainedModel = await localTask;
        }
        catch (OperationCanceledException)
        {
            trainedModel = default;
        }
        // Cancels even after a normal finish, because this token is what ends the UpdateProgress
        // loop.
        _trainingCancellationTokenSource.Cancel();
        try
        {
            await updateProgressTask;
        }
        catch (OperationCanceledException) { }
        // One last flush picks up points added after the loop's final pass.
        FlushProgress();
        if (_trainingCancellationTokenSource is not null)
        {
            _trainingCancellationTokenSource.Dispose();
            // Clearing the token source switches the form back to idle for UpdateControlState and
            // the closing handler.
            _trainingCancellationTokenSource = null;
        }
        _trainingTask = null;
        _trainedNetwork = trainedModel.Result?.Network();
        if (trainedModel.Result is not null)
        {
            UpdateTrainingResults(trainedModel.Result.Value);
        }
        if (!string.IsNullOrWhiteSpace(trainedModel.ErrorMessage))
        {
            HandleError(trainedModel.ErrorMessage);
        }
        UpdateControlState();
    }

    /// <summary>
    /// Flushes then sleeps a quarter second until cancelled. Task.Delay throws when the token
    /// fires, and that exception ends the loop quietly.
    /// </summary>
    private async Task UpdateProgress(CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested)
            {
                FlushProgress();
                await Task.Delay(TimeSpan.FromSeconds(0.25), token);
            }
        }
        catch (OperationCanceledException) { }
    }

    private void UpdateTrainingResults(TrainingResult results)
    {
        // Any stop reason without a mapping shows as empty text.
        _stopReasonValueLabelControl.Text = results.StopReason() switch
        {
            TrainingStopReason.MaxEpochsLimitReached => ImageResources.NeuralNetworkTrainerForm_StopReason_MaxEpochLimitReached,
            TrainingStopReason.EarlyStoppingPatienceLimitReached => ImageResources.NeuralNetworkTrainerForm_StopReason_EarlyStoppingPatienceLimitReached,
            TrainingStopReason.Cancelled => ImageResources.NeuralNetworkTrainerForm_StopReason_Cancelled,
            _ => string.Empty
        };
        // A NaN value shows as a dash; other values use N8, eight decimals, so 0.5 appears as
        // 0.50000000.
        _trainingMeanSquaredErrorValueLabelControl.Text = double.IsNaN(results.BestLoss()) ? "-" : results.BestLoss().ToString("N8");
        _validationMeanSquaredErrorValueLabelControl.Text = double.IsNaN(results.LastLoss()) ? "-" : results.LastLoss().ToString("N8");
        _testMeanSquaredErrorValueLabelControl.Text = double.IsNaN(results.TestLoss()) ? "-" : results.TestLoss().ToString("N8");
        _bestValidationValueLabelControl.Text = double.IsNaN(results.LearningRate()) ? "-" : string.Format(ImageResources.NeuralNetworkTrainerForm_BestValidationMessage, results.LearningRate().ToString("N8"), results.BestEpoch());
        _startTimeValueLabelControl.Text = results.StartTime().ToString();
        _elapsedTimeValueLabelControl.Text = results.Elapsed().Humanize();
        // Sets the progress bar to the run's final epoch count, which can be below the maximum
        // when the run stopped early.
        _progressEditItem.EditValue = results.Epochs();

    }

    /// <summary>
    /// Errors go to the host when one was given, otherwise to a plain message box.
    /// </summary>
    private void HandleError(string errorMessage)
    {
        if (_host is not null)
        {
            _host.NotifyError(errorMessage, false);
        }
        else
        {
            System.Windows.Forms.MessageBox.Show(errorMessage);
        }
    }

    /// <summary>
    /// Copies and clears the shared list in one locked step, then does all control updates outside
    /// the lock.
    /// </summary>
    public void FlushProgress()
    {
        TrainingProgressArgs[] newValues = null;
        lock (_progressMessages)
        {
            newValues = _progressMessages.ToArray();
            _progressMessages.Clear();
        }

        // Stays -1 when nothing new arrived, which leaves the progress bar and message unchanged.
        int epoch = -1;
        foreach (var item in newValues)
        {
            var values = new Dorvetec.Controls.MeanSquaredErrorValues(item.Epochs, item.TrainLoss, item.ValidLoss, item.LearningRate);
            _meanSquaredErrors.Add(values);
            // The filter here compares the epoch number, while the SkipFirstEpochs rebuild skips
            // by position in the history.
            if (item.Epochs >= _currentSettings.SkipFirstEpochs)
            {
                _meanSquaredErrorsForCharting.Add(values);
            }
            epoch = item.Epochs;
        }

        if (epoch != -1)
        {
            _progressEditItem.EditValue = epoch;
            _messageStaticItem.Caption = String.Format(_epochsCompletedFormat, epoch);
        }
    }


    /// <summary>
    /// Closing is refused outright while a run is in progress.
    /// </summary>
    private void _neuralNetworkTrainerFormFormClosing(object sender, FormClosingEventArgs e)
    {
        if (_trainingCancellationTokenSource is not null)
        {
            e.Cancel = true;
            return;
        }
        // Prompts only when a network was trained but not yet published through TrainedNetwork.
        // Option2 cancels the close, Option0 saves and lets it proceed, and any other answer
        // closes without saving. With no host the answer is null, so the form closes without
        // saving.
        if (TrainedNetwork is null && _trainedNetwork is not null)
        {
            var question = _host?.AskYesNoCancelQuestion(string.Format(ImageResources.NeuralNetworkTrainerForm_CloseWithoutSavingPrompt, _element.Name), this);
            if (question == YesNoCancelAnswer.Option2)
            {
                e.Cancel = true;
                return;
            } else if (question == YesNoCancelAnswer.Option0)
            {
                SaveAndClose();
            }
        }
    }

    /// <summary>
    /// The button's DialogResult is OK, so this click also closes a modally shown form, and the
    /// closing prompt is skipped because TrainedNetwork is then set.
    /// </summary>
    private void _saveAndCloseButtonClick(object sender, EventArgs e)
    {
        SaveAndClose();
    }

    /// <summary>
    /// Requires a trained network; the button is only enabled when one exists. The current
    /// hidden-layer settings are applied to that network before it is exposed.
    /// </summary>
    private void SaveAndClose()
    {
        _trainedNetwork.ApplySettings(_currentSettings.HiddenLayerSettings);
        TrainedNetwork = _trainedNetwork;
    }

    /// <summary>
    /// Stays null until SaveAndClose runs. The Hidden attribute keeps the designer from writing
    /// this property into InitializeComponent.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public FeedforwardModel TrainedNetwork { get; private set; }

    /// <summary>
    /// Disposing the container also disposes the DisposeNotifier added in the constructor.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the chart, the property grid, the status bar and the two buttons. The three chart
    /// series read the Epoch, Training, Validation and Test members of MeanSquaredErrorValues.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NeuralNetworkTrainerForm));
        DevExpress.XtraCharts.XYDiagram xyDiagram1 = new DevExpress.XtraCharts.XYDiagram();
        DevExpress.XtraCharts.Series series1 = new DevExpress.XtraCharts.Series();
        DevExpress.XtraCharts.LineSeriesView lineSeriesView1 = new DevExpress.XtraCharts.LineSeriesView();
        DevExpress.XtraCharts.Series series2 = new DevExpress.XtraCharts.Series();
        DevExpress.XtraCharts.LineSeriesView lineSeriesView2 = new DevExpress.XtraCharts.LineSeriesView();
        DevExpress.XtraCharts.Series series3 = new DevExpress.XtraCharts.Series();
        DevExpress.XtraCharts.LineSeriesView lineSeriesView3 = new DevExpress.XtraCharts.LineSeriesView();
        DevExpress.XtraCharts.ChartTitle chartTitle1 = new DevExpress.XtraCharts.ChartTitle();
        _mainSplitContainerControl = new SplitContainerControl();
        _chartSplitContainerControl = new SplitContainerControl();
        _chartControl = new DevExpress.XtraCharts.ChartControl();
        _meanSquaredErrorValuesBindingSource = new System.Windows.Forms.BindingSource(components);
        _trainingResultsPanelControl = new PanelControl();
        _resultsTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
        _trainingMeanSquaredErrorLabelControl = new LabelControl();
        _trainingMeanSquaredErrorValueLabelControl = new LabelControl();
        _bestValidationValueLabelControl = new LabelControl();
        _stopReasonValueLabelControl = new LabelControl();
        _validationMeanSquaredErrorLabelControl = new LabelControl();
        _validationMeanSquaredErrorValueLabelControl = new LabelControl();
        _testMeanSquaredErrorLabelControl = new LabelControl();
        _testMeanSquaredErrorValueLabelControl = new LabelControl();
        _bestValidationLabelControl = new LabelControl();
        _stopReasonLabelControl = new LabelControl();
        _trainingResultsLabelControl = new LabelControl();
        _trainingTimeLabelControl = new LabelControl();
        _elapsedTimeValueLabelControl = new LabelControl();
        _elapsedTimeLabelControl = new LabelControl();
        _startTimeValueLabelControl = new LabelControl();
        _startTimeLabelControl = new LabelControl();
        _settingsSplitContainerControl = new SplitContainerControl();
        _propertyGridControl = new DevExpress.XtraVerticalGrid.PropertyGridControl();
        _ribbonControl = new DevExpress.XtraBars.Ribbon.RibbonControl();
        _statusStaticItem = new DevExpress.XtraBars.BarStaticItem();
        _progressEditItem = new DevExpress.XtraBars.BarEditItem();
        _progressRepositoryItem = new DevExpress.XtraEditors.Repository.RepositoryItemProgressBar();
        _messageStaticItem = new DevExpress.XtraBars.BarStaticItem();
        _ribbonStatusBar = new DevExpress.XtraBars.Ribbon.RibbonStatusBar();
        _propertyDescriptionControl = new DevExpress.XtraVerticalGrid.PropertyDescriptionControl();
        _startStopTrainingButton = new SimpleButton();
        _saveAndCloseButton = new SimpleButton();
        _stackPanel = new DevExpress.Utils.Layout.StackPanel();
        ((System.ComponentModel.ISupportInitialize)_mainSplitContainerControl).BeginInit();
        ((System.ComponentModel.ISupportInitialize)_mainSplitContainerControl.Panel1).BeginInit();
        _mainSplitContainerControl.Panel1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)_mainSplitContainerControl.Panel2).BeginInit();
        _mainSplitContainerControl.Panel2.SuspendLayout();
        _mainSplitContainerControl.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)_chartSplitContainerControl).BeginInit();
        ((System.ComponentModel.ISupportInitialize)_chartSplitContainerControl.Panel1).BeginInit();
        _chartSplitContainerControl.Panel1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)_chartSplitContainerControl.Panel2).BeginInit();
        _chartSplitContainerControl.Panel2.SuspendLayout();
        _chartSplitContainerControl.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)_chartControl).BeginInit();
        ((System.ComponentModel.ISupportInitialize)xyDiagram1).BeginInit();
        ((System.ComponentModel.ISupportInitialize)series1).BeginInit();
        ((System.ComponentModel.ISupportInitialize)lineSeriesView1).BeginInit();
        ((System.ComponentModel.ISupportInitialize)series2).BeginInit();
        ((System.ComponentModel.ISupportInitialize)lineSeriesView2).BeginInit();
        ((System.ComponentModel.ISupportInitialize)series3).BeginInit();
        ((System.ComponentModel.ISupportInitialize)lineSeriesView3).BeginInit();
        ((System.ComponentModel.ISupportInitialize)_meanSquaredErrorValuesBindingSource).BeginInit();
        ((System.ComponentModel.ISupportInitialize)_trainingResultsPanelControl).BeginInit();
        _trainingResultsPanelControl.SuspendLayout();
        _resultsTableLayoutPanel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)_settingsSplitContainerControl).BeginInit();
        ((System.ComponentModel.ISupportInitialize)_settingsSplitContainerControl.Panel1).BeginInit();
        _settingsSplitContainerControl.Panel1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)_settingsSplitContainerControl.Panel2).BeginInit();
        _settingsSplitContainerControl.Panel2.SuspendLayout();
        _settingsSplitContainerControl.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)_propertyGridControl).BeginInit();
        ((System.ComponentModel.ISupportInitialize)_ribbonControl).BeginInit();
        ((System.ComponentModel.ISupportInitialize)_progressRepositoryItem).BeginInit();
        ((System.ComponentModel.ISupportInitialize)_stackPanel).BeginInit();
        _stackPanel.SuspendLayout();
        SuspendLayout();
        // 
        // splitContainerControl1
        // 
        resources.ApplyResources(_mainSplitContainerControl, "splitContainerControl1");
        _mainSplitContainerControl.FixedPanel = SplitFixedPanel.Panel2;
        _mainSplitContainerControl.Name = "splitContainerControl1";
        _mainSplitContainerControl.Panel1.Controls.Add(_chartSplitContainerControl);
        resources.ApplyResources(_mainSplitContainerControl.Panel1, "splitContainerControl1.Panel1");
        _mainSplitContainerControl.Panel2.Controls.Add(_settingsSplitContainerControl);
        resources.ApplyResources(_mainSplitContainerControl.Panel2, "splitContainerControl1.Panel2");
        _mainSplitContainerControl.SplitterPosition = 250;
        // 
        // splitContainerControl2
        // 
        resources.ApplyResources(_chartSplitContainerControl, "splitContainerControl2");
        _chartSplitContainerControl.FixedPanel = SplitFixedPanel.Panel2;
        _chartSplitContainerControl.Horizontal = false;
        _chartSplitContainerControl.Name = "splitContainerControl2";
        _chartSplitContainerControl.Panel1.Controls.Add(_chartControl);
        resources.ApplyResources(_chartSplitContainerControl.Panel1, "splitContainerControl2.Panel1");
        _chartSplitContainerControl.Panel2.Controls.Add(_trainingResultsPanelControl);
        resources.ApplyResources(_chartSplitContainerControl.Panel2, "splitContainerControl2.Panel2");
        _chartSplitContainerControl.SplitterPosition = 193;
        // 
        // chartControl1
        // 
        _chartControl.BorderOptions.Visibility = DevExpress.Utils.DefaultBoolean.True;
        _chartControl.CrosshairOptions.GroupHeaderPattern = "Epoch Number {A:F0}";
        _chartControl.DataSource = _meanSquaredErrorValuesBindingSource;
        xyDiagram1.AxisX.Label.TextPattern = "{A:N0}";
        xyDiagram1.AxisX.NumericScaleOptions.AutoGrid = false;
        xyDiagram1.AxisX.NumericScaleOptions.ScaleMode = DevExpress.XtraCharts.ScaleMode.Automatic;
        xyDiagram1.AxisX.Tickmarks.MinorVisible = false;
        xyDiagram1.AxisX.Title.Text = resources.GetString("resource.Text");
        xyDiagram1.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
        xyDiagram1.AxisX.VisibleInPanesSerializable = "-1";
        xyDiagram1.AxisX.WholeRange.AutoSideMargins = false;
        xyDiagram1.AxisX.WholeRange.EndSideMargin = 0D;
        xyDiagram1.AxisX.WholeRange.StartSideMargin = 0D;
        xyDiagram1.AxisY.Title.Text = resources.GetString("resource.Text1");
        xyDiagram1.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
        xyDiagram1.AxisY.VisibleInPanesSerializable = "-1";
        _chartControl.Diagram = xyDiagram1;
        resources.ApplyResources(_chartControl, "chartControl1");
        _chartControl.Legend.AlignmentHorizontal = (DevExpress.XtraCharts.LegendAlignmentHorizontal)resources.GetObject("chartControl1.Legend.AlignmentHorizontal");
        _chartControl.Legend.MarkerSize = new System.Drawing.Size(32, 16);
        _chartControl.Name = "chartControl1";
        series1.ArgumentDataMember = "Epoch";
        series1.CrosshairLabelPattern = "{S} MSE: {V:N8}";
        resources.ApplyResources(series1, "series1");
        series1.SeriesID = 0;
        series1.ValueDataMembersSerializable = "Training";
        lineSeriesView1.Color = System.Drawing.Color.FromArgb(0, 112, 192);
        series1.View = lineSeriesView1;
        series2.ArgumentDataMember = "Epoch";
        series2.CrosshairLabelPattern = "{S} MSE: {V:N8}";
        resources.ApplyResources(series2, "series2");
        series2.SeriesID = 1;
        series2.ValueDataMembersSerializable = "Validation";
        lineSeriesView2.Color = System.Drawing.Color.FromArgb(0, 176, 80);
        series2.View = lineSeriesView2;
        series3.ArgumentDataMember = "Epoch";
        series3.CrosshairLabelPattern = "{S} MSE: {V:N8}";
        resources.ApplyResources(series3, "series3");
        series3.SeriesID = 2;
        series3.ValueDataMembersSerializable = "Test";
        lineSeriesView3.Color = System.Drawing.Color.FromArgb(240, 0, 0);
        series3.View = lineSeriesView3;
        _chartControl.SeriesSerializable = new DevExpress.XtraCharts.Series[] { series1, series2, series3 };
        resources.ApplyResources(chartTitle1, "chartTitle1");
        chartTitle1.TitleID = 0;
        _chartControl.Titles.AddRange(new DevExpress.XtraCharts.ChartTitle[] { chartTitle1 });
        // 
        // meanSquaredErrorValuesBindingSource
        // 
        _meanSquaredErrorValuesBindingSource.DataSource = typeof(Dorvetec.Controls.MeanSquaredErrorValues);
        // 
        // trainingResultsPanelControl
        // 
        _trainingResultsPanelControl.Controls.Add(_resultsTableLayoutPanel);
        resources.ApplyResources(_trainingResultsPanelControl, "trainingResultsPanelControl");
        _trainingResultsPanelControl.Name = "trainingResultsPanelControl";
        // 
        // resultsTableLayoutPanel
        // 
        resources.ApplyResources(_resultsTableLayoutPanel, "resultsTableLayoutPanel");
        _resultsTableLayoutPanel.Controls.Add(_trainingMeanSquaredErrorLabelControl, 0, 2);
        _resultsTableLayoutPanel.Controls.Add(_trainingMeanSquaredErrorValueLabelControl, 2, 2);
        _resultsTableLayoutPanel.Controls.Add(_bestValidationValueLabelControl, 2, 5);
        _resultsTableLayoutPanel.Controls.Add(_stopReasonValueLabelControl, 2, 1);
        _resultsTableLayoutPanel.Controls.Add(_validationMeanSquaredErrorLabelControl, 0, 3);
        _resultsTableLayoutPanel.Controls.Add(_validationMeanSquaredErrorValueLabelControl, 2, 3);
        _resultsTableLayoutPanel.Controls.Add(_testMeanSquaredErrorLabelControl, 0, 4);
        _resultsTableLayoutPanel.Controls.Add(_testMeanSquaredErrorValueLabelControl, 2, 4);
        _resultsTableLayoutPanel.Controls.Add(_bestValidationLabelControl, 0, 5);
        _resultsTableLayoutPanel.Controls.Add(_stopReasonLabelControl, 0, 1);
        _resultsTableLayoutPanel.Controls.Add(_trainingResultsLabelControl, 0, 0);
        _resultsTableLayoutPanel.Controls.Add(_trainingTimeLabelControl, 0, 7);
        _resultsTableLayoutPanel.Controls.Add(_elapsedTimeValueLabelControl, 2, 9);
        _resultsTableLayoutPanel.Controls.Add(_elapsedTimeLabelControl, 0, 9);
        _resultsTableLayoutPanel.Controls.Add(_startTimeValueLabelControl, 2, 8);
        _resultsTableLayoutPanel.Controls.Add(_startTimeLabelControl, 0, 8);
        _resultsTableLayoutPanel.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
        _resultsTableLayoutPanel.Name = "resultsTableLayoutPanel";
        // 
        // trainingMeanSquaredErrorLabelControl
        // 
        resources.ApplyResources(_trainingMeanSquaredErrorLabelControl, "trainingMeanSquaredErrorLabelControl");
        _trainingMeanSquaredErrorLabelControl.Name = "trainingMeanSquaredErrorLabelControl";
        // 
        // trainingMeanSquaredErrorValueLabelControl
        // 
        resources.ApplyResources(_trainingMeanSquaredErrorValueLabelControl, "trainingMeanSquaredErrorValueLabelControl");
        _trainingMeanSquaredErrorValueLabelControl.Name = "trainingMeanSquaredErrorValueLabelControl";
        // 
        // bestValidationValueLabelControl
        // 
        resources.ApplyResources(_bestValidationValueLabelControl, "bestValidationValueLabelControl");
        _bestValidationValueLabelControl.Name = "bestValidationValueLabelControl";
        // 
        // stopReasonValueLabelControl
        // 
        resources.ApplyResources(_stopReasonValueLabelControl, "stopReasonValueLabelControl");
        _stopReasonValueLabelControl.Name = "stopReasonValueLabelControl";
        // 
        // validationMeanSquaredErrorLabelControl
        // 
        resources.ApplyResources(_validationMeanSquaredErrorLabelControl, "validationMeanSquaredErrorLabelControl");
        _validationMeanSquaredErrorLabelControl.Name = "validationMeanSquaredErrorLabelControl";
        // 
        // validationMeanSquaredErrorValueLabelControl
        // 
        resources.ApplyResources(_validationMeanSquaredErrorValueLabelControl, "validationMeanSquaredErrorValueLabelControl");
        _validationMeanSquaredErrorValueLabelControl.Name = "validationMeanSquaredErrorValueLabelControl";
        // 
        // testMeanSquaredErrorLabelControl
        // 
        resources.ApplyResources(_testMeanSquaredErrorLabelControl, "testMeanSquaredErrorLabelControl");
        _testMeanSquaredErrorLabelControl.Name = "testMeanSquaredErrorLabelControl";
        // 
        // testMeanSquaredErrorValueLabelControl
        // 
        resources.ApplyResources(_testMeanSquaredErrorValueLabelControl, "testMeanSquaredErrorValueLabelControl");
        _testMeanSquaredErrorValueLabelControl.Name = "testMeanSquaredErrorValueLabelControl";
        // 
        // bestValidationLabelControl
        // 
        resources.ApplyResources(_bestValidationLabelControl, "bestValidationLabelControl");
        _bestValidationLabelControl.Name = "bestValidationLabelControl";
        // 
        // stopReasonLabelControl
        // 
        resources.ApplyResources(_stopReasonLabelControl, "stopReasonLabelControl");
        _stopReasonLabelControl.Name = "stopReasonLabelControl";
        // 
        // trainingResultsLabelControl
        // 
        _trainingResultsLabelControl.Appearance.Font = (System.Drawing.Font)resources.GetObject("trainingResultsLabelControl.Appearance.Font");
        _trainingResultsLabelControl.Appearance.Options.UseFont = true;
        _resultsTableLayoutPanel.SetColumnSpan(_trainingResultsLabelControl, 3);
        resources.ApplyResources(_trainingResultsLabelControl, "trainingResultsLabelControl");
        _trainingResultsLabelControl.Name = "trainingResultsLabelControl";
        // 
        // trainingTimeLabelControl
        // 
        _trainingTimeLabelControl.Appearance.Font = (System.Drawing.Font)resources.GetObject("trainingTimeLabelControl.Appearance.Font");
        _trainingTimeLabelControl.Appearance.Options.UseFont = true;
        resources.ApplyResources(_trainingTimeLabelControl, "trainingTimeLabelControl");
        _trainingTimeLabelControl.Name = "trainingTimeLabelControl";
        // 
        // elapsedTimeValueLabelControl
        // 
        resources.ApplyResources(_elapsedTimeValueLabelControl, "elapsedTimeValueLabelControl");
        _elapsedTimeValueLabelControl.Name = "elapsedTimeValueLabelControl";
        // 
        // elapsedTimeLabelControl
        // 
        resources.ApplyResources(_elapsedTimeLabelControl, "elapsedTimeLabelControl");
        _elapsedTimeLabelControl.Name = "elapsedTimeLabelControl";
        // 
        // startTimeValueLabelControl
        // 
        resources.ApplyResources(_startTimeValueLabelControl, "startTimeValueLabelControl");
        _startTimeValueLabelControl.Name = "startTimeValueLabelControl";
        // 
        // startTimeLabelControl
        // 
        resources.ApplyResources(_startTimeLabelControl, "startTimeLabelControl");
        _startTimeLabelControl.Name = "startTimeLabelControl";
        // 
        // splitContainerControl3
        // 
        resources.ApplyResources(_settingsSplitContainerControl, "splitContainerControl3");
        _settingsSplitContainerControl.FixedPanel = SplitFixedPanel.Panel2;
        _settingsSplitContainerControl.Horizontal = false;
        _settingsSplitContainerControl.Name = "splitContainerControl3";
        _settingsSplitContainerControl.Panel1.Controls.Add(_propertyGridControl);
        resources.ApplyResources(_settingsSplitContainerControl.Panel1, "splitContainerControl3.Panel1");
        _settingsSplitContainerControl.Panel2.Controls.Add(_propertyDescriptionControl);
        resources.ApplyResources(_settingsSplitContainerControl.Panel2, "splitContainerControl3.Panel2");
        _settingsSplitContainerControl.SplitterPosition = 132;
        // 
        // propertyGridControl1
        // 
        resources.ApplyResources(_propertyGridControl, "propertyGridControl1");
        _propertyGridControl.MenuManager = _ribbonControl;
        _propertyGridControl.Name = "propertyGridControl1";
        _propertyGridControl.OptionsBehavior.PropertySort = DevExpress.XtraVerticalGrid.PropertySort.NoSort;
        _propertyGridControl.OptionsCollectionEditor.UseDXCollectionEditor = true;
        _propertyGridControl.OptionsView.AllowReadOnlyRowAppearance = DevExpress.Utils.DefaultBoolean.True;
        _propertyGridControl.OptionsView.ShowCollapseButtons = false;
        _propertyGridControl.OptionsView.ShowRootLevelIndent = false;
        // 
        // ribbonControl1
        // 
        _ribbonControl.CommandLayout = DevExpress.XtraBars.Ribbon.CommandLayout.Simplified;
        _ribbonControl.ExpandCollapseItem.Id = 0;
        _ribbonControl.Items.AddRange(new DevExpress.XtraBars.BarItem[] { _ribbonControl.ExpandCollapseItem, _statusStaticItem, _progressEditItem, _messageStaticItem });
        resources.ApplyResources(_ribbonControl, "ribbonControl1");
        _ribbonControl.MaxItemId = 6;
        _ribbonControl.Name = "ribbonControl1";
        _ribbonControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] { _progressRepositoryItem });
        _ribbonControl.ShowDisplayOptionsMenuButton = DevExpress.Utils.DefaultBoolean.False;
        _ribbonControl.StatusBar = _ribbonStatusBar;
        // 
        // statusStaticItem
        // 
        resources.ApplyResources(_statusStaticItem, "statusStaticItem");
        _statusStaticItem.Id = 3;
        _statusStaticItem.Name = "statusStaticItem";
        // 
        // progressEditItem
        // 
        _progressEditItem.Edit = _progressRepositoryItem;
        resources.ApplyResources(_progressEditItem, "progressEditItem");
        _progressEditItem.Id = 4;
        _progressEditItem.Name = "progressEditItem";
        // 
        // repositoryItemProgressBar1
        // 
        _progressRepositoryItem.Name = "repositoryItemProgressBar1";
        _progressRepositoryItem.ReadOnly = true;
        _progressRepositoryItem.ShowTitle = true;
        // 
        // messageStaticItem
        // 
        _messageStaticItem.AutoSize = DevExpress.XtraBars.BarStaticItemSize.Spring;
        _messageStaticItem.Id = 5;
        _messageStaticItem.Name = "messageStaticItem";
        // 
        // ribbonStatusBar1
        // 
        _ribbonStatusBar.ItemLinks.Add(_statusStaticItem);
        _ribbonStatusBar.ItemLinks.Add(_progressEditItem);
        _ribbonStatusBar.ItemLinks.Add(_messageStaticItem);
        resources.ApplyResources(_ribbonStatusBar, "ribbonStatusBar1");
        _ribbonStatusBar.Name = "ribbonStatusBar1";
        _ribbonStatusBar.Ribbon = _ribbonControl;
        // 
        // propertyDescriptionControl1
        // 
        resources.ApplyResources(_propertyDescriptionControl, "propertyDescriptionControl1");
        _propertyDescriptionControl.Name = "propertyDescriptionControl1";
        _propertyDescriptionControl.PropertyGrid = _propertyGridControl;
        // 
        // startStopTrainingButton
        // 
        resources.ApplyResources(_startStopTrainingButton, "startStopTrainingButton");
        _startStopTrainingButton.Name = "startStopTrainingButton";
        _startStopTrainingButton.Click += _startStopTrainingButtonClick;
        // 
        // saveAndCloseButton
        // 
        resources.ApplyResources(_saveAndCloseButton, "saveAndCloseButton");
        _saveAndCloseButton.DialogResult = System.Windows.Forms.DialogResult.OK;
        _saveAndCloseButton.Name = "saveAndCloseButton";
        _saveAndCloseButton.Click += _saveAndCloseButtonClick;
        // 
        // stackPanel1
        // 
        resources.ApplyResources(_stackPanel, "stackPanel1");
        _stackPanel.Controls.Add(_saveAndCloseButton);
        _stackPanel.Controls.Add(_startStopTrainingButton);
        _stackPanel.Name = "stackPanel1";
        // 
        // NeuralNetworkTrainerForm
        // 
        AcceptButton = _saveAndCloseButton;
        AllowFormGlass = DevExpress.Utils.DefaultBoolean.False;
        resources.ApplyResources(this, "$this");
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        Controls.Add(_mainSplitContainerControl);
        Controls.Add(_stackPanel);
        Controls.Add(_ribbonStatusBar);
        Controls.Add(_ribbonControl);
        IconOptions.ShowIcon = false;
        MinimizeBox = false;
        Name = "NeuralNetworkTrainerForm";
        Ribbon = _ribbonControl;
        RibbonVisibility = DevExpress.XtraBars.Ribbon.RibbonVisibility.Hidden;
        StatusBar = _ribbonStatusBar;
        FormClosing += _neuralNetworkTrainerFormFormClosing;
        ((System.ComponentModel.ISupportInitialize)_mainSplitContainerControl.Panel1).EndInit();
        _mainSplitContainerControl.Panel1.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)_mainSplitContainerControl.Panel2).EndInit();
        _mainSplitContainerControl.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)_mainSplitContainerControl).EndInit();
        _mainSplitContainerControl.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)_chartSplitContainerControl.Panel1).EndInit();
        _chartSplitContainerControl.Panel1.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)_chartSplitContainerControl.Panel2).EndInit();
        _chartSplitContainerControl.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)_chartSplitContainerControl).EndInit();
        _chartSplitContainerControl.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)xyDiagram1).EndInit();
        ((System.ComponentModel.ISupportInitialize)lineSeriesView1).EndInit();
        ((System.ComponentModel.ISupportInitialize)series1).EndInit();
        ((System.ComponentModel.ISupportInitialize)lineSeriesView2).EndInit();
        ((System.ComponentModel.ISupportInitialize)series2).EndInit();
        ((System.ComponentModel.ISupportInitialize)lineSeriesView3).EndInit();
        ((System.ComponentModel.ISupportInitialize)series3).EndInit();
        ((System.ComponentModel.ISupportInitialize)_chartControl).EndInit();
        ((System.ComponentModel.ISupportInitialize)_meanSquaredErrorValuesBindingSource).EndInit();
        ((System.ComponentModel.ISupportInitialize)_trainingResultsPanelControl).EndInit();
        _trainingResultsPanelControl.ResumeLayout(false);
        _resultsTableLayoutPanel.ResumeLayout(false);
        _resultsTableLayoutPanel.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)_settingsSplitContainerControl.Panel1).EndInit();
        _settingsSplitContainerControl.Panel1.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)_settingsSplitContainerControl.Panel2).EndInit();
        _settingsSplitContainerControl.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)_settingsSplitContainerControl).EndInit();
        _settingsSplitContainerControl.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)_propertyGridControl).EndInit();
        ((System.ComponentModel.ISupportInitialize)_ribbonControl).EndInit();
        ((System.ComponentModel.ISupportInitialize)_progressRepositoryItem).EndInit();
        ((System.ComponentModel.ISupportInitialize)_stackPanel).EndInit();
        _stackPanel.ResumeLayout(false);
        _stackPanel.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Returned by the worker. Result is set on success, ErrorMessage when Train threw, and both
    /// stay null for a run cancelled before it started.
    /// </summary>
    private struct TrainingOutcome
    {
        public TrainingResult? Result;
        public string ErrorMessage;
    }
}
