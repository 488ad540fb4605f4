using System;

namespace SolriTo.Graphics.Math {
  /// <summary>
  /// Collection of intersections
  /// </summary>
  public class Intersection {

    /// <summary>
    /// Binary search iteration count
    /// </summary>
    const int BINARY_SEARCH_ITERATIONS = 20;

    /// <summary>
    /// Private constructor
    /// </summary>
    private Intersection() {
    }

    /// <summary>
    /// Intersect a plane with a ray and get t
    /// </summary>
    /// <param name="origin">Ray origin</param>
    /// <param name="direction">Ray direction</param>
    /// <param name="normal">Planse normal</param>
    /// <param name="point">Point on the plane</param>
    /// <returns>Value of t along the ray</returns>
    public static float IntersectRayAndPlane( Vector origin, Vector direction, Vector normal, Vector point ) {
      // Plane equation is normal·x + d = 0, so d is chosen to make the given point satisfy it.
      float d = -( normal ^ point );
      // Signed distance of the origin from the plane, scaled by the length of normal.
      float distfromorigin = ( normal ^ origin ) + d;
      // Zero when the ray runs parallel to the plane; float division then gives infinity or NaN
      // rather than throwing.
      float denominator = normal ^ direction;
      // Example: normal (0,1,0), point (0,2,0), origin (0,0,0), direction (0,1,0) gives d = -2,
      // distance -2, denominator 1, t = 2.
      return -( distfromorigin / denominator );
    }

    /// <summary>
    /// Sphere/Ray intersection
    /// </summary>
    /// <param name="origin">Ray origin</param>
    /// <param name="direction">Ray direction</param>
    /// <param name="center">Center of the Sphere</param>
    /// <param name="radius">Radius of the Sphere</param>    
    /// <returns>Value of t along the ray</returns>
    public static float IntersectRayAndSphere( Vector origin, Vector direction, Vector center, float radius ) {
      // The quadratic below takes direction·direction as 1, so direction is expected to be unit
      // length.
      Vector m = origin - center;
      float b = m ^ direction;
      float c = ( m ^ m ) - radius * radius;
      // Example: origin (0,0,-5), direction (0,0,1), center at zero, radius 1 gives b = -5, c =
      // 24, discriminant 1, t = 4.
      float discriminant = b * b - c;
      // A zero discriminant (tangent ray) counts as a miss. The nearer root is returned and is
      // negative when the sphere is behind the origin.
      if ( discriminant > 0 )
        return -b - (float)System.Math.Sqrt( discriminant );
      // NegativeInfinity signals no intersection.
      return float.NegativeInfinity;
    }

    /// <summary>
    /// Get the closest point on a line
    /// </summary>
    /// <param name="pt">Original point</param>
    /// <param name="l1">Point on line 1</param>
    /// <param name="l2">Point on line 2</param>
    /// <returns>Closest point on line</returns>
    public static Vector ClosestPointOnLine( Vector pt, Vector l1, Vector l2 ) {
      Vector c = pt - l1;
      // Normalize changes the temporary from l2 - l1, not l1 or l2. A zero-length segment gives
      // NaN.
      Vector v = ( l2 - l1 ).Normalize( );
      float d = ( l2 - l1 ).Length;
      // Projection of pt along the segment, clamped to its two ends below. Example: l1 (0,0,0), l2
      // (4,0,0), pt (2,3,0) gives t = 2 and (2,0,0).
      float t = v ^ c;

      if ( t < 0 )
        return l1;

      if ( t > d )
        return l2;

      return ( l1 + ( v * t ) );
    }

    /// <summary>
    /// Get closest point on a triangle
    /// </summary>
    /// <param name="point">Point</param>
    /// <param name="p1">Vertex 1</param>
    /// <param name="p2">Vertex 2</param>
    /// <param name="p3">Vertex 3</param>
    /// <returns>Closest point</returns>
    public static Vector ClosestPointOnTriangle( Vector point, Vector p1, Vector p2, Vector p3 ) {
      //It's an estimate
      //Find closest point on each edge
      //Do edge tests to find which is closest from there
      Vector c1 = ClosestPointOnLine( point, p1, p2 );
      Vector c2 = ClosestPointOnLine( point, p2, p3 );
      Vector c3 = ClosestPointOnLine( point, p3, p1 );

      // Squared lengths give the same ordering without square roots. The result always lies on an
      // edge, never inside the triangle.
      float m1 = ( point - c1 ).SquaredLength;
      float m2 = ( point - c2 ).SquaredLength;
      float m3 = ( point - c3 ).SquaredLength;

      if ( m1 < m2 && m1 < m3 )
        return c1;

      if ( m2 < m1 && m2 < m3 )
        return c2;

      if ( m3 < m1 && m3 < m2 )
        return c3;

      // Ties between the nearest distances fall back to the first edge.
      return c1;
    }

