using App.Model;
using App.Properties;
using Dorvetec.DorvetecEnums;

namespace App.Storage
{
    /// <summary>
    /// A property whose value is a color (a material's or an object type's display color); a row's
    /// value of it is an IRideLogItemColorSource, which the logs and charts read the color through.
    /// </summary>
    internal class ColorProperty : NumericPropertyDefinition, GalteZa.IColorPropertyDefinition, GalteZa.IColorTableColumn
    {
        public ColorProperty(string name) : base(name, NumericDataType.None)
        {
        }

        /// <summary>
        /// The property's slot in an object's properties (Index), under the name the resource usage
        /// log finds an object's color value by.
        /// </summary>
        public int Id => Index;

        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new IRideLogItemColorSource(this, row);
        }
    }
}
