/*
 * Holds a bone hierarchy as parallel arrays indexed by bone number: parent index, name and local
 * binding position. A parent of ushort.MaxValue, which is what -1 becomes when cast, marks a root.
 * Absolute transforms come from walking parent chains to a root, and they drive skinning matrices
 * and subskeleton extraction. Animation tracks are kept in an array with a lazily built name
 * dictionary, which every method that adds, removes or reloads tracks must clear. The skeleton is
 * written to and read from nested SkeletonData XML, with bone Ids choosing array slots.
 */
using App.ModelHelper;
using App.Model2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Displays;
using Parsing;
using AldaLix;
using System.Diagnostics.CodeAnalysis;
using AnimationTrack = Presentation.AnimationClip;

namespace Presentation
{
    /// <summary>
    /// The parents, names and bindingPositions arrays must have matching lengths and indices,
    /// because every method indexes them with the same bone number.
    /// </summary>
    internal class Skeleton
    {
        private ushort[] parents;
        private string[] names;
        private SkeletonBonePosition[] bindingPositions;
        private AnimationTrack[] animations;
        /// <summary>
        /// This is a cache for FindAnimation. Null means it must be rebuilt from animations.
        /// </summary>
        private Dictionary<string, AnimationTrack> animationsByName;

        private const string SkeletonDataElement = "SkeletonData";
        private const string SkeletonElement = "Skeleton";
        private const string BonesElement = "Bones";
        private const string BoneElement = "Bone";
        private const string BindingLocationElement = "BindingLocation";
        private const string SkeletonAnimationsElement = "SkeletonAnimations";

        /// <summary>
        /// Used only by ReadSkeleton. The fields stay null until ReadXml fills them.
        /// </summary>
        private Skeleton() { }
        public Skeleton(ushort[] parentIndices, string[] boneNames, SkeletonBonePosition[] bindingPositions, AnimationTrack[] animations)
        {
            parents = parentIndices;
            names = boneNames;
            this.bindingPositions = bindingPositions;
            this.animations = animations;
        }

        /// <summary>
        /// These accessors return the stored arrays themselves, so changes made by callers change
        /// this skeleton.
        /// </summary>
        public ushort[] ParentIndices()
        {
            return parents;
        }

        public string[] BoneNames => names;

        public SkeletonBonePosition[] BindingPositions()
        {
            return bindingPositions;
        }

        public AnimationTrack[] Animations()
        {
            return animations;
        }

        /// <summary>
        /// If the name is already taken, the track is renamed with a numeric suffix added to its
        /// original name. For example, if "Walk" and "Walk_1" exist, the loop tries "Walk_1" and
        /// then settles on "Walk_2".
        /// </summary>
        public void AddAnimation(AnimationTrack animation, SkeletonBonePosition[] positions)
        {
            animation.A(positions, BindingPositions());
            List<AnimationTrack> list = animations.ToList();
            int suffix = 1;
            string baseName = animation.Name;
            while (list.Any(existing => existing.Name == animation.Name))
            {
                animation.Name = baseName + "_" + suffix.ToString();
                suffix++;
            }
            list.Add(animation);
            // The name lookup in FindAnimation is cleared here so it is rebuilt on the next lookup.
            animations = list.ToArray();
            animationsByName = null;
        }

        /// <summary>
        /// List.Remove takes out only the first matching entry, and does nothing when the track is
        /// absent. The cache is cleared either way.
        /// </summary>
        public void RemoveAnimation(AnimationTrack animation)
        {
            List<AnimationTrack> list = animations.ToList();
            list.Remove(animation);
            animations = list.ToArray();
            animationsByName = null;
        }

        /// <summary>
        /// Reorders the tracks without adding or dropping any, so the name cache stays valid and is
        /// not cleared. Requested names come first in the given order and unknown names are
        /// skipped. For example, [A,B,C] filtered by ["C","X","A"] becomes [C,A,B].
        /// </summary>
        public void FilterAnimations(string[] animationNames)
        {
            List<AnimationTrack> remaining = animations.ToList();
            List<AnimationTrack> ordered = new List<AnimationTrack>();
            foreach (string animationName in animationNames)
            {
                AnimationTrack match = remaining.FirstOrDefault(candidate => candidate.Name == animationName);
                if (match != null)
                {
                    remaining.Remove(match);
                    ordered.Add(match);
                }
            }
            ordered.AddRange(remaining);
            animations = ordered.ToArray();
        }