    /// <summary>
    /// Is a point on a triangle
    /// Assume that its in the same 3d plane as the triangle
    /// </summary>
    /// <param name="pt">Point</param>
    /// <param name="t1">Triangle point 1</param>
    /// <param name="t2">Triangle point 2</param>
    /// <param name="t3">Triangle point 3</param>
    /// <returns>True if on triangle</returns>
    public static bool IsPointOnTriangle( Vector pt, Vector t1, Vector t2, Vector t3, Vector normal ) {
      float a1, a2, a3;
      float an = System.Math.Abs( normal.X );
      float bn = System.Math.Abs( normal.Y );
      float cn = System.Math.Abs( normal.Z );

      // Drop the axis with the largest normal component so the 2D projection keeps the most area.
      // Ties go to the last branch (XY).
      if ( an > bn && an > cn ) {
        a1 = ( pt.Z - t1.Z ) * ( t2.Y - t1.Y ) - ( pt.Y - t1.Y ) * ( t2.Z - t1.Z );
        a2 = ( pt.Z - t2.Z ) * ( t3.Y - t2.Y ) - ( pt.Y - t2.Y ) * ( t3.Z - t2.Z );
        a3 = ( pt.Z - t3.Z ) * ( t1.Y - t3.Y ) - ( pt.Y - t3.Y ) * ( t1.Z - t3.Z );
      } else if ( bn > an && bn > cn ) {
        a1 = ( pt.Z - t1.Z ) * ( t2.X - t1.X ) - ( pt.X - t1.X ) * ( t2.Z - t1.Z );
        a2 = ( pt.Z - t2.Z ) * ( t3.X - t2.X ) - ( pt.X - t2.X ) * ( t3.Z - t2.Z );
        a3 = ( pt.Z - t3.Z ) * ( t1.X - t3.X ) - ( pt.X - t3.X ) * ( t1.Z - t3.Z );
      } else {
        a1 = ( pt.Y - t1.Y ) * ( t2.X - t1.X ) - ( pt.X - t1.X ) * ( t2.Y - t1.Y );
        a2 = ( pt.Y - t2.Y ) * ( t3.X - t2.X ) - ( pt.X - t2.X ) * ( t3.Y - t2.Y );
        a3 = ( pt.Y - t3.Y ) * ( t1.X - t3.X ) - ( pt.X - t3.X ) * ( t1.Y - t3.Y );
      }

      // Inside when all three edge cross products share a sign, so either winding works; a zero
      // (point on an edge) counts as inside.
      return ( ( a1 * a2 >= 0 ) && ( a1 * a3 >= 0 ) );
    }

    /// <summary>
    /// Test collision test to perform
    /// </summary>
    /// <param name="p">Point</param>
    /// <param name="v">Velocity vector</param>
    /// <param name="t">Time</param>
    /// <param name="t1">Triangle vertex 1</param>
    /// <param name="t2">Triangle vertex 2</param>
    /// <param name="t3">Triangle vertex 3</param>
    /// <param name="v1">Velocity vector of vertex 1</param>
    /// <param name="v2">Velocity vector of vertex 2</param>
    /// <param name="v3">Velocity vector of vertex 3</param>
    /// <returns>Collision time</returns>
    public static float TestTriangleCollisionTime( Vector p, Vector v, float t, Vector t1, Vector t2, Vector t3, Vector v1, Vector v2, Vector v3 ) {
      Vector np = p + ( v * t ); //New point
      Vector nt1 = t1 + ( v1 * t ); //New triangle
      Vector nt2 = t2 + ( v2 * t );
      Vector nt3 = t3 + ( v3 * t );
      // Winding t1, t2, t3 sets the sign of the normal and of the returned distance. A degenerate
      // triangle gives a zero cross product and NaN.
      Vector normal = ( ( nt2 - nt1 ) % ( nt3 - nt1 ) ).Normalize( );

      //Distance between plane formed from new triangle and new point
      return ( np - nt1 ).Dot( normal );
    }

    /// <summary>
    /// Edge-based collision time
    /// </summary>
    /// <param name="p">Point</param>
    /// <param name="v">Velocity vector</param>
    /// <param name="r">Radius</param>
    /// <param name="t">Time</param>
    /// <param name="t1">Vertex 1</param>
    /// <param name="t2">Vertex 2</param>
    /// <param name="v1">Velocity vector 1</param>
    /// <param name="v2">Velocity vector 2</param>
    /// <returns>Time</returns>
    public static float TestEdgeCollisionTime( Vector p, Vector v, float r, float t, Vector t1, Vector t2, Vector v1, Vector v2 ) {
      Vector np = p + ( v * t ); //New point
      Vector nt1 = t1 + ( v1 * t ); //New triangle
      Vector nt2 = t2 + ( v2 * t );

      // Negative while the point is within r of the edge, zero at contact; the search looks for
      // this sign change.
      return ( ClosestPointOnLine( np, nt1, nt2 ) - np ).SquaredLength - r * r;
    }


