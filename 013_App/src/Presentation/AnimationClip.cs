using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using AldaLix;
using App.ModelHelper;
using Displays;

namespace Presentation
{
    /// <summary>
    /// One skeletal animation of a symbol: its name, its length in seconds and its frames, each
    /// frame holding a local pose per bone (with a flag telling which bones the frame moves). A
    /// skeleton keeps its clips as tracks; the animation player picks one by name and plays it
    /// against wall time, or at the object's speed when the clip moves its root bone.
    /// </summary>
    internal class AnimationClip : IGeometryAnimationSource
    {
        private const string AnimationElement = "SkeletonAnimation";
        private const string FrameElement = "Frame";
        private const string BoneElement = "Bone";
        private const double PoseTolerance = 1e-6;

        private SkeletonAnimationFrame[] frames;
        private double? distance;
        private bool? defaultForward;
        private bool? defaultIdle;

        public AnimationClip(string name, double lengthInSeconds, IEnumerable<SkeletonAnimationFrame> frames)
        {
            Name = name;
            LengthInSeconds = lengthInSeconds;
            this.frames = frames?.ToArray() ?? new SkeletonAnimationFrame[0];
        }

        public string Name { get; set; }

        public double LengthInSeconds { get; private set; }

        /// <summary>
        /// Sets the clip's length (the import form's animation time): each frame keeps its place in
        /// the clip, its time scaled to the new length.
        /// </summary>
        public void SetLength(double lengthInSeconds)
        {
            if (LengthInSeconds > 0)
            {
                double scale = lengthInSeconds / LengthInSeconds;
                for (int i = 0; i < frames.Length; i++)
                {
                    frames[i].Time *= scale;
                }
            }
            LengthInSeconds = lengthInSeconds;
        }

        public SkeletonAnimationFrame[] Frames() => frames;

        public IGeometryAnimationSourceData OpenData() => new FrameData(frames);

        /// <summary>
        /// How far the clip carries its root bone from the first frame to the last. A clip that
        /// travels is played at a rate set by the object's speed.
        /// </summary>
        public double GetDistance()
        {
            if (distance != null)
            {
                return distance.Value;
            }
            SkeletonBonePosition? first = null;
            SkeletonBonePosition? last = null;
            foreach (SkeletonAnimationFrame frame in frames)
            {
                if (!IsUsed(frame, 0))
                {
                    continue;
                }
                if (first == null)
                {
                    first = frame.Positions[0];
                }
                last = frame.Positions[0];
            }
            if (first == null)
            {
                return 0.0;
            }
            return (last.Value.Position - first.Value.Position).Length;
        }

        /// <summary>
        /// True when the clip carries its root bone forward (GetDistance() is above zero): the clip an
        /// object plays while it moves.
        /// </summary>
        public bool IsDefaultForward()
        {
            return defaultForward ?? GetDistance() > 0.0;
        }

        /// <summary>The distance the clip carries the object (GetDistance()), shown and edited in the import form.</summary>
        public double a()
        {
            return GetDistance();
        }

        /// <summary>Sets the distance the clip carries the object; GetDistance() returns it from then on.</summary>
        public void SetDistance(double newDistance)
        {
            distance = newDistance;
        }

        /// <summary>Sets whether this is the default forward clip (IsDefaultForward()).</summary>
        public void SetDefaultForward(bool isDefaultForward)
        {
            defaultForward = isDefaultForward;
        }

        /// <summary>Sets whether this is the default idle clip (IsDefaultIdle()).</summary>
        public void SetDefaultIdle(bool isDefaultIdle)
        {
            defaultIdle = isDefaultIdle;
        }

        /// <summary>Removes the clip's first frame (the import form's remove-first-frame command).</summary>
        public void RemoveFirstFrame()
        {
            if (frames.Length > 0)
            {
                frames = frames.Skip(1).ToArray();
            }
        }

        /// <summary>
        /// Keeps every <paramref name="n"/>-th frame, the first and the last always kept, so the
        /// clip plays at a lower frame rate over the same length.
        /// </summary>
        public void KeepEveryNthFrame(int n)
        {
            if (n > 1 && frames.Length > 2)
            {
                frames = frames.Where((frame, index) => index % n == 0 || index == frames.Length - 1).ToArray();
            }
        }

