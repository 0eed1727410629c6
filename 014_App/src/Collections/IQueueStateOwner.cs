/*
 * Declares an object whose queue state is held as a name string that can be read and written.
 */
namespace Collections;
internal interface IQueueStateOwner
{
    string QueueStateName { get; set; }
}
