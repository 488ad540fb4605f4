/*
 * Ball moves a sphere and finds the earliest contact on its path within one step against animated
 * triangle meshes, static triangle meshes, single triangles and spheres. Each test method takes
 * the caller's bestTime, bestNormal and bestPoint by ref. It overwrites them and returns true only
 * when it finds a contact earlier than the current bestTime. Chaining several tests over the same
 * three variables therefore leaves the earliest contact overall. Times are fractions of the step's
 * displacement, so valid values lie between 0 and 1.
 */
using System;
using SolriTo.Graphics.Math;
using SolriTo.Graphics.Modeling;

namespace SolriTo.PinballEngine
{
	public class Ball
	{
		private Model m_model				= null;
		private Vector m_position			= new Vector();
		/// <summary>
		/// Used both to inflate obstacles, so the centre can be tested as a point, and to place the
		/// contact point one radius from the centre.
		/// </summary>
		private float m_radius				= 1.0f;
		private Vector m_velocity			= new Vector();

		public Ball()
		{
		}

		public Model Model
		{
			get{ return this.m_model; }
			set{ this.m_model = value; }
		}

		public Vector Position
		{
			get{ return this.m_position; }
			set{ this.m_position = value; }
		}

		public float Radius
		{
			get{ return this.m_radius; }
			set{ this.m_radius = value; }
		}

		public Vector Velocity
		{
			get{ return this.m_velocity; }
			set{ this.m_velocity = value; }
		}

		/// <summary>
		/// For each triangle, the vertex positions stored in TransformedPosition are treated as the
		/// start of the step and the positions given by the current bone transforms as the end. A
		/// binary search finds when the moving centre meets the moving, inflated triangle.
		/// </summary>
		public bool CollideWithAnimatedMesh( Mesh mesh, float frameTime, ref float bestTime, ref Vector bestNormal, ref Vector bestPoint )
		{
			bool result = false;
			// Displacement over the whole step, so a result t of 0.5 means halfway through the
			// step.
			Vector frameVelocity = this.m_velocity * frameTime;

			for( int i = 0; i < mesh.Indices.Length; i += 3 )
			{
				int index1 = mesh.Indices[i];
				int index2 = mesh.Indices[i + 1];
				int index3 = mesh.Indices[i + 2];

				Vector t1 = mesh.Vertices[index1].TransformedPosition;
				Vector t2 = mesh.Vertices[index2].TransformedPosition;
				Vector t3 = mesh.Vertices[index3].TransformedPosition;

				Vector v1 = mesh.Model.GetBoneTransform( mesh.Vertices[index1].BoneIndex ) * mesh.Vertices[index1].Position;
				Vector v2 = mesh.Model.GetBoneTransform( mesh.Vertices[index2].BoneIndex ) * mesh.Vertices[index2].Position;
				Vector v3 = mesh.Model.GetBoneTransform( mesh.Vertices[index3].BoneIndex ) * mesh.Vertices[index3].Position;

				Vector tnormal = ((t2-t1)%(t3-t1)).Normalize();
				Vector normal = ((v2-v1)%(v3-v1)).Normalize();

				// Shifting both triangles outward by the radius along their face normals turns the
				// sphere test into a point test against the shifted face.
				t1 += tnormal*m_radius;
				t2 += tnormal*m_radius;
				t3 += tnormal*m_radius;

				v1 += normal*m_radius;
				v2 += normal*m_radius;
				v3 += normal*m_radius;

				// Per-vertex motion over the step, so at time t a vertex sits at t1 + n1*t.
				Vector n1 = (v1-t1);
				Vector n2 = (v2-t2);
				Vector n3 = (v3-t3);

				float t = Intersection.BinarySearchCollisionTime( this.m_position, frameVelocity, 0, 1, t1, t2, t3, n1, n2, n3 );
				// An infinite time is how the search reports no hit in the [0,1] range.
				if( t == float.NegativeInfinity || t == float.PositiveInfinity )
					continue;

				Vector ps = this.m_position + frameVelocity*t;
				Vector p1 = t1 + n1*t;
				Vector p2 = t2 + n2*t;
				Vector p3 = t3 + n3*t;

				Vector pn = ((p2-p1)%(p3-p1)).Normalize();
				// If the centre is outside the face at that time, the three edges are tested with
				// the radius instead, and the smallest finite time wins; for example t12 = 0.4,
				// t23 = infinity and t13 = 0.7 give t = 0.4.
				if( !Intersection.IsPointOnTriangle( ps, p1, p2, p3, pn ) )
				{
					float t12 = Intersection.BinarySearchEdgeCollisionTime( this.m_position, frameVelocity, this.m_radius, 0, 1, t1, t2, n1, n2 );
					float t23 = Intersection.BinarySearchEdgeCollisionTime( this.m_position, frameVelocity, this.m_radius, 0, 1, t2, t3, n2, n3 );
					float t13 = Intersection.BinarySearchEdgeCollisionTime( this.m_position, frameVelocity, this.m_radius, 0, 1, t1, t3, n1, n3 );

					t = float.PositiveInfinity;
					if( !float.IsInfinity( t12 ) && t12 < t ) t = t12;
					if( !float.IsInfinity( t23 ) && t23 < t ) t = t23;
					if( !float.IsInfinity( t13 ) && t13 < t ) t = t13;

					if( float.IsInfinity( t ) )
						continue;

					p1 = t1 + n1*t;
					p2 = t2 + n2*t;
					p3 = t3 + n3*t;
					ps = this.m_position + frameVelocity*t;
					pn = ((p2-p1)%(p3-p1)).Normalize();
				}

				if( t < bestTime )
				{
					bestTime = t;
					bestNormal = pn;
					// The contact point lies one radius back from the centre along the face normal
					// at that time.
					bestPoint = ps - pn*m_radius;
					result = true;
				}
			}
			return result;
		}

