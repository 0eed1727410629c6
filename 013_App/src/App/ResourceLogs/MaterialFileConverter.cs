/*
 * Type converter that turns a material builder's texture properties into a fixed drop-down. It
 * lists the builder's image files with [None] first and allows no free-text values.
 */
using Dorvetec.Subdermal;
using System.Collections.Generic;
using System.ComponentModel;

namespace App.ResourceLogs
{
    internal class MaterialFileConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The builder's array is copied into a new list, so inserting [None] leaves AllFiles
            // unchanged.
            List<string> values = new List<string>((context.Instance as PBRMaterialBuilder).AllFiles);
            values.Insert(0, "[None]");
            return new StandardValuesCollection(values);
        }
    }
}
