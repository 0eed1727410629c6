/*
 * Model-wide store that holds arbitrary objects under string keys, set and read by key.
 */
namespace GalteZa
{
    public interface IExecutionGlobalData
    {
        void SetData(string key, object data);
        object GetData(string key);
    }
}
