/*
 * Describes the add-in to the host through a name, description and icon taken from resources, plus
 * a fixed GUID distinct from the Rinott variant's. It creates a new BiPassAddIn whenever asked and
 * ignores the experiment argument.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace BiPass
{
    public class BiPassAddInDefinition : IExperimentationAddInDefinition
    {
        public string Name
        {
            get { return Properties.Resources.BiPassAddIn_Name; }
        }

        public string Description
        {
            get { return Properties.Resources.BiPassAddIn_Description; }
        }

        public System.Drawing.Image Icon
        {
            get { return Properties.Resources.BiPassAddIn_Icon; }
        }

        public Guid UniqueID
        {
            get { return MY_ID; }
        }

        public IExperimentationAddIn CreateExperimentationAddIn(IExperiment experiment)
        {
            return new BiPassAddIn();
        }

        private static readonly Guid MY_ID = new Guid("{054530c8-fbec-48bb-a4b0-3b3d879632ab}");
    }
}
