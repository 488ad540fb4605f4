using System;

namespace SolriTo.Graphics.Math {
  /// <summary>
  /// 4x4 Matrix
  /// 
  /// M11 M12 M13 M14
  /// M21 M22 M23 M24
  /// M31 M32 M33 M34
  /// M41 M42 M43 M44
  /// </summary>
  public class Matrix : ICloneable {
    /// <summary>
    /// Internal so Maple can read and write the entries without property calls. Row-major: m_14,
    /// m_24 and m_34 hold translation.
    /// </summary>
    internal float m_11;
    internal float m_12;
    internal float m_13;
    internal float m_14;
    internal float m_21;
    internal float m_22;
    internal float m_23;
    internal float m_24;
    internal float m_31;
    internal float m_32;
    internal float m_33;
    internal float m_34;
    internal float m_41;
    internal float m_42;
    internal float m_43;
    internal float m_44;

    /// <summary>
    /// Default constructor
    /// </summary>
    public Matrix() {
    }

    #region Properties
    /// <summary>
    /// M11 component
    /// </summary>
    public float M11 {
      set { this.m_11 = value; }
      get { return this.m_11; }
    }

    /// <summary>
    /// M12 component
    /// </summary>
    public float M12 {
      set { this.m_12 = value; }
      get { return this.m_12; }
    }

    /// <summary>
    /// M13 component
    /// </summary>
    public float M13 {
      set { this.m_13 = value; }
      get { return this.m_13; }
    }

    /// <summary>
    /// M14 component
    /// </summary>
    public float M14 {
      set { this.m_14 = value; }
      get { return this.m_14; }
    }

    /// <summary>
    /// M21 component
    /// </summary>
    public float M21 {
      set { this.m_21 = value; }
      get { return this.m_21; }
    }

    /// <summary>
    /// M22 component
    /// </summary>
    public float M22 {
      set { this.m_22 = value; }
      get { return this.m_22; }
    }

    /// <summary>
    /// M23 component
    /// </summary>
    public float M23 {
      set { this.m_23 = value; }
      get { return this.m_23; }
    }

    /// <summary>
    /// M24 component
    /// </summary>
    public float M24 {
      set { this.m_24 = value; }
      get { return this.m_24; }
    }

    /// <summary>
    /// M31 component
    /// </summary>
    public float M31 {
      set { this.m_31 = value; }
      get { return this.m_31; }
    }

    /// <summary>
    /// M32 component
    /// </summary>
    public float M32 {
      set { this.m_32 = value; }
      get { return this.m_32; }
    }

    /// <summary>
    /// M33 component
    /// </summary>
    public float M33 {
      set { this.m_33 = value; }
      get { return this.m_33; }
    }

    /// <summary>
    /// M34 component
    /// </summary>
    public float M34 {
      set { this.m_34 = value; }
      get { return this.m_34; }
    }

    /// <summary>
    /// M41 component
    /// </summary>
    public float M41 {
      set { this.m_41 = value; }
      get { return this.m_41; }
    }

    /// <summary>
    /// M42 component
    /// </summary>
    public float M42 {
      set { this.m_42 = value; }
      get { return this.m_42; }
    }

    /// <summary>
    /// M43 component
    /// </summary>
    public float M43 {
      set { this.m_43 = value; }
      get { return this.m_43; }
    }

    /// <summary>
    /// M44 component
    /// </summary>
    public float M44 {
      set { this.m_44 = value; }
      get { return this.m_44; }
    }
    #endregion


    #region Matrix misc functions
    /// <summary>
    /// Is this matrix a transformation matrix?
    /// </summary>
    public bool IsTransformation {
      get {
        // Exact float comparison: a bottom row off by rounding takes the full 4x4 paths in
        // Determinant and Invert.
        return ( m_41 == 0.0f && m_42 == 0.0f && m_43 == 0.0f && m_44 == 1.0f );
      }
    }

    /// <summary>
    /// Calculate determinant
    /// </summary>
    public float Determinant {
      get {
        // For an affine matrix the 3x3 determinant equals the 4x4 one and costs far fewer
        // multiplies.
        if ( this.IsTransformation )
          return Maple.Determinant34( this );

        return Maple.Determinant44( this );
      }
    }
    #endregion


