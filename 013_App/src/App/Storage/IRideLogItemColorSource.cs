/*
 * Holds a Color as a numeric property on a table row. SetNativeObject takes a Color or a string
 * and fills the private color field, and CompileValue parses the property's text into that same
 * field. The field is read back as a boxed object, as display text, and as a double ARGB value for
 * expression evaluation. When the property is a reference, ResolveColor looks up the referenced
 * property of this type and returns its color instead.
 */
using AddInContexts;
using PropertyGrid;
using App.Elements;
using App.Properties;
using App.Facility;
using System.Drawing;
using AutoCompleteProviders;
using ValueProviders;
using App.Model;
using Dorvetec;
using Engine;
using Properties;
using ColorConverter = Csv.ColorConverter;

namespace App.Storage
{
    /// <summary>
    /// Custom Property for a Color
    /// </summary>
    internal class IRideLogItemColorSource : NumericProperty
    {
        public IRideLogItemColorSource(ColorProperty definition, TableRow row) : base(definition, row)
        {
        }

        public override object GetNativeObject()
        {
            return this.color;
        }

        /// <summary>
        /// Only Color or string input is accepted; any other type returns false and leaves the
        /// stored color unchanged.
        /// </summary>
        public override bool SetNativeObject(object value)
        {
            if (value is Color)
            {
                this.color = (Color)value;
            }
            else if (value is string)
            {
                this.color = ColorConverter.A(value as string);
            }
            else
            {
                return false;
            }
            // After either accepted branch, a successful two-argument converter call replaces the
            // stored color with its out value.
            if (ColorConverter.A(this.color, out Color knownColor))
            {
                this.color = knownColor;
            }
            return true;
        }

        public override object GetObjectValue => this.color;

        /// <summary>
        /// Converts the string <see cref="StringValue"/> into its CLR native value as a Color; this is used during compilation for error checking.
        /// </summary>
        /// <returns>a string containing an error message if there was an error compiling this property, otherwise null</returns>
        public override string CompileValue()
        {
            bc();
            // Resetting to Empty first means a skipped or failed parse leaves no color from an
            // earlier compile.
            color = Color.Empty;
            string str = o(HXF);
            if (n(null))
            {
                if (Bv().RequiredValue)
                {
                    return ResourceStrings.MC();
                }
                return null;
            }
            // When this check passes, compilation succeeds with no parse, so the color stays
            // Empty.
            if (A<ColorProperty>(str, PropertyInstance.PropertyFlags.fbF))
            {
                return null;
            }
            this.color = ColorConverter.A(str);
            // An Empty result after conversion counts as a parse failure and yields an error
            // message.
            if (this.color != Color.Empty)
            {
                return null;
            }
            return ResourceStrings.nK();
        }

        public override string StringValue
        {
            get
            {
                if (ColorConverter.A(this.color))
                {
                    return this.color.Name;
                }
                if (!this.color.IsEmpty)
                {
                    // Alpha is dropped, so R=255, G=128, B=0 gives "255, 128, 0".
                    return $"{(int) color.R}, {(int) color.G}, {(int) color.B}";
                }

                return base.HXJ;
            }
            set
            {
                // Only the raw text is stored; the color field changes only through CompileValue
                // or SetNativeObject.
                base.HXJ = value;
            }
        }

        protected override ExpressionValue GetValueCore(IRunSpaceContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, ElementRunSpace parentElement, bool flag)
        {
            // Opaque red packs to ToArgb() -65536, which is returned as -65536.0.
            return (ExpressionValue) (double)this.color.ToArgb();
        }
        public new Color A(IRunSpaceContext context, ObjectRunSpace objectRunSpace) => ResolveColor(context, objectRunSpace);

        public Color GetColor(IRunSpaceContext context, ObjectRunSpace objectRunSpace) => ResolveColor(context, objectRunSpace);

        /// <summary>
        /// Both A and GetColor delegate here.
        /// </summary>
        public Color ResolveColor(IRunSpaceContext context, ObjectRunSpace objectRunSpace)
        {
            if (!IsAReference())
            {
                return this.color;
            }
            // The referenced property's stored field is used directly and is not resolved further;
            // a null or differently typed result falls back to this property's own color.
            IRideLogItemColorSource resolved = GetElementProperty(context, objectRunSpace, -1, true, false) as IRideLogItemColorSource;
            if (resolved != null)
            {
                return resolved.color;
            }
            return this.color;
        }

        public override PropertyGridItem GetGridItemProperties(PropertyDefinitionSet definitions)
        {
            // The reference editor reads and writes the raw text and offers candidate property
            // references.
            return new PropertyGridItem(Bv().Name, Bv().GetCategory(definitions), HXJ, b(definitions),
                PropertyGridFeel.editlist, Bv().GetDisplayName(definitions), Bv().GetDescription(definitions, false),
                    new ReferencePropertyItem<string>(this, () => this.HXJ, (string x) => { this.HXJ = x; }, null, GetCandidatePropertyReferences));
        }

        protected override PropertyGridFeel Feel => PropertyGridFeel.color;

        
        /// <summary>
        /// Internal color to represent this property
        /// </summary>
        private Color color;

    }
}
