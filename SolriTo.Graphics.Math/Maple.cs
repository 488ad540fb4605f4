/*
 * Holds the arithmetic behind Matrix: products of a 4x4 matrix with a point, a direction or
 * another matrix, plus determinants and inverses, each written out entry by entry over Matrix's
 * internal m_ij fields. Matrix picks the 3x4 forms when its bottom row is 0,0,0,1 and the 4x4
 * forms otherwise. Every method only reads its inputs and writes into a new Matrix or Vector, so
 * inputs are left unchanged. Vectors are treated as column vectors multiplied on the right.
 */
using System;

namespace SolriTo.Graphics.Math {
  /// <summary>
  /// I'm calling this type Maple, its just an internal type that
  /// makes the Matrix type much neater to use, since a matrix type
  /// will contain a lot of math, so it needs to be less confusing with
  /// implementation.
  /// </summary>
  internal class Maple {
    #region Multiplication functions
    /// <summary>
    /// Multiply 4x4 matrix by 4x1 vector to get 3x1 with translation on x=1
    /// </summary>
    /// <param name="m">4x4 Matrix</param>
    /// <param name="v">3x1 Vector</param>
    /// <returns>4x1 Vector</returns>
    public static Vector Multiply44Vector( Matrix m, Vector v ) {
      // The vector is treated as (x, y, z, 1), so the fourth column adds translation; the fourth
      // row is never read, so there is no perspective divide. Example: Translation3d(5, 0, 0) maps
      // (1, 2, 3) to (6, 2, 3).
      return new Vector( m.m_11 * v.X + m.m_12 * v.Y + m.m_13 * v.Z + m.m_14,
                         m.m_21 * v.X + m.m_22 * v.Y + m.m_23 * v.Z + m.m_24,
                         m.m_31 * v.X + m.m_32 * v.Y + m.m_33 * v.Z + m.m_34 );
    }

    /// <summary>
    /// Multiply 4x4 matrix by 4x1 vector to get 3x1 with no translation on x=0
    /// </summary>
    /// <param name="m">Matrix</param>
    /// <param name="v">Vector</param>
    /// <returns>Vector</returns>
    public static Vector Multiply44VectorZero( Matrix m, Vector v ) {
      // Here the vector is treated as (x, y, z, 0). Only the upper-left 3x3 block is used, so
      // directions and normals are rotated and scaled but not moved; the same translation leaves
      // (1, 2, 3) unchanged.
      return new Vector( m.m_11 * v.X + m.m_12 * v.Y + m.m_13 * v.Z,
                         m.m_21 * v.X + m.m_22 * v.Y + m.m_23 * v.Z,
                         m.m_31 * v.X + m.m_32 * v.Y + m.m_33 * v.Z );
    }

