using System;

namespace SolriTo.Graphics.Math {

  /// <summary>
  /// Axis-aligned Bouding Box
  /// </summary>
  public class BoundingBox {
    /// <summary>
    /// Min corner of the bounding box
    /// </summary>
    private Vector m_min = new Vector( );

    /// <summary>
    /// Max corner of the bounding box
    /// </summary>
    private Vector m_max = new Vector( );

    /// <summary>
    /// Default constructor
    /// </summary>
    public BoundingBox() {
      // Starts as an empty box with min above max on every axis, so IsValid is false and the first
      // Adjust sets both corners to that point.
      m_min.Set( float.MaxValue, float.MaxValue, float.MaxValue );
      m_max.Set( float.MinValue, float.MinValue, float.MinValue );
    }

    /// <summary>
    /// Another constructor
    /// </summary>
    public BoundingBox( Vector min, Vector max ) {
      // No ordering check here: a min above max on any axis gives a box whose IsValid is false.
      m_min.Set( min );
      m_max.Set( max );
    }

    /// <summary>
    /// Another constructor
    /// </summary>
    public BoundingBox( Vector min, float width, float height, float depth ) {
      m_min.Set( min );
      // A negative width, height or depth puts max below min on that axis, so IsValid becomes
      // false.
      m_max.Set( min.X + width, min.Y + height, min.Z + depth );
    }

    /// <summary>
    /// Min corner
    /// </summary>
    public Vector Min { get { return m_min; } }

    /// <summary>
    /// Max corner
    /// </summary>
    public Vector Max { get { return m_max; } }

    /// <summary>
    /// Center of the bounding box
    /// </summary>
    public Vector Center { get { return ( m_max + m_min ) / 2; } }

    /// <summary>
    /// Width of the box (X)
    /// </summary>
    public float Width { get { return m_max.X - m_min.X; } }

    /// <summary>
    /// Height of the box (Y)
    /// </summary>
    public float Height { get { return m_max.Y - m_min.Y; } }

    /// <summary>
    /// Depth of the box (Z)
    /// </summary>
    public float Depth { get { return m_max.Z - m_min.Z; } }

    /// <summary>
    /// Is it a valid bounding box?
    /// </summary>
    public bool IsValid { get { return ( m_min.X <= m_max.X && m_min.Y <= m_max.Y && m_min.Z <= m_max.Z ); } }

    /// <summary>
    /// Grows the box by the specified amount
    /// </summary>
    /// <param name="amount">Amount</param>
    public void Grow( float amount ) {
      m_min -= amount;
      m_max += amount;
    }

    /// <summary>
    /// Is a point inside the box?
    /// </summary>
    /// <param name="pt">Vector</param>
    /// <returns>True if inside</returns>
    public bool IsPointInside( Vector pt ) {
      // Bounds are inclusive, so points lying on a face count as inside. An empty default box
      // contains no finite point.
      return ( pt.X <= m_max.X && pt.X >= m_min.X &&
               pt.Y <= m_max.Y && pt.Y >= m_min.Y &&
               pt.Z <= m_max.Z && pt.Z >= m_min.Z );
    }

    /// <summary>
    /// Is a box fully inside the box?
    /// </summary>
    /// <param name="box">Box</param>
    /// <returns>True if fully inside</returns>
    public bool IsBoxInside( BoundingBox box ) {
      // An axis-aligned box spans every point between its corners, so testing just the two extreme
      // corners is enough.
      return ( IsPointInside( box.m_min ) && IsPointInside( box.m_max ) );
    }

    /// <summary>
    /// Extends the box for the specified values
    /// </summary>
    public void Adjust( float x, float y, float z ) {
      // Each check is a separate if, not else-if, because on the empty default box the first point
      // must replace both min and max.
      if ( x < m_min.X ) m_min.X = x;
      if ( x > m_max.X ) m_max.X = x;
      if ( y < m_min.Y ) m_min.Y = y;
      if ( y > m_max.Y ) m_max.Y = y;
      if ( z < m_min.Z ) m_min.Z = z;
      if ( z > m_max.Z ) m_max.Z = z;
    }

    /// <summary>
    /// Extends the box for the specified vector
    /// </summary>
    public void Adjust( Vector pt ) {
      Adjust( pt.X, pt.Y, pt.Z );
    }

    /// <summary>
    /// Extends the box for the specified box
    /// </summary>
    public void Adjust( BoundingBox box ) {
      // Adjusting by a default-constructed box feeds float.MaxValue and float.MinValue in as
      // points, which stretches this box to the float limits.
      Adjust( box.m_min );
      Adjust( box.m_max );
    }

    /// <summary>
    /// Do two boxes intersect each other?
    /// </summary>
    /// <param name="box">Box</param>
    /// <returns>True if there's an intersection</returns>
    public bool Intersect( BoundingBox box ) {
      // Per-axis overlap test: the boxes are disjoint only if they are separated on some axis.
      // Touching faces count as intersecting.
      return ( !( box.m_min.X > m_max.X ) &&
               !( box.m_min.Y > m_max.Y ) &&
               !( box.m_min.Z > m_max.Z ) &&
               !( box.m_max.X < m_min.X ) &&
               !( box.m_max.Y < m_min.Y ) &&
               ( box.m_max.Z >= m_min.Z ) );
    }

    /// <summary>
    /// Get a transformed bounding box (with transformation applied)
    /// </summary>
    /// <param name="m">Transformation</param>
    public BoundingBox Transformed( Matrix m ) {
      // Begins empty so the first transformed corner sets both min and max.
      BoundingBox box = new BoundingBox( );
      
      // All eight corners are needed because a rotation can make any corner the extreme on any
      // axis. The result is axis-aligned again and can be larger than the tight bound of the
      // rotated contents.
      box.Adjust( m.Transform( new Vector( m_min.X, m_min.Y, m_min.Z ) ) );
      box.Adjust( m.Transform( new Vector( m_min.X, m_min.Y, m_max.Z ) ) );
      box.Adjust( m.Transform( new Vector( m_min.X, m_max.Y, m_min.Z ) ) );
      box.Adjust( m.Transform( new Vector( m_min.X, m_max.Y, m_max.Z ) ) );
      box.Adjust( m.Transform( new Vector( m_max.X, m_min.Y, m_min.Z ) ) );
      box.Adjust( m.Transform( new Vector( m_max.X, m_min.Y, m_max.Z ) ) );
      box.Adjust( m.Transform( new Vector( m_max.X, m_max.Y, m_min.Z ) ) );
      box.Adjust( m.Transform( new Vector( m_max.X, m_max.Y, m_max.Z ) ) );

      return box;
    }
  }
}
