// Stand-in for UnityEngine.Matrix4x4 (Unity 4 API): 4x4 transform matrices (mRowColumn fields, column vectors).
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Only part of Unity's Matrix4x4. Unity also has an indexer, MultiplyPoint, transpose,
    /// GetColumn and GetRow, zero, Ortho, Perspective and the == and != operators, and none of them
    /// are defined here, so code that uses them will not compile against this stub.
    /// </summary>
    public struct Matrix4x4
    {
        public float m00;
        public float m10;
        public float m20;
        public float m30;
        public float m01;
        public float m11;
        public float m21;
        public float m31;
        public float m02;
        public float m12;
        public float m22;
        public float m32;
        public float m03;
        public float m13;
        public float m23;
        public float m33;

        public static Matrix4x4 identity
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                m.m00 = 1f;
                m.m11 = 1f;
                m.m22 = 1f;
                m.m33 = 1f;
                return m;
            }
        }

        public static Matrix4x4 Scale(Vector3 v)
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = v.x;
            m.m11 = v.y;
            m.m22 = v.z;
            m.m33 = 1f;
            return m;
        }

        // Scales by s, then rotates by q, then moves by pos.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z;
            float xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
            float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;

            Matrix4x4 m = new Matrix4x4();
            m.m00 = (1f - 2f * (yy + zz)) * s.x;
            m.m10 = 2f * (xy + wz) * s.x;
            m.m20 = 2f * (xz - wy) * s.x;

            m.m01 = 2f * (xy - wz) * s.y;
            m.m11 = (1f - 2f * (xx + zz)) * s.y;
            m.m21 = 2f * (yz + wx) * s.y;

            m.m02 = 2f * (xz + wy) * s.z;
            m.m12 = 2f * (yz - wx) * s.z;
            m.m22 = (1f - 2f * (xx + yy)) * s.z;

            m.m03 = pos.x;
            m.m13 = pos.y;
            m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }

        // The inverse matrix; the zero matrix when this one cannot be inverted, as in Unity.
        public Matrix4x4 inverse
        {
            get
            {
                // Gauss-Jordan elimination with partial pivoting, in double precision.
                double[,] a = ToArray();
                double[,] b = new double[4, 4];
                for (int i = 0; i < 4; i++)
                {
                    b[i, i] = 1.0;
                }
                for (int col = 0; col < 4; col++)
                {
                    int pivot = col;
                    for (int row = col + 1; row < 4; row++)
                    {
                        if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col]))
                        {
                            pivot = row;
                        }
                    }
                    if (Math.Abs(a[pivot, col]) < 1e-30)
                    {
                        return new Matrix4x4();
                    }
                    if (pivot != col)
                    {
                        SwapRows(a, pivot, col);
                        SwapRows(b, pivot, col);
                    }
                    double scale = 1.0 / a[col, col];
                    for (int k = 0; k < 4; k++)
                    {
                        a[col, k] *= scale;
                        b[col, k] *= scale;
                    }
                    for (int row = 0; row < 4; row++)
                    {
                        if (row == col)
                        {
                            continue;
                        }
                        double factor = a[row, col];
                        if (factor == 0.0)
                        {
                            continue;
                        }
                        for (int k = 0; k < 4; k++)
                        {
                            a[row, k] -= factor * a[col, k];
                            b[row, k] -= factor * b[col, k];
                        }
                    }
                }
                return FromArray(b);
            }
        }

        // Transforms a point by an affine matrix (the bottom row is ignored).
        public Vector3 MultiplyPoint3x4(Vector3 v)
        {
            return new Vector3(
                m00 * v.x + m01 * v.y + m02 * v.z + m03,
                m10 * v.x + m11 * v.y + m12 * v.z + m13,
                m20 * v.x + m21 * v.y + m22 * v.z + m23);
        }

        // Transforms a direction: no translation.
        public Vector3 MultiplyVector(Vector3 v)
        {
            return new Vector3(
                m00 * v.x + m01 * v.y + m02 * v.z,
                m10 * v.x + m11 * v.y + m12 * v.z,
                m20 * v.x + m21 * v.y + m22 * v.z);
        }

        // lhs * rhs applies rhs first, then lhs.
        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            double[,] a = lhs.ToArray();
            double[,] b = rhs.ToArray();
            double[,] c = new double[4, 4];
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    double sum = 0.0;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += a[row, k] * b[k, col];
                    }
                    c[row, col] = sum;
                }
            }
            return FromArray(c);
        }

        private double[,] ToArray()
        {
            return new double[,]
            {
                { m00, m01, m02, m03 },
                { m10, m11, m12, m13 },
                { m20, m21, m22, m23 },
                { m30, m31, m32, m33 },
            };
        }

        private static Matrix4x4 FromArray(double[,] a)
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = (float)a[0, 0];
            m.m01 = (float)a[0, 1];
            m.m02 = (float)a[0, 2];
            m.m03 = (float)a[0, 3];
            m.m10 = (float)a[1, 0];
            m.m11 = (float)a[1, 1];
            m.m12 = (float)a[1, 2];
            m.m13 = (float)a[1, 3];
            m.m20 = (float)a[2, 0];
            m.m21 = (float)a[2, 1];
            m.m22 = (float)a[2, 2];
            m.m23 = (float)a[2, 3];
            m.m30 = (float)a[3, 0];
            m.m31 = (float)a[3, 1];
            m.m32 = (float)a[3, 2];
            m.m33 = (float)a[3, 3];
            return m;
        }

        private static void SwapRows(double[,] a, int i, int j)
        {
            for (int k = 0; k < 4; k++)
            {
                double t = a[i, k];
                a[i, k] = a[j, k];
                a[j, k] = t;
            }
        }

        // Four rows of four numbers, as Unity prints a matrix.
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "{0:F5}\t{1:F5}\t{2:F5}\t{3:F5}\n{4:F5}\t{5:F5}\t{6:F5}\t{7:F5}\n{8:F5}\t{9:F5}\t{10:F5}\t{11:F5}\n{12:F5}\t{13:F5}\t{14:F5}\t{15:F5}\n",
                m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33);
        }
    }
}
