/*
 * Base for per-control-type adapters. It remembers which command each control instance belongs to
 * and offers no-op hooks for each command property, which subclasses override. Availability falls
 * back to visibility by default.
 */
using System.Collections;

namespace Commands
{
    internal abstract class ControlAdapter
    {
        /// <summary>
        /// Hashtable.Add throws on a duplicate instance, and GetCommand yields null for an
        /// unregistered one.
        /// </summary>
        protected Hashtable Instances = new Hashtable();

        public virtual void InstanceAdded(object instance, CommandItem command) => Instances.Add(instance, command);
        public virtual void InstanceRemoved(object instance) => Instances.Remove(instance);
        protected CommandItem GetCommand(object instance) => Instances[instance] as CommandItem;
        public virtual void Enable(object instance, bool enabled) { }
        public virtual void Visible(object instance, bool visible) { }
        public virtual void Available(object instance, bool available) => this.Visible(instance, available);
        public virtual void SetValue(object instance, object value) { }
        public virtual void Identifier(object instance, string value) { }
        public virtual void ShortDescription(object instance, string value) { }
        public virtual void LongDescription(object instance, string value) { }
        public virtual void Caption(object instance, string value) { }
    }
}
