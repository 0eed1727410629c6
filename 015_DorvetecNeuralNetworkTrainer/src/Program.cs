using System;
using System.Threading.Tasks;

namespace Dorvetec.NeuralNetworkTrainer
{
    class Program
    {
        /// <summary>
        /// args[0] is the inputs file path and args[1] the results file path.
        /// </summary>
        static void Main(string[] args)
        {
            // Create the class object to perform the training.
            NeuralNetworkTrainer neuralNetworkTrainer = new();

            // Asynchronously listen for cancellation requests from the parent process.
            Task.Run(() => WaitForCancellation(neuralNetworkTrainer));

            // Train the model.
            neuralNetworkTrainer.Train(args[0], args[1]);
        }

        /// <summary>
        /// Runs on a pool thread and returns only after a line exactly equal to "Cancel" arrives;
        /// the comparison is case-sensitive and ignores nothing else.
        /// </summary>
        static void WaitForCancellation(NeuralNetworkTrainer neuralNetworkTrainer)
        {
            string message;
            do
            {
                // Wait for input from the console.
                message = Console.ReadLine();
            }
            while (message == null || message != "Cancel");
            
            // Cancel the training.
            neuralNetworkTrainer.Cancel();
        }
    }
}