        public void SetBindingPositions(SkeletonBonePosition[] positions)
        {
            bindingPositions = positions;
        }

        /// <summary>
        /// Gives, for each bone, the current absolute transform times the inverse of its absolute
        /// binding transform, which maps bind-pose space to the posed space. A null pose returns
        /// null. The binding positions must have at least as many entries as the pose.
        /// </summary>
        public Matrix4[] ComputeBoneMatrices(SkeletonBonePosition[] positions)
        {
            Matrix4[] matrices = null;
            if (positions != null)
            {
                // Both absolute arrays are computed afresh each call. Each entry walks its full
                // parent chain, so the cost grows with the depth of the hierarchy.
                SkeletonBonePosition[] bindingAbsolute = positions.Select((position, index) => GetAbsolutePosition(index, ParentIndices(), BindingPositions())).ToArray();
                SkeletonBonePosition[] currentAbsolute = positions.Select((position, index) => GetAbsolutePosition(index, ParentIndices(), positions)).ToArray();
                matrices = new Matrix4[positions.Length];
                for (int i = 0; i < matrices.Length; i++)
                {
                    Matrix4 current = new Matrix4();
                    current.MakeTransform(currentAbsolute[i].Position, currentAbsolute[i].Scale, currentAbsolute[i].Orientation);
                    Matrix4 binding = new Matrix4();
                    binding.MakeTransform(bindingAbsolute[i].Position, bindingAbsolute[i].Scale, bindingAbsolute[i].Orientation);
                    matrices[i] = current * binding.Inverse();
                }
            }
            return matrices;
        }

        /// <summary>
        /// The second operand's matrix is multiplied on the left of the first, and the product is
        /// turned back into a bone position.
        /// </summary>
        internal static SkeletonBonePosition MultiplyBonePositions(SkeletonBonePosition first, SkeletonBonePosition second)
        {
            Matrix4 secondMatrix = second.ToMatrixTransform();
            Matrix4 firstMatrix = first.ToMatrixTransform();
            return SkeletonBonePosition.FromMatrixTransform(secondMatrix * firstMatrix);
        }

        /// <summary>
        /// Recurses up the parent chain until it reaches the root sentinel, then folds the local
        /// positions back down with the * operator, starting from the root. Every chain must end at
        /// a root for the recursion to stop.
        /// </summary>
        private static SkeletonBonePosition GetAbsolutePosition(int index, ushort[] parentIndices, SkeletonBonePosition[] positions)
        {
            SkeletonBonePosition position = positions[index];
            ushort parent = parentIndices[index];
            int noParent = -1;
            if (parent == (ushort)noParent)
            {
                // The root's position is returned as a new value instead of the array element.
                return new SkeletonBonePosition() { Orientation = position.Orientation, Position = position.Position, Scale = position.Scale };
            }
            return GetAbsolutePosition(parent, parentIndices, positions) * position;
        }

        internal void ApplyBindingPose(SkeletonBonePosition[] positions)
        {
            foreach (AnimationTrack animation in Animations())
            {
                animation.A(BindingPositions(), positions);
            }
        }

