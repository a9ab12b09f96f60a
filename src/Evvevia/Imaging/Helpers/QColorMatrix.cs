using System;
using System.Drawing.Imaging;

namespace Evvevia.Imaging.Helpers
{
	/// <summary>
	/// Builds a 5x5 GDI+ colour matrix from hue, saturation, brightness and contrast steps. Each
	/// step applies after the ones set before it. As in <see cref="ColorMatrix"/>, a colour is the
	/// row (r, g, b, a, 1) and entry [i, j] is how much of channel i goes into channel j.
	/// </summary>
	public class QColorMatrix
	{
		// Luminance weights of red, green and blue for linear RGB.
		private const float LumRed = 0.3086F;
		private const float LumGreen = 0.6094F;
		private const float LumBlue = 0.0820F;

		private float[,] m = Identity();

		/// <summary>
		/// Rotates the hue by <paramref name="degrees"/> (120 turns red into green) about the grey
		/// axis, so greys stay grey.
		/// </summary>
		public void RotateHue(float degrees)
		{
			double angle = degrees * Math.PI / 180.0;
			float cos = (float)Math.Cos(angle);
			float sin = (float)Math.Sin(angle);
			float a = cos + (1 - cos) / 3F;
			float b = (1 - cos) / 3F - sin / (float)Math.Sqrt(3);
			float c = (1 - cos) / 3F + sin / (float)Math.Sqrt(3);

			float[,] step = Identity();
			step[0, 0] = a; step[0, 1] = c; step[0, 2] = b;
			step[1, 0] = b; step[1, 1] = a; step[1, 2] = c;
			step[2, 0] = c; step[2, 1] = b; step[2, 2] = a;
			Append(step);
		}

		/// <summary>
		/// Sets the saturation: 1 keeps it, 0 gives grey, above 1 strengthens the colours.
		/// </summary>
		public void SetSaturation(float saturation)
		{
			float[] lum = { LumRed, LumGreen, LumBlue };
			float[,] step = Identity();
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					step[i, j] = (1 - saturation) * lum[i] + (i == j ? saturation : 0);
				}
			}
			Append(step);
		}

		/// <summary>
		/// Adds <paramref name="brightness"/> to red, green and blue (0 keeps them, 1 gives white).
		/// </summary>
		public void SetBrightness(float brightness)
		{
			float[,] step = Identity();
			step[4, 0] = step[4, 1] = step[4, 2] = brightness;
			Append(step);
		}

		/// <summary>
		/// Scales red, green and blue about mid-grey by <paramref name="contrast"/> (1 keeps them,
		/// 0 gives mid-grey).
		/// </summary>
		public void SetContrast(float contrast)
		{
			float[,] step = Identity();
			for (int i = 0; i < 3; i++)
			{
				step[i, i] = contrast;
				step[4, i] = 0.5F * (1 - contrast);
			}
			Append(step);
		}

		/// <summary>Returns the matrix as a GDI+ colour matrix.</summary>
		public ColorMatrix ToColorMatrix()
		{
			float[][] rows = new float[5][];
			for (int i = 0; i < 5; i++)
			{
				rows[i] = new float[5];
				for (int j = 0; j < 5; j++)
				{
					rows[i][j] = m[i, j];
				}
			}
			return new ColorMatrix(rows);
		}

		private void Append(float[,] step)
		{
			float[,] result = new float[5, 5];
			for (int i = 0; i < 5; i++)
			{
				for (int j = 0; j < 5; j++)
				{
					float sum = 0;
					for (int k = 0; k < 5; k++)
					{
						sum += m[i, k] * step[k, j];
					}
					result[i, j] = sum;
				}
			}
			m = result;
		}

		private static float[,] Identity()
		{
			float[,] identity = new float[5, 5];
			for (int i = 0; i < 5; i++)
			{
				identity[i, i] = 1;
			}
			return identity;
		}
	}
}