		public bool CollideWithStaticMesh( Mesh mesh, float frameTime, ref float bestTime, ref Vector bestNormal, ref Vector bestPoint )
		{
			bool result = false;
			Vector frameVelocity = this.m_velocity * frameTime;

			for( int i = 0; i < mesh.Indices.Length; i += 3 )
			{
				Vector t1 = mesh.Vertices[mesh.Indices[i]].TransformedPosition;
				Vector t2 = mesh.Vertices[mesh.Indices[i + 1]].TransformedPosition;
				Vector t3 = mesh.Vertices[mesh.Indices[i + 2]].TransformedPosition;
				// TransformedNormals holds one normal per triangle, so triangle i/3 uses index
				// i/3.
				Vector normal = mesh.TransformedNormals[i/3];

				// Each call sees the bestTime left by earlier triangles, so the |= result is true
				// if any triangle lowered it.
				result |= this.CollideWithStaticTriangle( t1, t2, t3, normal, frameVelocity, ref bestTime, ref bestNormal, ref bestPoint );
			}
			return result;
		}

		public bool CollideWithStaticTriangle( Vector t1, Vector t2, Vector t3, Vector normal, Vector frameVelocity, ref float bestTime, ref Vector bestNormal, ref Vector bestPoint )
		{
			// Distance from the centre to the plane along -normal; a negative value means the ball
			// is behind the face, and the face is ignored.
			float t = Intersection.IntersectRayAndPlane( m_position, -normal, normal, t1 );
			if( t < 0.0f )
				return false;

			Vector n = -normal;

			// The same distance from the end-of-step position, to catch a ball that reaches the
			// plane during the step.
			float t0 = Intersection.IntersectRayAndPlane( m_position+frameVelocity, n, normal, t1 );

			if( t <= m_radius || t0 <= m_radius )
			{
				Vector p = null;
				if( t <= m_radius )
					p = m_position + n/normal.Length*t;
				else
				{
					// Otherwise the sphere's leading point pc is traced along the velocity to the
					// plane; a negative tc means it is moving away.
					Vector pc = m_position - normal*m_radius;
					float tc = Intersection.IntersectRayAndPlane( pc, frameVelocity.Normalized(), normal, t1 );
					if( tc < 0 )
						return false;
					p = pc + frameVelocity.Normalized()*tc;
				}
			
				Vector projP = new Vector(p);

				// if the projected point is not on the triangle, find the closest point on the triangle's contour
				if( !Intersection.IsPointOnTriangle( p, t1, t2, t3, normal ) )
					projP = Intersection.ClosestPointOnTriangle( p, t1, t2, t3 );

				// A ray from the contact point back along -velocity to the sphere at its start
				// gives how far the ball travels before touching. For example, t_off 3 over a
				// frame displacement of length 12 gives scale 0.25.
				Vector newN = -frameVelocity;
				float t_off = Intersection.IntersectRayAndSphere( projP, newN.Normalized(), this.m_position, this.m_radius );
				float scale = t_off/frameVelocity.Length;

				if( scale >= 0 && scale <= 1 )
				{
					if( scale < bestTime )
					{
						bestTime = scale;
						bestNormal = normal;
						bestPoint = projP;
						return true;
					}
				}
			}

			return false;
		}

		public bool CollideWithSphere( Vector center, float radius, float frameTime, ref float bestTime, ref Vector bestNormal, ref Vector bestPoint )
		{
			float frameDistance = m_velocity.Length*frameTime;
			// The ray is tested against the obstacle inflated by both radii. The distance along
			// the unit velocity divided by the frame distance gives a fraction; for example 5 /
			// (200 * 0.05) = 0.5.
			float outputTime = Intersection.IntersectRayAndSphere( this.m_position, m_velocity.Normalized(), center, radius + this.m_radius );
			float unitTime = outputTime/frameDistance;
			// A zero frame distance gives an infinite or NaN unitTime, and both fail this test;
			// the bounds 0 and 1 themselves are excluded.
			if( !Single.IsInfinity( unitTime ) && unitTime > 0 && unitTime < 1 )
			{
				if( unitTime < bestTime )
				{
					bestTime = unitTime;
					// The normal points from the obstacle centre to the ball centre at contact,
					// and the contact point lies on the obstacle's surface.
					bestNormal = (this.m_position + m_velocity.Normalized()*outputTime - center).Normalized();
					bestPoint = center + bestNormal*radius;
					return true;
				}
			}
			return false;
		}
	}
}
