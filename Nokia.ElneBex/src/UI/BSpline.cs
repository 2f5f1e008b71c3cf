/*
 * Builds and evaluates uniform cubic B-spline curves over doubles, PointF or Point3D.
 * KnotsToControlPoints solves a linear system through InvertMatrix for control points of a curve
 * that passes through the knots with zero slope at both ends. CalcCoefficients turns control
 * points into one cubic per segment, and EvaluateSpline picks a segment from the integer part of t
 * and evaluates it at the fraction. Chaining them for n knots gives n + 2 control points and n - 1
 * segments, so t = k lands on knot k for k below n - 1, and the last knot is approached as t nears
 * n - 1. The PointF and Point3D overloads run the double version per axis.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Media.Media3D;

namespace Nokia.ElneBex.UI
{
    public class BSpline
    {
        /// <summary>
        /// Caps the knot count at 200, which keeps the dense (n + 2) by (n + 2) system at most 202
        /// by 202 before the cubic-time inversion.
        /// </summary>
        public const int MAX_KNOT_COUNT_TO_CONVERT = 200;

        private BSpline()
        {
        }

        /// <summary>
        /// Evaluate the cubic spline at the given parameter
        /// </summary>
        public static double EvaluateSpline(double t, double[,] coeff)
        {
            // GetUpperBound(0) is the last segment index, so with three segments t is clamped into
            // [0, 2.999999]; staying just below the end keeps (int)t from indexing past the array.
            int lastSegment = coeff.GetUpperBound(0);

            if (t < 0.0)
            {
                t = 0.0;
            }
            if (t >= lastSegment + 1.0)
            {
                t = lastSegment + 0.999999;
            }

            // The integer part picks the segment and the remainder is the local parameter: t =
            // 1.25 evaluates segment 1 at 0.25, with coefficients stored highest power first.
            int segment = (int)t;
            t -= segment;

            double value = t * t * t * coeff[segment, 0]
                         + t * t * coeff[segment, 1]
                         + t * coeff[segment, 2]
                         + coeff[segment, 3];
            return (value);
        }

        /// <summary>
        /// Same clamping and segment choice as the double version, with one shared t applied to the
        /// X and Y coefficients; the result is narrowed to float.
        /// </summary>
        public static PointF EvaluateSpline(double t, PointF[,] coeff)
        {
            int lastSegment = coeff.GetUpperBound(0);

            if (t < 0.0)
            {
                t = 0.0;
            }
            if (t >= lastSegment + 1.0)
            {
                t = lastSegment + 0.999999;
            }

            int segment = (int)t;
            t -= segment;

            double x = t * t * t * coeff[segment, 0].X
                     + t * t * coeff[segment, 1].X
                     + t * coeff[segment, 2].X
                     + coeff[segment, 3].X;
            double y = t * t * t * coeff[segment, 0].Y
                     + t * t * coeff[segment, 1].Y
                     + t * coeff[segment, 2].Y
                     + coeff[segment, 3].Y;
            return (new PointF((float)x, (float)y));
        }

        public static Point3D EvaluateSpline(double t, Point3D[,] coeff)
        {
            int lastSegment = coeff.GetUpperBound(0);

            if (t < 0.0)
            {
                t = 0.0;
            }
            if (t >= lastSegment + 1)
            {
                t = lastSegment + 0.999999;
            }

            int segment = (int)t;
            t -= segment;

            double x = t * t * t * coeff[segment, 0].X
                     + t * t * coeff[segment, 1].X
                     + t * coeff[segment, 2].X
                     + coeff[segment, 3].X;
            double y = t * t * t * coeff[segment, 0].Y
                     + t * t * coeff[segment, 1].Y
                     + t * coeff[segment, 2].Y
                     + coeff[segment, 3].Y;
            double z = t * t * t * coeff[segment, 0].Z
                     + t * t * coeff[segment, 1].Z
                     + t * coeff[segment, 2].Z
                     + coeff[segment, 3].Z;
            return (new Point3D(x, y, z));
        }

        /// <summary>
        /// Calculate the cubic coefficients for each segment of the spline
        /// </summary>
        public static double[,] CalcCoefficients(double[] controlPoints)
        {
            // n control points give n - 3 segments, each built from four consecutive points; fewer
            // than three points make the allocation size negative, and the allocation throws.
            double[,] coeff = new double[controlPoints.Length - 3, 4];
            double p0 = 0.0;
            double p1 = 0.0;
            double p2 = 0.0;

            for (int i = 3; i < controlPoints.Length; i++)
            {
                double p3 = controlPoints[i];

                // The window p0..p2 is seeded from the first three points once and then slid
                // forward at the end of each pass, so segment i - 3 uses points i - 3 through i.
                if (i == 3)
                {
                    p0 = controlPoints[0];
                    p1 = controlPoints[1];
                    p2 = controlPoints[2];
                }

                // These rows are the uniform cubic B-spline basis, divided by 6 below. Example:
                // points 0, 0, 0, 6 give c0 = 6 and c1 = c2 = c3 = 0, so the segment is t cubed,
                // going from 0 at t = 0 to 1 at t = 1.
                double c0 = -1.0 * p0 + 3.0 * p1 - 3.0 * p2 + 1.0 * p3;
                double c1 = 3.0 * p0 + -6.0 * p1 + 3.0 * p2 + 0.0 * p3;
                double c2 = -3.0 * p0 + 0.0 * p1 + 3.0 * p2 + 0.0 * p3;
                double c3 = 1.0 * p0 + 4.0 * p1 + 1.0 * p2 + 0.0 * p3;

                coeff[i - 3, 0] = (float)(c0 / 6.0);
                coeff[i - 3, 1] = (float)(c1 / 6.0);
                coeff[i - 3, 2] = (float)(c2 / 6.0);
                coeff[i - 3, 3] = (float)(c3 / 6.0);

                p0 = p1;
                p1 = p2;
                p2 = p3;
            }

            return (coeff);
        }

        public static PointF[,] CalcCoefficients(PointF[] controlPoints)
        {
            PointF[,] coeff = new PointF[controlPoints.Length - 3, 4];
            double[] xs = new double[controlPoints.Length];
            double[] ys = new double[controlPoints.Length];

            for (int i = 0; i < controlPoints.Length; i++)
            {
                xs[i] = controlPoints[i].X;
                ys[i] = controlPoints[i].Y;
            }

            // Each axis is solved on its own, and both arrays have n - 3 rows, so the X row count
            // also bounds the Y copy.
            double[,] xCoeff = CalcCoefficients(xs);
            double[,] yCoeff = CalcCoefficients(ys);

            for (int segment = 0; segment < xCoeff.GetLength(0); segment++)
            {
                for (int k = 0; k < 4; k++)
                {
                    coeff[segment, k].X = (float)xCoeff[segment, k];
                    coeff[segment, k].Y = (float)yCoeff[segment, k];
                }
            }

            return (coeff);
        }

        public static Point3D[,] CalcCoefficients(Point3D[] controlPoints)
        {
            Point3D[,] coeff = new Point3D[controlPoints.Length - 3, 4];
            double[] xs = new double[controlPoints.Length];
            double[] ys = new double[controlPoints.Length];
            double[] zs = new double[controlPoints.Length];

            for (int i = 0; i < controlPoints.Length; i++)
            {
                xs[i] = controlPoints[i].X;
                ys[i] = controlPoints[i].Y;
                zs[i] = controlPoints[i].Z;
            }

            double[,] xCoeff = CalcCoefficients(xs);
            double[,] yCoeff = CalcCoefficients(ys);
            double[,] zCoeff = CalcCoefficients(zs);

            for (int segment = 0; segment < xCoeff.GetLength(0); segment++)
            {
                for (int k = 0; k < 4; k++)
                {
                    coeff[segment, k].X = xCoeff[segment, k];
                    coeff[segment, k].Y = yCoeff[segment, k];
                    coeff[segment, k].Z = zCoeff[segment, k];
                }
            }

            return (coeff);
        }

        /// <summary>
        /// Calculate the control points of a spline passing through the given knots
        /// </summary>
        public static double[] KnotsToControlPoints(double[] knots)
        {
            if (knots.Length > MAX_KNOT_COUNT_TO_CONVERT)
            {
                throw new BSpline.SplineException("Too many control points");
            }

            // The unknowns are the n + 2 control points, fixed by n interpolation equations and
            // two end conditions; for 3 knots the matrix is 5 by 5.
            int rows = knots.Length + 2;
            int cols = knots.Length + 2;
            double[,] matrix = new double[rows, cols];

            // Column i states that the curve at a segment start, (P[i-1] + 4 P[i] + P[i+1]) / 6,
            // equals knot i - 1; the equations sit in columns, which is why the product below uses
            // the inverse transposed.
            for (int i = 1; i <= knots.Length; i++)
            {
                matrix[i - 1, i] = 1.0 / 6.0;
                matrix[i, i] = 2.0 / 3.0;
                matrix[i + 1, i] = 1.0 / 6.0;
            }

            // The first and last columns require P[0] = P[2] and P[n-1] = P[n+1], which makes the
            // end slope, (P[2] - P[0]) / 2 at the start and the matching difference at the end,
            // zero; the factor n / 2 only scales those equations.
            matrix[0, 0] = -(double)knots.Length / 2.0;
            matrix[1, 0] = 0.0;
            matrix[2, 0] = knots.Length / 2.0;
            matrix[rows - 3, cols - 1] = -(double)knots.Length / 2.0;
            matrix[rows - 2, cols - 1] = 0.0;
            matrix[rows - 1, cols - 1] = knots.Length / 2.0;

            double[,] inverse = InvertMatrix(matrix);
            int count = inverse.GetLength(0);
            double[] controlPoints = new double[count];

            // Multiplies the transposed inverse by a right-hand side that is 0 in the two end rows
            // and knot row - 1 elsewhere. Example: knots all equal to c give every control point
            // c, since (c + 4c + c) / 6 = c and both end conditions hold.
            for (int col = 0; col < count; col++)
            {
                controlPoints[col] = 0.0;
                for (int row = 0; row < count; row++)
                {
                    double knot = 0.0;
                    if (row > 0 && row < count - 1)
                    {
                        knot = knots[row - 1];
                    }
                    controlPoints[col] += inverse[row, col] * knot;
                }
            }

            return (controlPoints);
        }

        public static PointF[] KnotsToControlPoints(PointF[] knots)
        {
            double[] xs = new double[knots.Length];
            double[] ys = new double[knots.Length];

            for (int i = 0; i < knots.Length; i++)
            {
                xs[i] = knots[i].X;
                ys[i] = knots[i].Y;
            }

            // Each coordinate gets its own full matrix inversion, and each can throw
            // SplineException on its own.
            double[] xPoints = KnotsToControlPoints(xs);
            double[] yPoints = KnotsToControlPoints(ys);
            PointF[] points = new PointF[xPoints.Length];

            for (int i = 0; i < xPoints.Length; i++)
            {
                points[i].X = (float)xPoints[i];
                points[i].Y = (float)yPoints[i];
            }

            return (points);
        }

        public static Point3D[] KnotsToControlPoints(Point3D[] knots)
        {
            double[] xs = new double[knots.Length];
            double[] ys = new double[knots.Length];
            double[] zs = new double[knots.Length];

            for (int i = 0; i < knots.Length; i++)
            {
                xs[i] = knots[i].X;
                ys[i] = knots[i].Y;
                zs[i] = knots[i].Z;
            }

            double[] xPoints = KnotsToControlPoints(xs);
            double[] yPoints = KnotsToControlPoints(ys);
            double[] zPoints = KnotsToControlPoints(zs);
            Point3D[] points = new Point3D[xPoints.Length];

            for (int i = 0; i < xPoints.Length; i++)
            {
                points[i].X = xPoints[i];
                points[i].Y = yPoints[i];
                points[i].Z = zPoints[i];
            }

            return (points);
        }

        /// <summary>
        /// Invert the matrix by column operations. The given matrix is modified.
        /// </summary>
        protected static double[,] InvertMatrix(double[,] matrix)
        {
            // Assumes a square matrix, since the identity loop uses the column count to index
            // rows.
            int cols = matrix.GetLength(1);
            int rows = matrix.GetLength(0);
            Dictionary<int, int> usedRows = new Dictionary<int, int>();
            // Entries whose magnitude is at or below 1e-200 count as zero, both when choosing
            // pivots and when deciding which columns to clear.
            double epsilon = 1e-200;

            Trace.WriteLine("InvertMatrix");

            double[,] inverse = new double[rows, cols];
            for (int i = 0; i < matrix.GetLength(1); i++)
            {
                inverse[i, i] = 1.0;
            }

            // For each column, the first unused row with a nonzero entry becomes its pivot. Every
            // other column is then combined with this one so that its entry in the pivot row
            // becomes zero. The identity copy gets the same operations, so it accumulates their
            // product.
            for (int col = 0; col < cols; col++)
            {
                int pivotRow = -1;
                for (int row = 0; row < rows; row++)
                {
                    if (!usedRows.ContainsKey(row) && Math.Abs(matrix[row, col]) > epsilon)
                    {
                        usedRows.Add(row, row);
                        pivotRow = row;
                        break;
                    }
                }

                // No usable row is left for this column, so the matrix is treated as singular.
                if (pivotRow < 0)
                {
                    throw new BSpline.SplineException("Cannot find a pivot column. Matrix cannot be inverted.");
                }

                for (int other = 0; other < cols; other++)
                {
                    if (other != col && Math.Abs(matrix[pivotRow, other]) > epsilon)
                    {
                        double otherValue = matrix[pivotRow, other];
                        double pivotValue = matrix[pivotRow, col];
                        // Cancels without division: with o = 1 and p = 2, the new column is -1
                        // times 1 times the pivot column plus 2 times the other, so the pivot row
                        // gets -2 + 2 = 0; the sign flips when the two entries differ in sign.
                        double sign = otherValue * pivotValue >= 0.0 ? -1.0 : 1.0;
                        otherValue = Math.Abs(otherValue);
                        pivotValue = Math.Abs(pivotValue);

                        for (int row = 0; row < rows; row++)
                        {
                            matrix[row, other] = sign * otherValue * matrix[row, col] + pivotValue * matrix[row, other];
                            inverse[row, other] = sign * otherValue * inverse[row, col] + pivotValue * inverse[row, other];
                        }
                    }
                }
            }

            // Elimination leaves columns scaled by products of pivot magnitudes, and dividing by
            // the diagonal entry normalizes them, which relies on each column's remaining nonzero
            // sitting on the diagonal. For [[2,1],[1,1]] the steps give [[1,-1],[-1,2]].
            for (int col = 0; col < cols; col++)
            {
                double scale = 1.0 / matrix[col, col];
                for (int row = 0; row < rows; row++)
                {
                    matrix[row, col] *= scale;
                    inverse[row, col] *= scale;
                }
            }

            return (inverse);
        }

        /// <summary>
        /// Thrown when there are too many knots and when a column has no usable pivot.
        /// </summary>
        public class SplineException : Exception
        {
            public SplineException(string str)
                : base(str)
            {
            }
        }
    }
}
