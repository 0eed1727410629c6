/*
 * Posts an action with its data argument; CreateRoot receives an instance of this.
 */
using System;

namespace OgreBindingInterfaces;

public interface IPostCallback
{
    void PostAction(Action<object> action, object data);
}
