/*
 * Holds ExperimentRunner's inverted boolean accessors, its animation tick, and its nested helper
 * types. Each setter here stores the negation of its argument through an existing accessor and
 * then calls MarkDirty, so every change marks the runner as modified. OnAnimationTick is a
 * self-rescheduling callback on the active model's run clock: it raises an update when animation
 * is on and then queues itself again one frame interval later. The nested classes are mostly
 * immutable carriers: event arguments, a descriptor for object classes, a removal record, and a
 * pairing of a runner event queue with its dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;
using AddInContexts;
using AgentStatistics;
using App.Diagnostics;
using App.Experimentation;
using App.Expressions3;
using App.Facility;
using PropertyGrid;
using Resources;
using Dorvetec;

namespace AddInRegistry
{
    internal sealed partial class ExperimentRunner : IGridObject, IReselectNotifier, Dorvetec.IItemDescriptor, IUnitContext, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Paused is the inverse of interaction enabled, so passing true disables interaction.
        /// </summary>
        private void SetAnimationPaused(bool value)
        {
            SetInteractionEnabled(!value);
            MarkDirty();
        }

        /// <summary>
        /// True exactly when verbose mode is off.
        /// </summary>
        private bool IsNotSimulating()
        {
            return !GetVerboseMode();
        }

        /// <summary>
        /// Hiding statistics turns verbose mode off, and showing them turns it on.
        /// </summary>
        private void SetStatisticsHidden(bool value)
        {
            SetVerboseMode(!value);
            MarkDirty();
        }

        private bool IsNotSuspended()
        {
            return !GetAutoRun();
        }

        private void SetTraceDisabled(bool value)
        {
            SetAutoRun(!value);
            MarkDirty();
        }

        private string GetModelNote()
        {
            return label;
        }

        private void SetModelNote(string value)
        {
            label = value;
            MarkDirty();
        }

        /// <summary>
        /// The cast to object forces a reference comparison, so any overloaded equality is bypassed
        /// and only the same instance counts as itself. A null argument passes that check and then
        /// throws on IsEnabled.
        /// </summary>
        private bool IsOtherUnlocked(ExperimentRunner other)
        {
            return (object)other != this && !other.IsEnabled();
        }

        private void ResetView()
        {
            NotifyStateChanged();
        }

        private void FlushFrames()
        {
            GetSettings().Flush();
        }

        /// <summary>
        /// The update runs only while AnimationEnabled is set, but the rescheduling below runs
        /// either way, so the tick keeps recurring even while animation is off.
        /// </summary>
        private void OnAnimationTick(ScheduledItem item)
        {
            if (AnimationEnabled)
            {
                // The profiler scope is optional: with no active model or no profile timer, scope
                // stays null and the update is not timed.
                PerformanceMonitor.ProfilerScope? scope = ActiveModel?.GetProfileTimer()?.StartScope("[Animation Update]", null);
                try
                {
                    NotifyUpdated();
                }
                finally
                {
                    // Disposing in finally closes the timing scope even when an update handler
                    // throws.
                    scope?.Dispose();
                }
            }

            // If the model or the event is gone, the tick is not queued again and the animation
            // loop stops.
            if (ActiveModel != null && animationEvent != null)
            {
                // The next due time is the clock's current time plus the frame interval; for
                // example, a current time of 10 with an interval of 0.5 gives 10.5.
                animationEvent.DueTime(ActiveModel.GetRunClock().GetCurrentTime() + GetSettings().FrameInterval);
                ActiveModel.GetRunClock().Schedule(animationEvent);
            }
        }

        /// <summary>
        /// Loads one image per object class once, at construction.
        /// </summary>
        private class ObjectClassImages
        {
            readonly Image agentImage;
            readonly Image entityImage;
            readonly Image fixedImage;
            readonly Image linkImage;
            readonly Image nodeImage;
            readonly Image transporterImage;

            public ObjectClassImages()
            {
                // Any resource failure is swallowed, so fields assigned before the failure keep
                // their images and the rest stay null.
                try
                {
                    agentImage = ResourceStrings.Agent;
                    entityImage = ResourceStrings.Entity;
                    fixedImage = ResourceStrings.Fixed;
                    linkImage = ResourceStrings.Link;
                    nodeImage = ResourceStrings.Node;
                    transporterImage = ResourceStrings.Transporter;
                }
                catch
                {
                    // Ignore errors here.
                }
            }

            /// <summary>
            /// Returns null for an unlisted class or for an image that failed to load, so callers
            /// must handle a missing image.
            /// </summary>
            public Image GetImage(ObjectClass objectClass)
            {
                return objectClass switch
                {
                    ObjectClass.Agent => agentImage,
                    ObjectClass.Entity => entityImage,
                    ObjectClass.Fixed => fixedImage,
                    ObjectClass.Link => linkImage,
                    ObjectClass.Node => nodeImage,
                    ObjectClass.Transporter => transporterImage,
                    _ => null
                };
            }
        }

        public class ObjectDescriptor
        {
            readonly FacilityModel parentDefinition;
            readonly ObjectClass objectClass;
            readonly string labelText;
            readonly bool isDefault;

            public ObjectDescriptor(FacilityModel parentObjectDefinition, ObjectClass objectClass, string label, bool isDefault)
            {
                parentDefinition = parentObjectDefinition;
                this.objectClass = objectClass;
                labelText = label;
                this.isDefault = isDefault;
            }

            public FacilityModel ParentDefinition => parentDefinition;

            public ObjectClass ObjectClassKind => objectClass;

            public string Label => labelText;

            public bool IsDefault => isDefault;

            /// <summary>
            /// Builds a default descriptor with no parent model and the Fixed object class.
            /// </summary>
            public static ObjectDescriptor Create(string label)
            {
                return new ObjectDescriptor(null, ObjectClass.Fixed, label, true);
            }
        }

        public class IntValueEventArgs : EventArgs
        {
            readonly int _value;

            public IntValueEventArgs(int value)
            {
                _value = value;
            }

            public int Value => _value;
        }

        public class ItemEventArgs : EventArgs
        {
            ModelItem item;

            public ItemEventArgs(ModelItem item)
            {
                this.item = item;
            }

            public ModelItem Item => item;
        }

        public class ExperimentRemoval
        {
            private ExperimentRunner owner;
            private Experiment2 target;
            int index;

            internal ExperimentRemoval(ExperimentRunner owner, Experiment2 target, int index)
            {
                this.owner = owner;
                this.target = target;
                this.index = index;
            }

            internal ExperimentRunner Owner => owner;

            internal Experiment2 Target => target;

            internal int Index => index;
        }

        /// <summary>
        /// Pairs a blocking queue of runner events with the dispatcher that serves it.
        /// </summary>
        public class QueueWorker : IDisposable
        {
            readonly BlockingCollection<RunnerEvent> queue;
            readonly ReplicationDispatcher worker;

            public QueueWorker(BlockingCollection<RunnerEvent> queue, ReplicationDispatcher worker)
            {
                this.queue = queue;
                this.worker = worker;
            }

            public BlockingCollection<RunnerEvent> Queue => queue;

            public ReplicationDispatcher Worker => worker;

            /// <summary>
            /// Only the dispatcher is disposed here, and the queue is left untouched.
            /// </summary>
            public void Dispose()
            {
                Worker.Dispose();
            }
        }

        public class MessageEventArgs : EventArgs
        {
            public readonly string Message;

            public MessageEventArgs(string message)
            {
                Message = message;
            }
        }

        public class PlanningException : InvalidOperationException
        {
            public PlanningException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Target and the flag can be set by handlers, so the raiser can read them back after the
        /// event.
        /// </summary>
        public class ElementEventArgs : EventArgs
        {
            /// <summary>
            /// The source is fixed at construction, while Target stays null and the flag stays
            /// false until a handler sets them.
            /// </summary>
            readonly IGridObject source;
            IGridObject target;
            bool flagged;

            public ElementEventArgs(IGridObject source)
            {
                this.source = source;
            }

            public IGridObject Source() => source;

            public IGridObject Target
            {
                get => target;
                set => target = value;
            }

            public bool IsFlagged() => flagged;

            public void SetFlag(bool value) => flagged = value;
        }
    }
}
