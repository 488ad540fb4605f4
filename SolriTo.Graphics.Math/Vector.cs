using System;

namespace SolriTo.Graphics.Math {
  /// <summary>
  /// Vector Representation
  /// </summary>
  public class Vector : ICloneable {
    /// <summary>
    /// Vector is a mutable reference type. Operators return new instances, but Set, Normalize and
    /// the Length setter change this instance and every holder of it.
    /// </summary>
    private float m_x;
    private float m_y;
    private float m_z;

    /// <summary>
    /// Default constructor
    /// </summary>
    public Vector() {
    }

    /// <summary>
    /// Constructor with coordinates
    /// </summary>
    public Vector( float x, float y, float z ) {
      m_x = x;
      m_y = y;
      m_z = z;
    }

    /// <summary>
    /// Constructor by copying other vector
    /// </summary>
    /// <param name="v">Vector to copy</param>
    public Vector( Vector v ) {
      m_x = v.X;
      m_y = v.Y;
      m_z = v.Z;
    }

    /// <summary>
    /// Vector X Coordinate
    /// </summary>
    public float X {
      get { return m_x; }
      set { m_x = value; }
    }

    /// <summary>
    /// Vector Y Coordinate
    /// </summary>
    public float Y {
      get { return m_y; }
      set { m_y = value; }
    }

    /// <summary>
    /// Vector Z Coordinate
    /// </summary>
    public float Z {
      get { return m_z; }
      set { m_z = value; }
    }

    /// <summary>
    /// Length of Vector
    /// </summary>
    public float Length {
      get { return (float)System.Math.Sqrt( this.SquaredLength ); }

      set {
        // Rescales to the requested length. Example: (3,4,0) set to 10 gives factor 2 and (6,8,0).
        // A zero vector gives NaN.
        float f = value / this.Length;
        this.m_x *= f;
        this.m_y *= f;
        this.m_z *= f;
      }
    }

    /// <summary>
    /// Squared length of vector.
    /// </summary>
    public float SquaredLength {
      get { return m_x * m_x + m_y * m_y + m_z * m_z; }
    }

    /// <summary>
    /// Set to vector
    /// </summary>
    public void Set( Vector v ) {
      m_x = v.m_x;
      m_y = v.m_y;
      m_z = v.m_z;
    }

    /// <summary>
    /// Set to coordinates
    /// </summary>
    public void Set( float x, float y, float z ) {
      m_x = x;
      m_y = y;
      m_z = z;
    }

    /// <summary>
    /// Calculate dot product
    /// 
    /// x.y = X.X * Y.X + X.Y * Y.Y + X.Z * Y.Z
    /// </summary>
    /// <param name="v">Vector on right hand side</param>
    public float Dot( Vector v ) {
      return m_x * v.m_x + m_y * v.m_y + m_z * v.m_z;
    }

    /// <summary>
    /// Calculate cross 
    /// 
    /// x~y = new Vector( X.Y * Y.Z - Y.Y * X.Z, Y.X * X.Z - X.X * Y.Z, X.X * Y.Y - Y.X * X.Y )
    /// </summary>
    /// <param name="v">Vector on right hand side</param>
    public Vector Cross( Vector v ) {
      // Right-handed: (1,0,0) % (0,1,0) gives (0,0,1).
      return new Vector( m_y * v.m_z - v.m_y * m_z, m_z * v.m_x - v.m_z * m_x, m_x * v.m_y - v.m_x * m_y );
    }

    /// <summary>
    /// Normalize the vector
    /// </summary>
    public Vector Normalize() {
      // Changes this vector and returns it for chaining; a zero vector gives NaN components.
      float len = this.Length;

      this.m_x /= len;
      this.m_y /= len;
      this.m_z /= len;

      return this;
    }

    /// <summary>
    /// Get a normalized copy of this vector
    /// </summary>
    public Vector Normalized() {
      // Copy first so the original stays unchanged.
      return ( new Vector( this ) ).Normalize( );
    }

    /// <summary>
    /// Checks if two vectors are the same.
    /// </summary>
    /// <param name="o">Vector 2</param>
    public override bool Equals( object o ) {
      // Exact componentwise comparison with no tolerance; a non-Vector argument becomes null and
      // compares unequal.
      return ( this == ( o as Vector ) );
    }

