/*
 * Smooths a series with a Savitzky–Golay filter, where each output is a weighted sum over a window
 * whose weights come from a least-squares polynomial fit. The constructor computes the weights
 * once; the public Smooth mirrors the series ends into pads, and the padded overloads lay pads and
 * data into one buffer and convolve it.
 */
using System;
using System.Linq;
using SytaRen.Utilities.Extensions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using UnityEngine;

namespace LorbeVik.Processing
{
    public class SavitzkyGolay
    {
        /// <summary>
        /// Filter weights for a window of WindowLeft samples back and WindowRight ahead; a Coeffs
        /// row is indexed by offset plus WindowLeft.
        /// </summary>
        public class Coefficients
        {
            public int WindowLeft { get; set; }
            public int WindowRight { get; set; }
            public double[][] Coeffs { get; set; }
        }

        //https://en.wikipedia.org/wiki/Least_squares
        //b = (JTWJ)^-1JTWy
        public static Coefficients ComputeCoefficients(int windowLeft, int windowRight, int polyOrder)
        {
            // A fit of degree polyOrder needs at least polyOrder + 1 window points.
            if (windowLeft < 0 || windowRight < 0 || windowLeft + windowRight < polyOrder) throw new ArgumentException("Bad arguments");

            double[] JTWJ = new double[(polyOrder + 1) * (polyOrder + 1)];
            // Build.Dense binds the matrix to the JTWJ array, so filling the array below fills the
            // matrix; the column-major layout does not matter because the matrix is symmetric.
            Matrix<double> JTWJMat = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.Dense(polyOrder + 1, polyOrder + 1, JTWJ);

            //JTWJ
            double val;
            for (int i = 0; i <= polyOrder; i++)
            {
                for (int k = 0; k <= polyOrder; k++)
                {
                    val = (i == 0 && k == 0) ? 1 : 0; // avoid pow(0,0) if (i+k) == 0
                    // Entry (i, k) sums n^(i+k) over every window offset n from -windowLeft to
                    // windowRight, with offset 0 covered by the start value.
                    for (int n = 1; n <= windowRight; n++) val += Math.Pow(n, i + k);
                    for (int n = 1; n <= windowLeft; n++) val += Math.Pow(-n, i + k);

                    int idx = i * (polyOrder + 1) + k;
                    JTWJ[idx] = val;
                }
            }

            double[] C = new double[polyOrder + 1];
            // Solving against the unit vector e0 yields the first column of the inverse, which is
            // all that is needed to evaluate the fitted polynomial at offset 0.
            C[0] = 1.0;

            //Solves A*x = b for x
            C = JTWJMat.Solve(MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(C)).AsArray();

            //conv
            double[] coef = new double[windowLeft + windowRight + 1];
            for (int n = -windowLeft; n <= windowRight; n++)
            {
                val = C[0];
                // The weight for offset n is that column's polynomial evaluated at n. Example: one
                // sample each side and polyOrder 1 give JTWJ [[3,0],[0,2]], C = [1/3, 0] and
                // weights 1/3, 1/3, 1/3.
                for (int i = 1; i <= polyOrder; i++) val += C[i] * Math.Pow(n, i);
                coef[n + windowLeft] = val;
            }
            return new Coefficients { WindowLeft = windowLeft, WindowRight = windowRight, Coeffs = new[] {coef} };
        }

        #region Implementation

        private readonly int windowLength;
        private readonly int polyOrder;
        private readonly string mode;
        private readonly Coefficients coeffs;

        public SavitzkyGolay(int windowLength = 3, int polyOrder = 2, string mode = "mirror")
        {
            this.windowLength = windowLength;
            this.polyOrder = polyOrder;
            this.mode = mode;
            // windowLength is used for both sides, so the defaults give a window of 7 samples.
            this.coeffs = ComputeCoefficients(windowLeft: windowLength, windowRight: windowLength, polyOrder: polyOrder);
        }

