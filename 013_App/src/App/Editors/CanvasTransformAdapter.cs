using SkiaSharp;

namespace App.Editors
{
    /// <summary>
    /// The chart's drawing calls over a SkiaSharp canvas. A World transform applies in the drawing's
    /// own coordinates, before the current transform; a Parent transform applies after it, in the
    /// coordinates the current transform maps to. The clip is kept in device coordinates, so a clip
    /// read and set back restores the same area.
    /// </summary>
    internal class CanvasTransformAdapter : ISkiaCanvas
    {
        private readonly SKCanvas canvas;
        private int clipSaveCount;

        public CanvasTransformAdapter(SKCanvas canvas)
        {
            this.canvas = canvas;
            clipSaveCount = canvas.Save();
        }

        public SKMatrix Transform
        {
            get { return canvas.TotalMatrix; }
            set { canvas.SetMatrix(value); }
        }

        public SKRect Clip
        {
            get { return canvas.DeviceClipBounds; }
            set
            {
                SKMatrix matrix = canvas.TotalMatrix;
                canvas.RestoreToCount(clipSaveCount);
                clipSaveCount = canvas.Save();
                canvas.ResetMatrix();
                canvas.ClipRect(value);
                canvas.SetMatrix(matrix);
            }
        }

        public SKSize MeasureString(string s, SKTypeface typeFace)
        {
            using (SKPaint paint = new SKPaint { Typeface = typeFace })
            {
                SKRect bounds = new SKRect();
                float width = paint.MeasureText(s ?? string.Empty, ref bounds);
                return new SKSize(width, paint.FontSpacing);
            }
        }

        public void FillRectangle(SKColor color, SKRect rect)
        {
            using (SKPaint paint = new SKPaint { Color = color, Style = SKPaintStyle.Fill })
            {
                canvas.DrawRect(rect, paint);
            }
        }

        public void DrawRectangle(SKColor color, int thickness, SKRect rect)
        {
            using (SKPaint paint = new SKPaint { Color = color, Style = SKPaintStyle.Stroke, StrokeWidth = thickness })
            {
                canvas.DrawRect(rect, paint);
            }
        }

        public void DrawLine(SKPaint paint, SKPoint first, SKPoint second)
        {
            canvas.DrawLine(first, second, paint);
        }

        public void TranslateTransform(float x, float y, TransformSpace? order = TransformSpace.World)
        {
            Apply(SKMatrix.CreateTranslation(x, y), order);
        }

        public void RotateTransform(float angle, TransformSpace? order = TransformSpace.World)
        {
            Apply(SKMatrix.CreateRotationDegrees(angle), order);
        }

        private void Apply(SKMatrix operation, TransformSpace? order)
        {
            SKMatrix current = canvas.TotalMatrix;
            canvas.SetMatrix(order == TransformSpace.Parent ? current.PostConcat(operation) : current.PreConcat(operation));
        }

        /// <summary>
        /// The location is the start of the text's baseline, as SkiaSharp draws text.
        /// </summary>
        public void DrawString(string text, SKPaint paint, SKPoint location)
        {
            canvas.DrawText(text ?? string.Empty, location.X, location.Y, paint);
        }

        public void FillEllipse(SKColor color, SKRect rect)
        {
            using (SKPaint paint = new SKPaint { Color = color, Style = SKPaintStyle.Fill, IsAntialias = true })
            {
                canvas.DrawOval(rect, paint);
            }
        }

        public void DrawEllipse(SKColor color, int thickness, SKRect rect)
        {
            using (SKPaint paint = new SKPaint { Color = color, Style = SKPaintStyle.Stroke, StrokeWidth = thickness, IsAntialias = true })
            {
                canvas.DrawOval(rect, paint);
            }
        }

        public void FillRectangle(SKColor color, float left, float top, float right, float bottom)
        {
            FillRectangle(color, new SKRect(left, top, right, bottom));
        }

        public void DrawRectangle(SKColor color, int thickness, float left, float top, float right, float bottom)
        {
            DrawRectangle(color, thickness, new SKRect(left, top, right, bottom));
        }
    }
}