    /// <summary>
    /// Multiply two 4x4 matrices
    /// </summary>
    /// <param name="m1">Matrix</param>
    /// <param name="m2">Matrix</param>
    /// <returns>Matrix</returns>
    public static Matrix Multiply44( Matrix m1, Matrix m2 ) {
      // The result goes into a fresh matrix, so m1 and m2 may be the same object without
      // corrupting the sums below.
      Matrix m = new Matrix( );

      // Entry ij is row i of m1 dotted with column j of m2. With column vectors, (m1 * m2) applied
      // to a point applies m2 first, so Translation3d * Scale3d scales and then translates.
      m.m_11 = m1.m_11 * m2.m_11 + m1.m_12 * m2.m_21 + m1.m_13 * m2.m_31 + m1.m_14 * m2.m_41;
      m.m_12 = m1.m_11 * m2.m_12 + m1.m_12 * m2.m_22 + m1.m_13 * m2.m_32 + m1.m_14 * m2.m_42;
      m.m_13 = m1.m_11 * m2.m_13 + m1.m_12 * m2.m_23 + m1.m_13 * m2.m_33 + m1.m_14 * m2.m_43;
      m.m_14 = m1.m_11 * m2.m_14 + m1.m_12 * m2.m_24 + m1.m_13 * m2.m_34 + m1.m_14 * m2.m_44;

      m.m_21 = m1.m_21 * m2.m_11 + m1.m_22 * m2.m_21 + m1.m_23 * m2.m_31 + m1.m_24 * m2.m_41;
      m.m_22 = m1.m_21 * m2.m_12 + m1.m_22 * m2.m_22 + m1.m_23 * m2.m_32 + m1.m_24 * m2.m_42;
      m.m_23 = m1.m_21 * m2.m_13 + m1.m_22 * m2.m_23 + m1.m_23 * m2.m_33 + m1.m_24 * m2.m_43;
      m.m_24 = m1.m_21 * m2.m_14 + m1.m_22 * m2.m_24 + m1.m_23 * m2.m_34 + m1.m_24 * m2.m_44;

      m.m_31 = m1.m_31 * m2.m_11 + m1.m_32 * m2.m_21 + m1.m_33 * m2.m_31 + m1.m_34 * m2.m_41;
      m.m_32 = m1.m_31 * m2.m_12 + m1.m_32 * m2.m_22 + m1.m_33 * m2.m_32 + m1.m_34 * m2.m_42;
      m.m_33 = m1.m_31 * m2.m_13 + m1.m_32 * m2.m_23 + m1.m_33 * m2.m_33 + m1.m_34 * m2.m_43;
      m.m_34 = m1.m_31 * m2.m_14 + m1.m_32 * m2.m_24 + m1.m_33 * m2.m_34 + m1.m_34 * m2.m_44;

      m.m_41 = m1.m_41 * m2.m_11 + m1.m_42 * m2.m_21 + m1.m_43 * m2.m_31 + m1.m_44 * m2.m_41;
      m.m_42 = m1.m_41 * m2.m_12 + m1.m_42 * m2.m_22 + m1.m_43 * m2.m_32 + m1.m_44 * m2.m_42;
      m.m_43 = m1.m_41 * m2.m_13 + m1.m_42 * m2.m_23 + m1.m_43 * m2.m_33 + m1.m_44 * m2.m_43;
      m.m_44 = m1.m_41 * m2.m_14 + m1.m_42 * m2.m_24 + m1.m_43 * m2.m_34 + m1.m_44 * m2.m_44;

      return m;
    }
    #endregion

    #region Determinant
    /// <summary>
    /// Determinant 3x4
    /// </summary>
    /// <param name="m">Matrix</param>
    /// <returns>Determinant</returns>
    public static float Determinant34( Matrix m ) {
      // Only the upper-left 3x3 block is read. For a matrix whose bottom row is 0,0,0,1, expanding
      // along that row shows this equals the full 4x4 determinant.
      return m.m_11 * m.m_22 * m.m_33 - m.m_11 * m.m_32 * m.m_23 -
             m.m_21 * m.m_12 * m.m_33 + m.m_21 * m.m_32 * m.m_13 +
             m.m_31 * m.m_12 * m.m_23 - m.m_31 * m.m_22 * m.m_13;
    }