        public double[] Smooth(double[] data)
        {
            if (mode != "mirror")
            {
                throw new NotImplementedException("Unfortunately other direct modes than \"mirror\" are not implemented yet.");
            }

            // Pads copy the end samples in reverse, repeating the edge value itself: data 1..5
            // with windowLength 3 give leftPad 3,2,1 and rightPad 5,4,3.
            var padSizeMirror = Math.Min(data.Length, windowLength);
            var leftPad = data.SubArray(start: 0, length: padSizeMirror).Reverse().ToArray();
            var rightPad = data.SubArray(start: data.Length - padSizeMirror, length: padSizeMirror).Reverse().ToArray();
            

            return Smooth(data, leftPad, rightPad, coeffs: coeffs);
        }

        //        ^     Edge condition: Left/Right:
        //       p| _______
        // ______/
        double[] Smooth(double[] data, double[] leftPad, double[] rightPad, Coefficients coeffs)
        {
            return Smooth(data, leftPad, rightPad, bias: 0, coeffs: coeffs);
        }

        //        ^       Edge condition:   
        //       p| ___---     |
        // ___----  ^^^        | nr=3       Left: edge condition, Right: bias
        //       
        //     nl=3
        double[] Smooth(double[] data, double[] leftPad, double[] rightPad, int bias, Coefficients coeffs)
        {
            int nl = coeffs.WindowLeft; // left window
            int nr = coeffs.WindowRight; // right window
            if (bias < 0 || bias > nl || bias > nr) throw new ArgumentException("bias < 0 or bias > nr or bias > nl");

            int n = data.Length; // amount data points
            if (n == 0) return data;

            // Buffer layout is nl left-pad slots, the n samples, then nr right-pad slots; unfilled
            // slots stay 0.
            var padded = new double[n + nl + nr];

            //copy left pad
            int pad = nl - leftPad.Length;  //left window padding?
            // A short left pad is right-aligned against the data, leaving zeros at the far left; a
            // long one contributes only its last nl entries.
            if (pad >= 0) //if padding fits into window
            {
                for (int i = 0; i < leftPad.Length; i++) //insert edge condition into off bounds window
                {
                    padded[pad + i] = leftPad[i];
                }
            }
            else
            {
                for (int i = 0; i < nl; i++)
                {
                    padded[i] = leftPad[i - pad];
                }
            }


            //copy data
            for (int i = 0; i < n; i++)
            {
                padded[i + nl] = data[i];
            }


            //copy right pad
            pad = nr - rightPad.Length;
            // The right pad starts right after the data; when it is longer than nr only its first
            // nr entries are kept.
            if (pad >= 0)
            {
                for (int i = 0; i < rightPad.Length; i++)
                {
                    padded[i + n + nl] = rightPad[i];
                }
            }
            else
            {
                for (int i = 0; i < nr; i++)
                {
                    padded[i + n + nl] = rightPad[i];
                }
            }

            //Do main loop

            double[] smoothed = new double[n];

            //Varying coefficients for the prefic (using a clamp)
            for (int i = bias; i > 0; i--)
            {
                var c = coeffs.Coeffs[coeffs.Coeffs.Length - i];

                int idx = nl + bias - i;
                double s = 0;
                for (int j = -nl + i; j <= nr; j++)
                {
                    s += padded[idx + j] * c[nl - i + j];
                }

                smoothed[idx - nl] = s;
            }
            //Use fixed coefficients in the middle of the array
            var c0 = coeffs.Coeffs[0];
            // With bias 0 this visits padded indices nl to nl + n - 1, i.e. every data sample,
            // each with a full window inside the buffer.
            for (int i = nl + bias; i < padded.Length - nr - bias; i++)
            {
                double s = 0;
                for (int j = -nl; j <= nr; j++)
                {
                    s += padded[i + j] * c0[nl + j];
                }

                smoothed[i - nl] = s;
            }
            
            //Varying coefficients for the suffic (using a clamp)
            for (int i = 1; i <= bias; i++)
            {
                var c = coeffs.Coeffs[i];
                int idx = padded.Length - nr - bias + (i - 1);
                double s = 0;
                for (int j = -nl; j <= nr - i; j++)
                {
                    s += padded[idx + j] * c[nl + j];
                }

                smoothed[idx - nl] = s;
            }

            return smoothed;
        }
        
        #endregion
    }
}
