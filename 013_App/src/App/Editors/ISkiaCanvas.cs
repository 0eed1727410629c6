/*
 * A drawing surface over SkiaSharp types, with a settable transform and clip. It measures text and
 * offers fill or outline calls for rectangles and ellipses, plus lines and text.
 */
using SkiaSharp;

namespace App.Editors
{
    internal interface ISkiaCanvas
    {
        SKMatrix Transform { get; set; }
        SKRect Clip { get; set; }
        SKSize MeasureString(string s, SKTypeface typeFace);
        void FillRectangle(SKColor color, SKRect rect);
        void DrawRectangle(SKColor color, int thickness, SKRect rect);
        void DrawLine(SKPaint paint, SKPoint first, SKPoint second);
        /// <summary>
        /// The space parameter is nullable and defaults to World when omitted, but passing null
        /// explicitly gives null, not World.
        /// </summary>
        void TranslateTransform(float x, float y, TransformSpace? order = TransformSpace.World);
        void RotateTransform(float angle, TransformSpace? order = TransformSpace.World);
        void DrawString(string text, SKPaint paint, SKPoint location);
        void FillEllipse(SKColor color, SKRect rect);
        void DrawEllipse(SKColor color, int thickness, SKRect rect);
        /// <summary>
        /// These overloads take edge coordinates, as SKRect does, not a width and height.
        /// </summary>
        void FillRectangle(SKColor color, float left, float top, float right, float bottom);
        void DrawRectangle(SKColor color, int thickness, float left, float top, float right, float bottom);
    }
}