    /// <summary>
    /// Determinant 4x4
    /// </summary>
    /// <param name="m">Matrix</param>
    /// <returns>Determinant</returns>
    public static float Determinant44( Matrix m ) {
      // The 24 terms of the 4x4 determinant are split by their first-column entry. These pairwise
      // products feed the twelve terms containing m_11 or m_21, which are summed in d.
      float a1 = m.m_11 * m.m_22;
      float b1 = m.m_33 * m.m_44;
      float c1 = m.m_34 * m.m_43;
      float d1 = m.m_11 * m.m_32;
      float e1 = m.m_23 * m.m_44;
      float f1 = m.m_24 * m.m_43;
      float g1 = m.m_11 * m.m_42;
      float h1 = m.m_23 * m.m_34;
      float i1 = m.m_24 * m.m_33;
      float j1 = m.m_21 * m.m_12;
      float k1 = m.m_21 * m.m_32; 
      float l1 = m.m_13 * m.m_44;
      float n1 = m.m_14 * m.m_43;
      float o1 = m.m_21 * m.m_42;
      float p1 = m.m_13 * m.m_34;
      float q1 = m.m_14 * m.m_33;

      float d = a1 * b1 - a1 * c1 - d1 * e1 + d1 * f1 + g1 * h1 - g1 * i1 -
                j1 * b1 + j1 * c1 + k1 * l1 - k1 * n1 - o1 * p1 + o1 * q1;

      // Second half: the twelve terms containing m_31 or m_41, reusing e1, f1, h1, i1, l1, n1, p1
      // and q1 from above.
      float a2 = m.m_31 * m.m_12;
      float b2 = m.m_31 * m.m_22; 
      float c2 = m.m_31 * m.m_42;
      float d2 = m.m_13 * m.m_24;
      float e2 = m.m_14 * m.m_23;
      float f2 = m.m_41 * m.m_12;
      float g2 = m.m_41 * m.m_22;
      float h2 = m.m_41 * m.m_32;

      float det = a2 * e1 - a2 * f1 - b2 * l1 + b2 * n1 + c2 * d2 -
                  c2 * e2 - f2 * h1 + f2 * i1 + g2 * p1 - g2 * q1 -
                  h2 * d2 + h2 * e2;

      return d + det;
    }
    #endregion

    #region Invert
    /// <summary>
    /// Invert 3x4 (no translation)
    /// </summary>
    /// <param name="m">Matrix to invert</param>
    /// <returns>Inverted matrix</returns>
    public static Matrix Invert34( Matrix m ) {
      // Pairwise products of the first two columns, shared by the denominator and the third row of
      // the result.
      float a = m.m_11 * m.m_22;
      float b = m.m_11 * m.m_32;
      float c = m.m_21 * m.m_12;
      float d = m.m_21 * m.m_32;
      float e = m.m_31 * m.m_12;
      float f = m.m_31 * m.m_22;

      // The sum in parentheses is the negated 3x3 determinant, so det holds -1/D, and the sign
      // flips in the entries below cancel this. A zero determinant gives an infinite det and
      // infinite or NaN entries rather than an exception.
      float det = 1 / ( -a * m.m_33 + b * m.m_23 + c * m.m_33 - d * m.m_13 - e * m.m_23 + f * m.m_13 );

      float g = m.m_32 * m.m_13;
      float h = m.m_12 * m.m_23;
      float i = m.m_22 * m.m_13;
      float j = m.m_31 * m.m_13;
      float k = m.m_11 * m.m_23;
      float l = m.m_21 * m.m_13;
      float n = m.m_11 * m.m_24;
      float o = m.m_21 * m.m_14;
      float p = m.m_31 * m.m_14;

      Matrix t = new Matrix( );

      // The first three columns are the inverse of the 3x3 block. m_41 to m_44 of the input are
      // never read, so the input's bottom row is assumed to be 0,0,0,1.
      t.m_11 = ( -m.m_22 * m.m_33 + m.m_32 * m.m_23 ) * det;
      t.m_12 = -( -m.m_12 * m.m_33 + g ) * det;
      t.m_13 = -( h - i ) * det;
      // The fourth column holds the translation part of the inverse, built from the input's m_14,
      // m_24 and m_34 combined with the 3x3 entries.
      t.m_14 = ( h * m.m_34 - m.m_12 * m.m_24 * m.m_33 - i * m.m_34 + m.m_22 * m.m_14 * m.m_33 + g * m.m_24 - m.m_32 * m.m_14 * m.m_23 ) * det;
      t.m_21 = ( m.m_21 * m.m_33 - m.m_31 * m.m_23 ) * det;
      t.m_22 = -( m.m_11 * m.m_33 - j ) * det;
      t.m_23 = ( k - l ) * det;
      t.m_24 = ( -k * m.m_34 + n * m.m_33 + l * m.m_34 - o * m.m_33 - j * m.m_24 + p * m.m_23 ) * det;
      t.m_31 = -( d - f ) * det;
      t.m_32 = ( b - e ) * det;
      t.m_33 = -( a - c ) * det;
      t.m_34 = -( -a * m.m_34 + n * m.m_32 + c * m.m_34 - o * m.m_32 - e * m.m_24 + p * m.m_22 ) * det;
      // The bottom row is written as 0,0,0,1 so the result still reports IsTransformation, and
      // Matrix.Invert on it takes this same path again.
      t.m_41 = 0.0f;
      t.m_42 = 0.0f;
      t.m_43 = 0.0f;
      t.m_44 = 1.0f;
      
      return t;
    }

