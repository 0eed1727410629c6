// Stand-in for TensorFlow.NET's Tensorflow.Keras.Engine.ICallback: what IModel.fit calls during training.
using System.Collections.Generic;

namespace Tensorflow.Keras.Engine
{
    public interface ICallback
    {
        void on_train_begin();

        void on_epoch_begin(int epoch);

        void on_train_batch_begin(long step);

        void on_train_batch_end(long end_step, Dictionary<string, float> logs);

        void on_test_begin();

        void on_test_batch_begin(long step);

        void on_test_batch_end(long end_step, Dictionary<string, float> logs);

        void on_test_end(Dictionary<string, float> logs);

        void on_epoch_end(int epoch, Dictionary<string, float> epoch_logs);

        void on_train_end();
    }
}
