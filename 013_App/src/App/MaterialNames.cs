/*
 * Keeps the material name strings in one place, so code refers to a constant rather than repeating
 * the literal. NodeBillboardSet and RegulatorBillboardSet, for example, read their point materials
 * from here. The fields are static readonly rather than const, so other assemblies read the value
 * at run time instead of copying it in at compile time. Every entry is a single string with no
 * lookup or checking behind it.
 */
using AldaLix;
using OgreBindingInterfaces;

namespace App
{
    class MaterialNames
    {
        public static readonly string ConstantColorMaterial="Dorvetec/SimpleConstantColor";
        public static readonly string ConstantColorTranslucentMaterial="Dorvetec/SimpleConstantColor_Translucent";
        public static readonly string ConstantColorUnlitMaterial="Dorvetec/SimpleConstantColorNoLighting";
        public static readonly string ColorMaterial="Dorvetec/SimpleColor";
        public static readonly string LitColorMaterial="Dorvetec/SimpleColorWithLighting";
        public static readonly string LitColorTranslucentMaterial="Dorvetec/SimpleColorWithLighting_Translucent";
        public static readonly string LitTextureMaterial="Dorvetec/SimpleTextureWithLighting";
        public static readonly string UnlitTextureMaterial="Dorvetec/SimpleTextureNoLighting";
        public static readonly string UnlitUntintedTextureMaterial="Dorvetec/SimpleTextureNoLightingNoColor";
        public static readonly string PbrTextureMaterial="Dorvetec/PBRTextureWithLighting";
        public static readonly string TextLabelMaterial="Dorvetec/Overlay/TextLabelMaterial";
        public static readonly string BoundingBoxMaterial="Dorvetec/BoundingBox";
        public static readonly string SkyBoxMaterial="Dorvetec/SkyBox";
        public static readonly string SkyBoxLinearMaterial = "Dorvetec/SkyBoxLinearColorspace";
        /// <summary>
        /// The text label names form a grid of eight: fill or border, each in the plain, selected,
        /// highlighted and highlighted-plus-selected states. Callers must pick the fill and border
        /// entries for the same state.
        /// </summary>
        public static readonly string TextLabelBorderMaterial="Dorvetec/Overlay/TextLabelBorderMaterial";
        public static readonly string TextLabelSelectedMaterial="Dorvetec/Overlay/TextLabelSelectedMaterial";
        public static readonly string TextLabelBorderSelectedMaterial="Dorvetec/Overlay/TextLabelBorderSelectedMaterial";
        public static readonly string TextLabelHighlightedMaterial="Dorvetec/Overlay/TextLabelHighlightedMaterial";
        public static readonly string TextLabelBorderHighlightedMaterial="Dorvetec/Overlay/TextLabelBorderHighlightedMaterial";
        public static readonly string TextLabelHighlightedSelectedMaterial="Dorvetec/Overlay/TextLabelHighlightedSelectedMaterial";
        public static readonly string TextLabelBorderHighlightedSelectedMaterial="Dorvetec/Overlay/TextLabelBorderHighlightedSelectedMaterial";
        public static readonly string DirectionalMaterial="Dorvetec/Overlay/DirectionalMaterial";
        public static readonly string BidirectionalMaterial="Dorvetec/Overlay/BidirectionalMaterial";
        public static readonly string DirectionalBackgroundMaterial="Dorvetec/Overlay/DirectionalBackgroundMaterial";
        public static readonly string VertexHandleMaterial="Dorvetec/VertexHandle";
        /// <summary>
        /// NodePointMaterial is the point material of NodeBillboardSet, and the next entry is the
        /// one RegulatorBillboardSet overrides it with.
        /// </summary>
        public static readonly string NodePointMaterial="Dorvetec/NodePoint";
        public static readonly string NodeRegulatorPointMaterial="Dorvetec/NodeRegulatorPoint";
        public static readonly string ArrowDirectionPointMaterial="Dorvetec/ArrowDirectionPoint";
        public static readonly string ArrowBidirectionPointMaterial="Dorvetec/ArrowBidirectionPoint";
        public static readonly string PersonImageMaterial="Dorvetec/PersonImage";
    }
}