    /// <summary>
    /// Hash code of the coordinates, the same for equal vectors
    /// </summary>
    public override int GetHashCode() {
      return m_x.GetHashCode( ) ^ ( m_y.GetHashCode( ) << 10 ) ^ ( m_z.GetHashCode( ) << 20 );
    }

    /// <summary>
    /// Debug version of vector (display only)
    /// </summary>
    /// <returns>String version</returns>
    public override string ToString() {
      return "(" + m_x + "," + m_y + "," + m_z + ")";
    }

    #region ICloneable members
    /// <summary>
    /// Clone itself
    /// </summary>
    /// <returns>New combination of this type</returns>
    public object Clone() {
      // Copies the three floats, so the clone is independent.
      return this.MemberwiseClone( );
    }
    #endregion


    #region Operators
    /// <summary>
    /// Add a vector
    /// </summary>
    public static Vector operator +( Vector v, float f ) {
      // Adds the scalar to every component.
      return new Vector( v.m_x + f, v.m_y + f, v.m_z + f );
    }

    /// <summary>
    /// Add a vector
    /// </summary>
    public static Vector operator +( Vector v1, Vector v2 ) {
      return new Vector( v1.m_x + v2.m_x, v1.m_y + v2.m_y, v1.m_z + v2.m_z );
    }

    /// <summary>
    /// Subtract a vector
    /// </summary>
    public static Vector operator -( Vector v, float f ) {
      return new Vector( v.m_x - f, v.m_y - f, v.m_z - f );
    }

    /// <summary>
    /// Subtract a vector
    /// </summary>
    public static Vector operator -( Vector v1, Vector v2 ) {
      return new Vector( v1.m_x - v2.m_x, v1.m_y - v2.m_y, v1.m_z - v2.m_z );
    }

    /// <summary>
    /// Negate a vector
    /// </summary>
    public static Vector operator -( Vector v ) {
      return new Vector( -v.m_x, -v.m_y, -v.m_z );
    }

    /// <summary>
    /// Multiply two vectors together
    /// </summary>
    public static Vector operator *( Vector v1, Vector v2 ) {
      // Componentwise product; dot and cross are ^ and %.
      return new Vector( v1.m_x * v2.m_x, v1.m_y * v2.m_y, v1.m_z * v2.m_z );
    }

    /// <summary>
    /// Divide two vector components
    /// </summary>
    public static Vector operator /( Vector v1, Vector v2 ) {
      return new Vector( v1.m_x / v2.m_x, v1.m_y / v2.m_y, v1.m_z / v2.m_z );
    }

    /// <summary>
    /// Scale a vector
    /// </summary>
    public static Vector operator *( Vector v, float s ) {
      return new Vector( v.m_x * s, v.m_y * s, v.m_z * s );
    }

    /// <summary>
    /// Scale a vector
    /// </summary>
    public static Vector operator *( float s, Vector v ) {
      return new Vector( v.m_x * s, v.m_y * s, v.m_z * s );
    }

    /// <summary>
    /// Divide a vector by a float scalar
    /// </summary>
    public static Vector operator /( Vector v, float s ) {
      return new Vector( v.m_x / s, v.m_y / s, v.m_z / s );
    }

    /// <summary>
    /// Is One Vector equal to another?
    /// </summary>
    public static bool operator ==( Vector v1, Vector v2 ) {
      // Cast to object so the null checks do not call this operator again.
      object o1 = v1;
      object o2 = v2;
      if ( o1 == null || o2 == null )
        return ( o1 == o2 );
      return ( ( v1.m_x == v2.m_x ) && ( v1.m_y == v2.m_y ) && ( v1.m_z == v2.m_z ) );
    }

    /// <summary>
    /// Is One Vector equal to another?
    /// </summary>
    public static bool operator !=( Vector v1, Vector v2 ) {
      return !( v1 == v2 );
    }

    /// <summary>
    /// Dot product
    /// </summary>
    public static float operator ^( Vector v1, Vector v2 ) {
      // In C# ^ binds more loosely than + and * and even ==, so dot products need parentheses, as
      // in Intersection.
      return v1.Dot( v2 );
    }

    /// <summary>
    /// Cross product
    /// </summary>
    public static Vector operator %( Vector v1, Vector v2 ) {
      return v1.Cross( v2 );
    }
    #endregion
  }
}
