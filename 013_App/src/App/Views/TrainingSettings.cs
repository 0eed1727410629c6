using System.ComponentModel;

using App.Experimentation;

using Dorvetec.Engine.NeuralNetworks;

namespace App.Views;

/// <summary>
/// The trainer form's editable copy of a model's settings, shown in its property grid. Each edit is
/// written into the <see cref="TrainerParameters"/> it was built from (HiddenLayerSettings), which
/// the form hands back to the model with ApplySettings, and raises PropertyChanged.
/// </summary>
internal class TrainingSettings : INotifyPropertyChanged
{
    private readonly TrainerParameters _parameters;
    private int _validationDatasetSize;
    private int _testDatasetSize;

    public TrainingSettings(TrainerParameters parameters)
    {
        _parameters = parameters;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public TrainerParameters HiddenLayerSettings => _parameters;

    public int ValidationDataPercentage
    {
        get => _parameters.GetValidationHoldoutPercentage();
        set { _parameters.SetValidationHoldoutPercentage(value); OnPropertyChanged(nameof(ValidationDataPercentage)); }
    }

    public int TestDataPercentage
    {
        get => _parameters.GetTestHoldoutPercentage();
        set { _parameters.SetTestHoldoutPercentage(value); OnPropertyChanged(nameof(TestDataPercentage)); }
    }

    public int ValidationDatasetSize
    {
        get => _validationDatasetSize;
        set { _validationDatasetSize = value; OnPropertyChanged(nameof(ValidationDatasetSize)); }
    }

    public int TestDatasetSize
    {
        get => _testDatasetSize;
        set { _testDatasetSize = value; OnPropertyChanged(nameof(TestDatasetSize)); }
    }

    public int EpochsMaximum
    {
        get => _parameters.GetMaxEpochs();
        set { _parameters.SetMaxEpochs(value); OnPropertyChanged(nameof(EpochsMaximum)); }
    }

    public OptimizerType OptimizerType
    {
        get => _parameters.GetOptimizerType();
        set { _parameters.SetOptimizerType(value); OnPropertyChanged(nameof(OptimizerType)); }
    }

    public double LearningRate
    {
        get => _parameters.GetLearningRate();
        set { _parameters.SetLearningRate(value); OnPropertyChanged(nameof(LearningRate)); }
    }

    public double Momentum
    {
        get => _parameters.GetMomentum();
        set { _parameters.SetMomentum(value); OnPropertyChanged(nameof(Momentum)); }
    }

    public double Beta1
    {
        get => _parameters.GetBeta1();
        set { _parameters.SetBeta1(value); OnPropertyChanged(nameof(Beta1)); }
    }

    public double Beta2
    {
        get => _parameters.GetBeta2();
        set { _parameters.SetBeta2(value); OnPropertyChanged(nameof(Beta2)); }
    }

    /// <summary>
    /// The early-stopping minimum change of the validation loss.
    /// </summary>
    public double Lambda
    {
        get => _parameters.GetEarlyStoppingMinDelta();
        set { _parameters.SetEarlyStoppingMinDelta(value); OnPropertyChanged(nameof(Lambda)); }
    }

    public int EpochsWithoutImprovementMaximum
    {
        get => _parameters.GetEarlyStoppingPatience();
        set { _parameters.SetEarlyStoppingPatience(value); OnPropertyChanged(nameof(EpochsWithoutImprovementMaximum)); }
    }

    public int SkipFirstEpochs
    {
        get => _parameters.GetSkipFirstEpochs();
        set { _parameters.SetSkipFirstEpochs(value); OnPropertyChanged(nameof(SkipFirstEpochs)); }
    }

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
