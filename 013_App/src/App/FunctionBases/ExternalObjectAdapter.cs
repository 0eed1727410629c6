/*
 * Adapts a LibraryObjectInfo and its owning library to IExternalObject. Name, description, icon,
 * id and visibility come straight from the info. The FacilityModel is resolved through the library
 * on first use and then kept in objectDefinition. ObjectDefinition resolves with ResolveToObject
 * and the version path uses TryResolveToObject, and both fill the same field. Whichever runs first
 * decides the cached model.
 */
using App.Facility;
using Constraints;
using Dorvetec.Containers;
using Dorvetec.Engine.Libraries;
using System;
using System.Drawing;

namespace App.FunctionBases
{
    internal class ExternalObjectAdapter : IExternalObject
    {
        private readonly LibraryObjectInfo objectInfo;
        private readonly LibraryBase library;
        /// <summary>
        /// Null until a resolve succeeds; a null result is not stored as a value, so the next
        /// access asks the library again.
        /// </summary>
        private FacilityModel objectDefinition;

        public ExternalObjectAdapter(LibraryObjectInfo objectInfo, LibraryBase library)
        {
            this.objectInfo = objectInfo;
            this.library = library;
        }

        public string Name
        {
            get
            {
                return objectInfo.GetName();
            }
        }

        public string Description
        {
            get
            {
                return objectInfo.GetDescription();
            }
        }

        public Image Icon
        {
            get
            {
                return objectInfo.GetIcon();
            }
        }

        public FacilityModel ObjectDefinition
        {
            get
            {
                if (objectDefinition == null)
                {
                    objectDefinition = library.ResolveToObject(ObjectDefinitionUniqueID);
                }
                return objectDefinition;
            }
        }

        private FacilityModel TryGetObjectDefinition()
        {
            if (objectDefinition == null)
            {
                objectDefinition = library.TryResolveToObject(ObjectDefinitionUniqueID);
            }
            return objectDefinition;
        }

        public Guid ObjectDefinitionUniqueID
        {
            get
            {
                return objectInfo.GetModelId();
            }
        }

        public int ObjectDefinitionIncrementalVersion
        {
            get
            {
                // Prefers the resolved model's update count and falls back to the count captured
                // in the info; for example, if resolution returns null and the info holds 3, the
                // result is 3.
                return TryGetObjectDefinition()?.GetUpdateCount() ?? objectInfo.GetUpdateCount();
            }
        }

        public LibraryVisibility ObjectDefinitionLibraryVisibility
        {
            get
            {
                return objectInfo.GetVisibility();
            }
        }

        public string DragDropID
        {
            get
            {
                // The model Guid in string form; LibraryManager.ObjectDefinitionFor matches
                // objects by comparing against this string.
                return ObjectDefinitionUniqueID.ToString();
            }
        }

        public bool Available
        {
            get
            {
                return true;
            }
        }
    }

}
