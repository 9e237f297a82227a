/*
 * Runs an in-place radix-2 FFT over an array of Complex values: the samples are reordered by
 * bit-reversed index, then combined by butterflies of doubling width. The inverse transform also
 * scales every result by 1/n.
 */
using System;

/// <summary>
/// A complex number for the spectrum of SampleBuffer.
/// </summary>
public struct Complex
{
	public double real;
	public double imaginary;

	public Complex(double real, double imaginary)
	{
		this.real = real;
		this.imaginary = imaginary;
	}

	/// <summary>
	/// Euclidean length of the point, the amplitude of one spectrum bin.
	/// </summary>
	public double magnitude { get { return Math.Sqrt(real * real + imaginary * imaginary); } }
}

/// <summary>
/// In-place radix-2 fast Fourier transform; the length must be a power of two.
/// </summary>
public static class FFT
{
	public static void CalculateFFT(Complex[] samples, bool reverse)
	{
		int n = samples.Length;
		// Bit-reversal permutation.
		for (int i = 1, j = 0; i < n; i++)
		{
			int bit = n >> 1;
			for (; (j & bit) != 0; bit >>= 1)
				j ^= bit;
			j ^= bit;
			// Swapping only when i < j exchanges each pair once; a second swap would undo the
			// first.
			if (i < j)
			{
				var t = samples[i];
				samples[i] = samples[j];
				samples[j] = t;
			}
		}
		for (int len = 2; len <= n; len <<= 1)
		{
			// The negative angle gives the forward transform and the positive one the inverse.
			double angle = 2 * Math.PI / len * (reverse ? 1 : -1);
			for (int i = 0; i < n; i += len)
			{
				for (int k = 0; k < len / 2; k++)
				{
					double wr = Math.Cos(angle * k), wi = Math.Sin(angle * k);
					var a = samples[i + k];
					var b = samples[i + k + len / 2];
					double br = b.real * wr - b.imaginary * wi, bi = b.real * wi + b.imaginary * wr;
					samples[i + k] = new Complex(a.real + br, a.imaginary + bi);
					samples[i + k + len / 2] = new Complex(a.real - br, a.imaginary - bi);
				}
			}
		}
		// Only the inverse divides by n, so a forward then inverse pass returns the input.
		if (reverse)
		{
			for (int i = 0; i < n; i++)
				samples[i] = new Complex(samples[i].real / n, samples[i].imaginary / n);
		}
	}
}