        /// <summary>
        /// Kept bones are renumbered by ascending old index. For example, {7,2,5} maps 2→0, 5→1 and
        /// 7→2, and indexMap returns that old-to-new mapping. Bones are reparented and rebased onto
        /// the nearest kept ancestor.
        /// </summary>
        internal Skeleton ExtractSubskeleton(HashSet<ushort> boneIndices, out Dictionary<ushort, ushort> indexMap)
        {
            ushort[] sortedIndices = boneIndices.OrderBy(index => index).ToArray();
            Dictionary<ushort, ushort> newIndexByOld = sortedIndices.Select((oldIndex, newIndex) => new { OldIndex = oldIndex, NewIndex = (ushort)newIndex }).ToDictionary(entry => entry.OldIndex, entry => entry.NewIndex);
            indexMap = newIndexByOld;
            ushort[] oldIndices = new ushort[newIndexByOld.Count];
            foreach (KeyValuePair<ushort, ushort> entry in newIndexByOld)
            {
                oldIndices[entry.Value] = entry.Key;
            }
            // If the direct parent was dropped, the walk climbs until it finds a kept ancestor or
            // reaches the root. For example, if old bone 7 has parent 6, which was dropped, and 6
            // has parent 5, which was kept, the new parent is 1.
            ushort[] newParents = oldIndices.Select(oldIndex => {
                ushort parent = ParentIndices()[oldIndex];
                int noParent = -1;
                if (parent == (ushort)noParent)
                {
                    return parent;
                }
                while (parent != (ushort)noParent && !newIndexByOld.ContainsKey(parent))
                {
                    parent = ParentIndices()[parent];
                }
                if (parent == (ushort)noParent)
                {
                    return parent;
                }
                return newIndexByOld[parent];
            }).ToArray();
            string[] newNames = oldIndices.Select(oldIndex => BoneNames[oldIndex]).ToArray();
            // The absolute binding positions of the full skeleton are computed first, so that
            // dropping intermediate bones does not lose their contribution.
            SkeletonBonePosition[] absolutePositions = BindingPositions().Select((position, index) => GetAbsolutePosition(index, ParentIndices(), BindingPositions())).ToArray();
            SkeletonBonePosition[] selectedAbsolute = oldIndices.Select(oldIndex => absolutePositions[oldIndex]).ToArray();
            SkeletonBonePosition[] newPositions = selectedAbsolute.Select((position, index) => {
                ushort parent = newParents[index];
                int noParent = -1;
                if (parent == (ushort)noParent)
                {
                    return position;
                }
                SkeletonBonePosition parentPosition = selectedAbsolute[parent];
                // The new local position is the kept bone's absolute position divided by its new
                // parent's absolute position. Roots keep their absolute position.
                return position / parentPosition;
            }).ToArray();
            // Each track is passed the old indices, the old parents and the new parents, to match
            // the new numbering.
            AnimationTrack[] newAnimations = animations.Select(animation => animation.A(oldIndices, ParentIndices(), newParents)).ToArray();
            return new Skeleton(newParents, newNames, newPositions, newAnimations);
        }

        /// <summary>
        /// The name dictionary is built on the first lookup after any reset. If two tracks share a
        /// name, the later one in the array wins. A missing name returns null, but a null name
        /// makes the dictionary lookup throw.
        /// </summary>
        public AnimationTrack FindAnimation(string animationName)
        {
            if (animationsByName == null)
            {
                animationsByName = new Dictionary<string, AnimationTrack>();
                foreach (AnimationTrack animation in animations)
                {
                    animationsByName[animation.Name] = animation;
                }
            }
            AnimationTrack found = null;
            if (animationsByName.TryGetValue(animationName, out found))
            {
                return found;
            }
            return null;
        }