    /// <summary>
    /// Binary search collision time
    /// </summary>
    /// <param name="p">Point</param>
    /// <param name="v">Velocity vector</param>
    /// <param name="low">Low</param>
    /// <param name="high">High</param>
    /// <param name="t1">triangle vertex 1</param>
    /// <param name="t2">triangle vertex 2</param>
    /// <param name="t3">triangle vertex 3</param>
    /// <param name="v1">velocity vector 1</param>
    /// <param name="v2">velocity vector 2</param>
    /// <param name="v3">velocity vector 3</param>
    /// <returns>When will they collide?</returns>
    public static float BinarySearchCollisionTime( Vector p, Vector v, float low, float high, Vector t1, Vector t2, Vector t3, Vector v1, Vector v2, Vector v3 ) {
      float testlow, testhigh, time = 0.0f;

      //Check intervals
      testlow = TestTriangleCollisionTime( p, v, 0.0f, t1, t2, t3, v1, v2, v3 );
      // The signs at times 0 and 1 tell whether the point crosses the plane within the step.
      testhigh = TestTriangleCollisionTime( p, v, 1.0f, t1, t2, t3, v1, v2, v3 );

      //return impossible if above (bad time)
      if ( testlow < 0.0f )
        return float.NegativeInfinity;

      //return impossible if they never be on same time plane
      if ( testlow < 0.0f && testhigh < 0.0f )
        return float.NegativeInfinity;

      //return impossible if below the two planes (wrong time)
      if ( testlow > 0.0f && testhigh > 0.0f )
        return float.PositiveInfinity;

      //then perform binary search
      for ( int i = 0; i < BINARY_SEARCH_ITERATIONS; i++ ) {
        // If f(high) and f(time) differ in sign the crossing lies in [time, high], otherwise in
        // [low, time]. 20 halvings of [0,1] leave an interval of about 1e-6.
        time = ( low + high ) / 2.0f;

        if ( TestTriangleCollisionTime( p, v, high, t1, t2, t3, v1, v2, v3 ) * TestTriangleCollisionTime( p, v, time, t1, t2, t3, v1, v2, v3 ) <= 0 )
          low = time;
        else
          high = time;
      }

      //if low is still 0, then they 
      //are colliding within the first deltatick - bad
      if ( low == 0.0 )
        return float.NegativeInfinity;

      //if high is still 1, then they 
      //are not colliding - bad
      if ( high == 1.0 )
        return float.PositiveInfinity;

      //return the time
      return time;
    }


    /// <summary>
    /// Binary search
    /// </summary>
    /// <param name="p">Point</param>
    /// <param name="v">Velocity vector</param>
    /// <param name="r">Radius</param>
    /// <param name="low">Low</param>
    /// <param name="high">High</param>
    /// <param name="t1">Vertex 1 of edge</param>
    /// <param name="t2">Vertex 2 of edge</param>
    /// <param name="v1">Velocity 1 of vertex</param>
    /// <param name="v2">Velocity 2 of vertex</param>
    /// <returns>Time at which collision happens</returns>
    public static float BinarySearchEdgeCollisionTime( Vector p, Vector v, float r, float low, float high, Vector t1, Vector t2, Vector v1, Vector v2 ) {
      // First pass finds a crossing in [low, high]; second pass looks for an earlier one before
      // it.
      float mid = 0.0f;

      for ( int i = 0; i < BINARY_SEARCH_ITERATIONS; i++ ) {
        mid = ( low + high ) / 2.0f;

        if ( TestEdgeCollisionTime( p, v, r, high, t1, t2, v1, v2 ) * TestEdgeCollisionTime( p, v, r, mid, t1, t2, v1, v2 ) <= 0 )
          low = mid;
        else
          high = mid;
      }

      //if low is still 0, then they 
      //are colliding within the first deltatick - bad
      if ( low == 0.0 )
        return float.NegativeInfinity;

      //if high is still 1, then they 
      //are not colliding - bad
      if ( high == 1.0 )
        return float.PositiveInfinity;

      // Kept as the answer if the second pass finds no crossing.
      float oldtime = mid;

      high = mid;
      // Second pass searches [0, first result].
      low = mid = 0.0f;

      for ( int i = 0; i < BINARY_SEARCH_ITERATIONS; i++ ) {
        mid = ( low + high ) / 2.0f;

        if ( TestEdgeCollisionTime( p, v, r, high, t1, t2, v1, v2 ) * TestEdgeCollisionTime( p, v, r, mid, t1, t2, v1, v2 ) <= 0 )
          low = mid;
        else
          high = mid;

        // Recomputed after the update so the returned mid is the center of the final interval.
        mid = ( low + high ) / 2.0f;
      }

      if ( low == 0.0 )
        return oldtime;

      if ( high == 1.0 )
        return oldtime;

      return mid;
    }
  }
}