    /// <summary>
    /// Invert 4x4
    /// </summary>
    /// <param name="m">Matrix to invert</param>
    /// <returns>Inverted matrix</returns>
    public static Matrix Invert44( Matrix m ) {
      // This is the general case for matrices without a 0,0,0,1 bottom row. It starts from the
      // same pairwise products as Determinant44.
      float a = m.m_11 * m.m_22;
      float b = m.m_33 * m.m_44;
      float c = m.m_34 * m.m_43;
      float d = m.m_11 * m.m_32;
      float e = m.m_23 * m.m_44;
      float f = m.m_24 * m.m_43;
      float g = m.m_11 * m.m_42;
      float h = m.m_23 * m.m_34;
      float i = m.m_24 * m.m_33;
      float j = m.m_21 * m.m_12;
      float k = m.m_21 * m.m_32;
      float l = m.m_13 * m.m_44;
      float n = m.m_14 * m.m_43;
      float o = m.m_21 * m.m_42;
      float p = m.m_13 * m.m_34;
      float q = m.m_14 * m.m_33;

      // det1 and det2 are the two halves of Determinant44 with every sign flipped, so det below
      // holds -1/D. As in Invert34, a singular input yields infinite or NaN entries.
      float det1 = -a * b + a * c + d * e - d * f - g * h + g * i + j * b - j * c - k * l + k * n + o * p - o * q;

      float r = m.m_31 * m.m_12;
      float s = m.m_31 * m.m_22;
      float t = m.m_31 * m.m_42;
      float u = m.m_13 * m.m_24;
      float v = m.m_14 * m.m_23;
      float w = m.m_41 * m.m_12;
      float x = m.m_41 * m.m_22;
      float y = m.m_41 * m.m_32;

      float det2 = -r * e + r * f + s * l - s * n - t * u + t * v + w * h - w * i - x * p + x * q + y * u - y * v;

      float det = 1 / ( det1 + det2 );

      // More pairwise products, each shared among several of the sixteen cofactor expressions
      // below.
      float z = m.m_32 * m.m_13;
      float aa = m.m_14 * m.m_32;
      float ab = m.m_13 * m.m_42;
      float ac = m.m_14 * m.m_42;
      float ad = m.m_12 * m.m_23;
      float ae = m.m_12 * m.m_24;
      float af = m.m_22 * m.m_13;
      float ag = m.m_14 * m.m_22;
      float ah = m.m_21 * m.m_33;
      float ai = m.m_21 * m.m_34;
      float aj = m.m_31 * m.m_23;
      float ak = m.m_31 * m.m_24;
      float al = m.m_41 * m.m_24;
      float am = m.m_11 * m.m_33;
      float an = m.m_11 * m.m_34;
      float ao = m.m_31 * m.m_13;
      float ap = m.m_31 * m.m_14;
      float aq = m.m_41 * m.m_13;
      float ar = m.m_41 * m.m_14;
      float at = m.m_11 * m.m_23;
      float au = m.m_11 * m.m_24;
      float av = m.m_21 * m.m_13;
      float aw = m.m_21 * m.m_14;

      Matrix ax = new Matrix( );

      // Each entry is a 3x3 cofactor scaled by det, laid out as the transposed adjugate: ax.m_11
      // uses rows and columns 2 to 4, while ax.m_12 drops row 2 and column 1. A leading minus on
      // an entry combines the cofactor sign with the negated determinant.
      ax.m_11 = ( -m.m_22 * m.m_33 * m.m_44 + m.m_22 * m.m_34 * m.m_43 +
              m.m_32 * m.m_23 * m.m_44 - m.m_32 * m.m_24 * m.m_43 -
              m.m_42 * m.m_23 * m.m_34 + m.m_42 * m.m_24 * m.m_33 ) * det;
      
      ax.m_12 = -( -m.m_12 * m.m_33 * m.m_44 + m.m_12 * m.m_34 * m.m_43 + z * m.m_44 -
                 aa * m.m_43 - ab * m.m_34 + ac * m.m_33 ) * det;

      ax.m_13 = -( ad * m.m_44 - ae * m.m_43 - af * m.m_44 + ag * m.m_43 +
                 ab * m.m_24 - ac * m.m_23 ) * det;

      ax.m_14 = ( ad * m.m_34 - ae * m.m_33 - af * m.m_34 + ag * m.m_33 +
                z * m.m_24 - aa * m.m_23 ) * det;

      ax.m_21 = ( ah * m.m_44 - ai * m.m_43 - aj * m.m_44 + ak * m.m_43 +
                m.m_41 * m.m_23 * m.m_34 - al * m.m_33 ) * det;

      ax.m_22 = -( am * m.m_44 - an * m.m_43 - ao * m.m_44 + ap * m.m_43 +
                aq * m.m_34 - ar * m.m_33 ) * det;

      ax.m_23 = ( at * m.m_44 - au * m.m_43 - av * m.m_44 + aw * m.m_43 +
                aq * m.m_24 - ar * m.m_23 ) * det;

      ax.m_24 = ( -at * m.m_34 + au * m.m_33 + av * m.m_34 - aw * m.m_33 -
                ao * m.m_24 + ap * m.m_23 ) * det;

      ax.m_31 = -( k * m.m_44 - ai * m.m_42 - s * m.m_44 + ak * m.m_42 +
                x * m.m_34 - al * m.m_32 ) * det;

      ax.m_32 = ( d * m.m_44 - an * m.m_42 - r * m.m_44 + ap * m.m_42 +
                w * m.m_34 - ar * m.m_32 ) * det;

      ax.m_33 = -( a * m.m_44 - au * m.m_42 - j * m.m_44 + aw * m.m_42 +
                w * m.m_24 - ar * m.m_22 ) * det;

      ax.m_34 = -( -a * m.m_34 + au * m.m_32 + j * m.m_34 - aw * m.m_32 -
                r * m.m_24 + ap * m.m_22 ) * det;

      ax.m_41 = ( k * m.m_43 - ah * m.m_42 - s * m.m_43 + aj * m.m_42 +
                x * m.m_33 - y * m.m_23 ) * det;

      ax.m_42 = -( d * m.m_43 - am * m.m_42 - r * m.m_43 + ao * m.m_42 +
                w * m.m_33 - y * m.m_13 ) * det;

      ax.m_43 = ( a * m.m_43 - at * m.m_42 - j * m.m_43 + av * m.m_42 +
                w * m.m_23 - x * m.m_13 ) * det;

      // The corner entry is the cofactor of m_44, the same 3x3 block that Determinant34 reads,
      // again scaled by det.
      ax.m_44 = ( -a * m.m_33 + d * m.m_23 + j * m.m_33 - k * m.m_13 -
                r * m.m_23 + s * m.m_13 ) * det;

      return ax;
    }
    #endregion
  }
}
