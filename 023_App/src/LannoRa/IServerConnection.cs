using System.IO;
using System.Threading.Tasks;

namespace LannoRa
{
    /// <summary>
    /// A connection to the results portal, handed out by ConnectionFactory.
    /// </summary>
    public interface IServerConnection
    {
        /// <summary>
        /// Uploads the model in contentStream and publishes it under the given name.
        /// </summary>
        Task<IPublishModelResult> PublishModel(Stream contentStream, string modelName, string modelFolder, string modelNote);
    }

    /// <summary>
    /// The outcome of a publish: whether it succeeded, the messages when it did not, and the link
    /// to the published model.
    /// </summary>
    public interface IPublishModelResult
    {
        bool Succeeded { get; }

        string Error { get; }

        string PublishUrl { get; }
    }
}
