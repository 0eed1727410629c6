using System;
using System.Drawing;

namespace Presentation
{
	/// <summary>
	/// A colour as hue (degrees, 0 to 360), saturation and luminance (each 0 to 1), with its alpha
	/// kept; the grid renderer lightens a background colour through it. A luminance set out of
	/// range is taken as the nearest end when the colour is turned back into RGB, so 0.8 * 1.5
	/// gives white.
	/// </summary>
	internal struct HslColor
	{
		private readonly int alpha;

		public HslColor(Color color)
		{
			this.alpha = color.A;
			this.Hue = color.GetHue();
			this.Saturation = color.GetSaturation();
			this.Luminance = color.GetBrightness();
		}

		public double Hue { get; set; }

		public double Saturation { get; set; }

		public double Luminance { get; set; }

		public static explicit operator Color(HslColor hsl)
		{
			double luminance = Math.Max(0.0, Math.Min(1.0, hsl.Luminance));
			double saturation = Math.Max(0.0, Math.Min(1.0, hsl.Saturation));
			if (saturation == 0.0)
			{
				int grey = ToByte(luminance);
				return Color.FromArgb(hsl.alpha, grey, grey, grey);
			}

			double upper = luminance < 0.5 ? luminance * (1.0 + saturation) : luminance + saturation - luminance * saturation;
			double lower = 2.0 * luminance - upper;
			double hue = (hsl.Hue % 360.0 + 360.0) % 360.0 / 360.0;
			return Color.FromArgb(
				hsl.alpha,
				ToByte(Channel(lower, upper, hue + 1.0 / 3.0)),
				ToByte(Channel(lower, upper, hue)),
				ToByte(Channel(lower, upper, hue - 1.0 / 3.0)));
		}

		private static double Channel(double lower, double upper, double hue)
		{
			if (hue < 0.0)
			{
				hue += 1.0;
			}
			else if (hue > 1.0)
			{
				hue -= 1.0;
			}

			if (hue < 1.0 / 6.0)
			{
				return lower + (upper - lower) * 6.0 * hue;
			}

			if (hue < 0.5)
			{
				return upper;
			}

			if (hue < 2.0 / 3.0)
			{
				return lower + (upper - lower) * (2.0 / 3.0 - hue) * 6.0;
			}

			return lower;
		}

		private static int ToByte(double value)
		{
			return (int)Math.Round(value * 255.0);
		}
	}
}
