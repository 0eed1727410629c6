/*
 * One arrow billboard in an arrow set, placed at a segment's midpoint and coloured from a flow
 * vector: the direction sets the RGB and the magnitude sets the alpha. The colour is stored so
 * UpdateColor can apply it again.
 */
using System;
using System.Drawing;
using App.ChartHosting;
using App.ModelHelper;
using AldaLix;

namespace App.Experimentation
{
	internal class ArrowSegment : DisplayItem, ILineSegment
	{
		private readonly ElementKind kind;

		private int numOnLine;

		private Color color;

		protected override Color DefaultColor => Color.White;

		public ElementKind GetArrowType() => kind;

		public int NumOnLine
		{
			get
			{
				return numOnLine;
			}
			set
			{
				numOnLine = value;
			}
		}

		public bool Visible
		{
			set
			{
				SetUserLayerVisible(value);
			}
		}

		public ArrowSegment(DirectionalArrowSet arrowSet, Vector3 position, ElementKind kind)
			: base(arrowSet, position)
		{
			this.kind = kind;
		}

		public void SetParameters(Vector3 start, Vector3 end, ElementKind segmentKind, Vector3 from, Vector3 to, double magnitude)
		{
			MoveTo(start + (end - start) / 2.0);
			ApplyMagnitudeColor(to - from, magnitude);
		}

		public void ApplyMagnitudeColor(Vector3 direction, double magnitude)
		{
			// Alpha is 8 × log2(magnitude × 100), clamped to 0–255: magnitude 0.1 gives 8 × 3.32 =
			// 26, 10 gives 79, and anything below 0.01 gives 0.
			double scaled = magnitude * 100.0;
			double log2 = Math.Min(32.0, Math.Log10(scaled) / Math.Log10(2.0));
			int alpha = Math.Min(255, Math.Max(0, (int)(log2 * 8.0)));
			// Maps each unit component from −1…1 to 0…1, so direction (1,0,0) becomes RGB
			// (255,127,127).
			Vector3 val = (direction.NormalisedCopy + Vector3.UNIT_SCALE) * 0.5;
			color = Color.FromArgb(alpha, (int)(255.0 * val.x), (int)(255.0 * val.y), (int)(255.0 * val.z));
			ApplyColor(color);
		}

		protected override void UpdateColor()
		{
			ApplyColor(color);
		}
	}
}
