using System.Reflection;

namespace Dorvetec.Controls
{
   /// <summary>
   /// One charted point of a training run: the epoch and the mean squared errors of the training,
   /// validation and test data at that epoch. The chart's series read Epoch, Training, Validation and Test.
   /// </summary>
   [Obfuscation(Exclude = true)]
   internal class MeanSquaredErrorValues
   {
      public MeanSquaredErrorValues(int epoch, double training, double validation, double test)
      {
         Epoch = epoch;
         Training = training;
         Validation = validation;
         Test = test;
      }

      public int Epoch { get; }

      public double Training { get; }

      public double Validation { get; }

      public double Test { get; }
   }
}