        /// <summary>
        /// Writes SkeletonData containing Skeleton/Bones/Bone elements, followed by an optional
        /// SkeletonAnimations element. The number of bones written comes from parents, so
        /// bindingPositions must have at least that many entries.
        /// </summary>
        public void WriteXml(string name, XmlWriter writer, ModelWriter modelWriter)
        {
            writer.WriteStartElement(SkeletonDataElement);
            writer.WriteStartElement(SkeletonElement);
            writer.WriteStartElement(BonesElement);
            for (int i = 0; i < parents.Length; i++)
            {
                writer.WriteStartElement(BoneElement);
                XmlHelper.A(writer, "Id", i, -100);
                // A name is written only when one exists for that index and is not blank.
                if (names != null && i < names.Length && !string.IsNullOrWhiteSpace(names[i]))
                {
                    XmlHelper.B(writer, "Name", names[i]);
                }
                XmlHelper.A(writer, "ParentId", parents[i], -100);
                writer.WriteStartElement(BindingLocationElement);
                XmlHelper.B(writer, "Position", GeometryConverter.FormatVector(bindingPositions[i].Position));
                XmlHelper.B(writer, "Orientation", GeometryConverter.FormatQuaternion(bindingPositions[i].Orientation));
                XmlHelper.B(writer, "Scale", GeometryConverter.FormatVector(bindingPositions[i].Scale));
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
            // The animations element is left out entirely when there are no tracks.
            if (animations != null && animations.Length != 0)
            {
                writer.WriteStartElement(SkeletonAnimationsElement);
                foreach (AnimationTrack animation in animations)
                {
                    animation.A(name, writer, modelWriter);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns null unless the reader is positioned on a SkeletonData element. The bool result
        /// of ReadXml is not checked here.
        /// </summary>
        public static Skeleton ReadSkeleton(XmlReader reader, ModelReader modelReader)
        {
            if (reader.Name == SkeletonDataElement)
            {
                Skeleton skeleton = new Skeleton();
                skeleton.ReadXml(reader, modelReader);
                return skeleton;
            }
            return null;
        }

        /// <summary>
        /// Gathers bones into lists keyed by their Id and then replaces every field, even when the
        /// parse result is false. The name cache is cleared so lookups see the loaded tracks.
        /// </summary>
        public bool ReadXml(XmlReader reader, ModelReader modelReader)
        {
            List<ushort> parentList = new List<ushort>();
            List<string> nameList = new List<string>();
            List<SkeletonBonePosition> positionList = new List<SkeletonBonePosition>();
            List<AnimationTrack> animationList = new List<AnimationTrack>();
            bool result = XmlHelper.A(reader, SkeletonDataElement, null, delegate (XmlReader dataReader)
            {
                if (XmlHelper.A(dataReader, SkeletonElement, null, delegate (XmlReader skeletonReader)
                {
                    return XmlHelper.A(skeletonReader, BonesElement, null, delegate (XmlReader bonesReader)
                    {
                        int boneIndex = 0;
                        return XmlHelper.A(bonesReader, BoneElement, delegate (XmlReader boneReader)
                        {
                            boneIndex = 0;
                            // A missing ParentId leaves -1, which becomes the root sentinel of
                            // ushort.MaxValue when cast below.
                            int parentIndex = -1;
                            string boneName = null;
                            XmlHelper.A(boneReader, "Id", delegate (int value)
                            {
                                boneIndex = value;
                            });
                            XmlHelper.A(boneReader, "Name", delegate (string value)
                            {
                                boneName = value;
                            });
                            XmlHelper.A(boneReader, "ParentId", delegate (int value)
                            {
                                parentIndex = value;
                            });
                            // Ids outside the ushort range are rejected, because indices are
                            // stored as ushort.
                            if (boneIndex < 0 || boneIndex > ushort.MaxValue)
                            {
                                throw new XmlException("Bone Id " + boneIndex.ToString() + " is out of range.");
                            }
                            // The lists grow to fit the Id, so bones may arrive out of order. Gaps
                            // are filled with parent 0 and a null name. For example, a first bone
                            // with Id 3 leaves slots 0 to 2 padded.
                            while (parentList.Count < boneIndex + 1)
                            {
                                parentList.Add(0);
                                nameList.Add(null);
                            }
                            parentList[boneIndex] = (ushort)parentIndex;
                            nameList[boneIndex] = boneName;
                        }, delegate (XmlReader boneReader)
                        {
                            return XmlHelper.A(boneReader, BindingLocationElement, delegate (XmlReader locationReader)
                            {
                                Vector3 position = Vector3.ZERO;
                                Quaternion orientation = Quaternion.IDENTITY;
                                XmlHelper.A(reader, "Position", delegate (string value)
                                {
                                    position = GeometryConverter.ParseVector(value);
                                });
                                XmlHelper.A(reader, "Orientation", delegate (string value)
                                {
                                    orientation = GeometryConverter.ParseQuaternion(value);
                                });
                                Vector3 scale = Vector3.UNIT_SCALE;
                                XmlHelper.A(reader, "Scale", delegate (string value)
                                {
                                    scale = GeometryConverter.ParseVector(value);
                                });
                                // The binding location is stored in the boneIndex slot captured by
                                // both bone delegates, padding with default positions if needed.
                                while (positionList.Count < boneIndex + 1)
                                {
                                    positionList.Add(default(SkeletonBonePosition));
                                }
                                positionList[boneIndex] = new SkeletonBonePosition() { Position = position, Orientation = orientation, Scale = scale };
                            }, null);
                        });
                    });
                }))
                {
                    return true;
                }
                if (XmlHelper.A(dataReader, SkeletonAnimationsElement, null, delegate (XmlReader animationsReader)
                {
                    AnimationTrack animation = AnimationTrack.A(reader, modelReader);
                    if (animation != null)
                    {
                        animationList.Add(animation);
                        return true;
                    }
                    return false;
                }))
                {
                    return true;
                }
                return false;
            });
            // The lists become the fields even if parts were missing, so array lengths can differ
            // after a partial file.
            parents = parentList.ToArray();
            names = nameList.ToArray();
            bindingPositions = positionList.ToArray();
            animations = animationList.ToArray();
            animationsByName = null;
            return result;
        }

        /// <summary>
        /// Returns the stored track array itself, typed as the interface that the tracks implement.
        /// </summary>
        public IEnumerable<IGeometryAnimationSource> AsGeometryAnimationSources()
        {
            return animations;
        }
    }
}