        /// <summary>
        /// True when the clip loops: every bone the first frame moves is back in the same pose in
        /// the last frame.
        /// </summary>
        public bool IsDefaultIdle()
        {
            if (defaultIdle != null)
            {
                return defaultIdle.Value;
            }
            if (frames.Length < 2)
            {
                return false;
            }
            SkeletonAnimationFrame first = frames[0];
            SkeletonAnimationFrame last = frames[frames.Length - 1];
            if (first.Positions == null || last.Positions == null)
            {
                return false;
            }
            for (int bone = 0; bone < first.Positions.Length; bone++)
            {
                if (!IsUsed(first, bone))
                {
                    continue;
                }
                if (!IsUsed(last, bone) || !SamePose(first.Positions[bone], last.Positions[bone]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Re-expresses the clip against another binding pose: each bone keeps its motion relative
        /// to the pose it was made for (fromPose) and is placed relative to toPose instead.
        /// </summary>
        public void A(SkeletonBonePosition[] fromPose, SkeletonBonePosition[] toPose)
        {
            if (fromPose == null || toPose == null)
            {
                return;
            }
            for (int f = 0; f < frames.Length; f++)
            {
                SkeletonAnimationFrame frame = frames[f];
                if (frame.Positions == null)
                {
                    continue;
                }
                SkeletonBonePosition[] positions = (SkeletonBonePosition[])frame.Positions.Clone();
                for (int bone = 0; bone < positions.Length && bone < fromPose.Length && bone < toPose.Length; bone++)
                {
                    if (IsUsed(frame, bone))
                    {
                        positions[bone] = toPose[bone] * (positions[bone] / fromPose[bone]);
                    }
                }
                frame.Positions = positions;
                frames[f] = frame;
            }
        }

        /// <summary>
        /// The clip for a skeleton made of some of this skeleton's bones: new bone i is old bone
        /// oldIndices[i]. A bone whose parent was dropped gets its pose relative to its new parent
        /// (or its absolute pose when it became a root), so its place in the world is unchanged.
        /// </summary>
        public AnimationClip A(ushort[] oldIndices, ushort[] oldParents, ushort[] newParents)
        {
            const ushort noParent = ushort.MaxValue;
            var remapped = new List<SkeletonAnimationFrame>(frames.Length);
            foreach (SkeletonAnimationFrame frame in frames)
            {
                var positions = new SkeletonBonePosition[oldIndices.Length];
                var used = new bool[oldIndices.Length];
                for (int bone = 0; bone < oldIndices.Length; bone++)
                {
                    ushort oldBone = oldIndices[bone];
                    used[bone] = IsUsed(frame, oldBone);
                    if (frame.Positions == null || oldBone >= frame.Positions.Length)
                    {
                        continue;
                    }
                    ushort newParent = newParents[bone];
                    ushort oldParent = oldParents[oldBone];
                    if (newParent == noParent && oldParent == noParent
                        || newParent != noParent && oldIndices[newParent] == oldParent)
                    {
                        positions[bone] = frame.Positions[oldBone];
                    }
                    else if (newParent == noParent)
                    {
                        positions[bone] = Absolute(frame, oldBone, oldParents);
                    }
                    else
                    {
                        positions[bone] = Absolute(frame, oldBone, oldParents) / Absolute(frame, oldIndices[newParent], oldParents);
                    }
                }
                remapped.Add(new SkeletonAnimationFrame { Time = frame.Time, Positions = positions, PositionsUsed = used });
            }
            return new AnimationClip(Name, LengthInSeconds, remapped);
        }

        /// <summary>
        /// Writes the clip as one SkeletonAnimation element: name and length, then each frame with
        /// its time and the poses of the bones it moves.
        /// </summary>
        public void A(string ownerName, XmlWriter writer, ModelWriter modelWriter)
        {
            writer.WriteStartElement(AnimationElement);
            writer.WriteAttributeString("Name", Name ?? string.Empty);
            writer.WriteAttributeString("Length", LengthInSeconds.ToString("R", CultureInfo.InvariantCulture));
            foreach (SkeletonAnimationFrame frame in frames)
            {
                writer.WriteStartElement(FrameElement);
                writer.WriteAttributeString("Time", frame.Time.ToString("R", CultureInfo.InvariantCulture));
                if (frame.Positions != null)
                {
                    for (int bone = 0; bone < frame.Positions.Length; bone++)
                    {
                        if (!IsUsed(frame, bone))
                        {
                            continue;
                        }
                        writer.WriteStartElement(BoneElement);
                        writer.WriteAttributeString("Id", bone.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Position", GeometryConverter.FormatVector(frame.Positions[bone].Position));
                        writer.WriteAttributeString("Orientation", GeometryConverter.FormatQuaternion(frame.Positions[bone].Orientation));
                        writer.WriteAttributeString("Scale", GeometryConverter.FormatVector(frame.Positions[bone].Scale));
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a clip written by A(ownerName, writer, modelWriter). The reader must be on a
        /// SkeletonAnimation element, which is consumed; null is returned for any other element,
        /// which is left unread.
        /// </summary>
        public static AnimationClip A(XmlReader reader, ModelReader modelReader)
        {
            if (reader.NodeType != XmlNodeType.Element || reader.Name != AnimationElement)
            {
                return null;
            }
            var element = (XElement)XNode.ReadFrom(reader);
            string name = (string)element.Attribute("Name") ?? string.Empty;
            double length = ParseDouble((string)element.Attribute("Length"));
            var frames = new List<SkeletonAnimationFrame>();
            foreach (XElement frameElement in element.Elements(FrameElement))
            {
                var bones = frameElement.Elements(BoneElement)
                    .Select(bone => new
                    {
                        Id = int.Parse((string)bone.Attribute("Id") ?? "-1", CultureInfo.InvariantCulture),
                        Pose = new SkeletonBonePosition
                        {
                            Position = GeometryConverter.ParseVector((string)bone.Attribute("Position") ?? string.Empty),
                            Orientation = GeometryConverter.ParseQuaternion((string)bone.Attribute("Orientation") ?? string.Empty),
                            Scale = GeometryConverter.ParseVector((string)bone.Attribute("Scale") ?? string.Empty)
                        }
                    })
                    .Where(bone => bone.Id >= 0)
                    .ToList();
                int count = bones.Count == 0 ? 0 : bones.Max(bone => bone.Id) + 1;
                var positions = new SkeletonBonePosition[count];
                var used = new bool[count];
                foreach (var bone in bones)
                {
                    positions[bone.Id] = bone.Pose;
                    used[bone.Id] = true;
                }
                frames.Add(new SkeletonAnimationFrame { Time = ParseDouble((string)frameElement.Attribute("Time")), Positions = positions, PositionsUsed = used });
            }
            return new AnimationClip(name, length, frames);
        }

        private static double ParseDouble(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0.0;
        }

        private static bool IsUsed(SkeletonAnimationFrame frame, int bone)
        {
            if (frame.Positions == null || bone >= frame.Positions.Length)
            {
                return false;
            }
            return frame.PositionsUsed == null || bone < frame.PositionsUsed.Length && frame.PositionsUsed[bone];
        }

        private static SkeletonBonePosition Absolute(SkeletonAnimationFrame frame, ushort bone, ushort[] parents)
        {
            SkeletonBonePosition pose = frame.Positions[bone];
            ushort parent = parents[bone];
            while (parent != ushort.MaxValue && parent < frame.Positions.Length)
            {
                pose = frame.Positions[parent] * pose;
                parent = parents[parent];
            }
            return pose;
        }

        private static bool SamePose(SkeletonBonePosition first, SkeletonBonePosition second)
        {
            return (first.Position - second.Position).Length < PoseTolerance
                && (first.Scale - second.Scale).Length < PoseTolerance
                && Math.Abs(first.Orientation.w * second.Orientation.w + first.Orientation.x * second.Orientation.x + first.Orientation.y * second.Orientation.y + first.Orientation.z * second.Orientation.z) > 1.0 - PoseTolerance;
        }

        private sealed class FrameData : IGeometryAnimationSourceData
        {
            private readonly SkeletonAnimationFrame[] frames;

            public FrameData(SkeletonAnimationFrame[] frames)
            {
                this.frames = frames;
            }

            public IEnumerable<SkeletonAnimationFrame> Frames => frames;

            public void Dispose()
            {
            }
        }
    }
}
