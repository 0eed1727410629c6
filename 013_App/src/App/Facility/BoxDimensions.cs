/*
 * Declares the size property of an object as six parameters: length, width and height at indices 0
 * to 2, then their rates at 3 to 5. Length, Width and Height read and write the first three
 * numeric values directly, and the property grid shows those three under the size category. The
 * rate parameters are always read-only; length is also read-only when the owner's element
 * definition is a LinkElement. New state instances are DimensionState objects.
 */
using AgentStatistics;
using System;
using System.Reflection;
using App.Containers;
using App.Expressions3;
using App.Model;
using App.Properties;
using AddInContexts;
using PropertyGrid;
using Dorvetec.DorvetecEnums;
using ValueProviders;
using App.Links;

namespace App.Facility
{
    internal class BoxDimensions : ParameterListPropertyDefinitionBase
    {
        public BoxDimensions(String name, bool areParametersIndexBound, bool isSpatialSupported)
            : base(name, areParametersIndexBound, isSpatialSupported)
        {
            // The members below read indices 0 to 2 as length, width and height and 3 to 5 as the
            // rates, which matches the order of these calls.
            AddParameter("Length", 1, ResourceStrings.LengthParameterDescription());
            AddParameter("Width", 1, ResourceStrings.WidthParameterDescription());
            AddParameter("Height", 1, ResourceStrings.HeightParameterDescription());

            AddParameter("Length.Rate", 0, ResourceStrings.LengthRateParameterDescription());
            AddParameter("Width.Rate", 0, ResourceStrings.WidthRateParameterDescription());
            AddParameter("Height.Rate", 0, ResourceStrings.HeightRateParameterDescription());
        }

        #region User Parameters

        [Obfuscation(Exclude = true)]
        public double Length
        {
            get { return this.numericValues[0]; }
            set { this.numericValues[0] = value; }
        }

        [Obfuscation(Exclude = true)]
        public double Width
        {
            get { return this.numericValues[1]; }
            set { this.numericValues[1] = value; }
        }

        [Obfuscation(Exclude = true)]
        public double Height
        {
            get { return this.numericValues[2]; }
            set { this.numericValues[2] = value; }
        }

        internal override bool ParameterIsReadOnly(int index)
        {
            if (index == 0)
            {
                // Only length is locked for an owner whose definition is a LinkElement; width and
                // height stay editable.
                if (this.Owner != null && this.Owner.ElementDefinition != null
                    && this.Owner.ElementDefinition is LinkElement)
                {
                    return true;
                }
            }

            return index == 3 || index == 4 || index == 5; // read only rate of change parameters
        }

        #endregion User Parameters

        #region Required Entity overrides

        #region User Entity overrides

        public override StateValueProperty CreateInstance(StateValueList view)
        {
            return new DimensionState(this, view);
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.BoxDimensionsClassName();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.BoxDimensionsDescription();
        }

        protected override int LastPropertyNumber
        {
            get { return base.LastPropertyNumber - 3; }
        }

        public override GridItemList GetGridPropertyItemList(GridItemList Properties, PropertyGridContext lists)
        {
            // The base fills the list first; the three rows are then added under the item Find
            // returns for the size category.
            base.GetGridPropertyItemList(Properties, lists);

            PropertyGridItem icons = Properties.Find(ResourceStrings.SizeCategoryName());
            // Each row reads and writes through the matching property, so grid edits go to the
            // first three numeric values; the rate parameters get no row.
            Properties.Add(new PropertyGridItem(ResourceStrings.LengthDisplayName(), icons, Length, 1.0, Dorvetec.PropertyGridFeel.none, ResourceStrings.LengthDescription(), new GridPropertyBase<double>
                (() => this.Length, newValue => this.Length = newValue, null, null, null, null, null, null, null)));
            Properties.Add(new PropertyGridItem(ResourceStrings.WidthDisplayName(), icons, Width, 1.0, Dorvetec.PropertyGridFeel.none, ResourceStrings.WidthDescription(), new GridPropertyBase<double>
                (() => this.Width, newValue => this.Width = newValue, null, null, null, null, null, null, null)));
            Properties.Add(new PropertyGridItem(ResourceStrings.HeightDisplayName(), icons, Height, 1.0, Dorvetec.PropertyGridFeel.none, ResourceStrings.HeightDescription(), new GridPropertyBase<double>
                (() => this.Height, newValue => this.Height = newValue, null, null, null, null, null, null, null)));

            return Properties;
        }

        public override UnitType GetUnitTypeForParameter(int index)
        {
            if (index == 0 || index == 1 || index == 2)
            {
                return UnitType.Length;
            }

            // The rates and any other index take their unit from the base class.
            return base.GetUnitTypeForParameter(index);
        }

        public override int IconIndex
        {
            get { return 4; }
        }

        #endregion User Entity overrides

        #endregion Required Entity overrides
    } // BoxDimensions
}