    #region Arithmetic functions
    /// <summary>
    /// Get the matrix inversion
    /// </summary>
    /// <returns>Inverse of this matrix</returns>
    public Matrix Invert() {
      // The affine path assumes the 0,0,0,1 bottom row and writes it straight into the result.
      if ( this.IsTransformation )
        return Maple.Invert34( this );

      return Maple.Invert44( this );
    }
    #endregion


    #region Static matrix creators
    /// <summary>
    /// 3d scale
    /// </summary>
    /// <param name="x">x Scale value</param>
    /// <param name="y">y Scale value</param>
    /// <param name="z">z Scale value</param>
    public static Matrix Scale3d( float x, float y, float z ) {
      Matrix m = new Matrix( );

      // The new Matrix starts all zero, so every entry not set here stays zero.
      m.m_11 = x;
      m.m_22 = y;
      m.m_33 = z;
      m.m_44 = 1;

      return m;
    }

    /// <summary>
    /// 3d translation
    /// </summary>
    /// <param name="x">X</param>
    /// <param name="y">Y</param>
    /// <param name="z">Z</param>
    public static Matrix Translation3d( float x, float y, float z ) {
      Matrix m = new Matrix( );

      // Translation sits in the fourth column because vectors are multiplied as columns with w=1.
      m.m_11 = m.m_22 = m.m_33 = m.m_44 = 1;
      m.m_14 = x;
      m.m_24 = y;
      m.m_34 = z;

      return m;
    }

    /// <summary>
    /// 3d rotation
    /// </summary>
    /// <param name="roll">Roll</param>
    /// <param name="pitch">Pitch</param>
    /// <param name="yaw">Yaw</param>
    public static Matrix Rotation3d( float roll, float pitch, float yaw ) {
      Matrix m = new Matrix( );

      // Angles are in radians, since System.Math.Sin and Cos take radians.
      float sy = (float)System.Math.Sin( yaw );
      float cy = (float)System.Math.Cos( yaw );
      float sp = (float)System.Math.Sin( pitch );
      float cp = (float)System.Math.Cos( pitch );
      float sr = (float)System.Math.Sin( roll );
      float cr = (float)System.Math.Cos( roll );

      // Composite yaw(Z) * pitch(Y) * roll(X): roll applies first, yaw last. Example: yaw of pi/2
      // alone maps (1,0,0) to about (0,1,0).
      m.m_11 = cp * cy;
      m.m_21 = cp * sy;
      m.m_31 = -sp;
      m.m_12 = sr * sp * cy + cr * -sy;
      m.m_22 = sr * sp * sy + cr * cy;
      m.m_32 = sr * cp;
      m.m_13 = cr * sp * cy + -sr * -sy;
      m.m_23 = cr * sp * sy + -sr * cy;
      m.m_33 = cr * cp;
      m.m_44 = 1;

      return m;
    }

    /// <summary>
    /// Identity matrix
    /// </summary>
    public static Matrix Identity() {
      Matrix m = new Matrix( );

      m.m_11 = 1;
      m.m_22 = 1;
      m.m_33 = 1;
      m.m_44 = 1;

      return m;
    }
    #endregion


    #region Usefull matrix functions
    /// <summary>
    /// Apply transformation to a vector (w=1 so translation is applied)
    /// </summary>
    public Vector Transform( Vector v ) {
      return Maple.Multiply44Vector( this, v );
    }

    /// <summary>
    /// Applies transformation to a vector (w=0 so no translation is applied)
    /// </summary>
    public Vector TransformW0( Vector v ) {
      return Maple.Multiply44VectorZero( this, v );
    }
    #endregion


    #region ICloneable members
    /// <summary>
    /// Clone itself
    /// </summary>
    /// <returns>New combination of this type</returns>
    public object Clone() {
      // Every field is a float, so the copy shares no state with this matrix.
      return this.MemberwiseClone( );
    }
    #endregion


    #region Operators
    /// <summary>
    /// Multiply two matrices
    /// </summary>
    /// <param name="m1">Matrix</param>
    /// <param name="m2">Matrix</param>
    /// <returns>Matrix</returns>
    public static Matrix operator *( Matrix m1, Matrix m2 ) {
      // Order matters: m1 * m2 applies m2 to a vector first.
      return Maple.Multiply44( m1, m2 );
    }

    /// <summary>
    /// Perform matrix/vector transform operation
    /// </summary>
    public static Vector operator *( Matrix m, Vector v ) {
      // Same as Transform, so the vector is treated as a point with w=1 and translation is
      // applied.
      return m.Transform( v );
    }
    #endregion
  }
}
