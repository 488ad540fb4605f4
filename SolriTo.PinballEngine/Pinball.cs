/*
 * Pinball runs one physics step per Update call, in this order: advance the clock, add gravity to
 * ball velocities, run item pre-updates, resolve collisions, run item post-updates, then copy ball
 * positions into their models. Collisions search an octree built once by Initialize from the
 * table's meshes and items. For each ball they repeatedly move it to its earliest contact within
 * the remaining time and bounce it, either by the item's own response or by a slide-or-bounce
 * rule. Nothing moves until Start resumes the initially paused counter.
 */
using System;
using System.Collections;

using SolriTo.Graphics.Math;
using SolriTo.Graphics.Modeling;
using SolriTo.Graphics.SpatialIndex;

namespace SolriTo.PinballEngine
{
	public class Pinball
	{
		/// <summary>
		/// Because of the post-increment check, a ball can resolve up to 11 contacts in one step.
		/// </summary>
		const int MAX_COLLISION_ITERATION = 10;

		BallCollection m_balls						= new BallCollection();
		PinballItemCollection m_items				= new PinballItemCollection();
		Model m_model								= null;
		Octree m_octree								= new Octree();

		PerformanceCounter m_counter				= new PerformanceCounter();
		float m_timeScaling							= 1.0f;

		/// <summary>
		/// Elapsed time is in seconds, so this is in units per second squared.
		/// </summary>
		Vector m_gravity							= new Vector( 0.0f, -400.0f, 0.0f );
		/// <summary>
		/// Serves both as the speed below which a ball is left still and as the gap kept from a
		/// surface after a hit.
		/// </summary>
		float m_epsilon								= 0.002f;
		/// <summary>
		/// A speed along the normal below this counts as sliding and uses the slide coefficients;
		/// anything faster is a bounce.
		/// </summary>
		float m_bounceEpsilon						= 10.0f;

		float m_slideRestitution					= 0.0f;
		float m_bounceRestitution					= 0.5f;
		float m_slideFriction						= 0.0001f;
		float m_bounceFriction						= 0.01f;

		Hashtable m_nonCollidable					= new Hashtable();

		public Pinball()
		{
		}

		public PinballItem this[string name]
		{
			get{ return this.m_items[name]; }
		}

		public Model Model
		{
			get{ return this.m_model; }
			set{ this.m_model = value; }
		}

		public BallCollection Balls
		{
			get{ return this.m_balls; }
			set{ this.m_balls = value; }
		}

		public Octree Octree
		{
			get{ return this.m_octree;}
		}

		public float TimeScaling
		{
			get{ return this.m_timeScaling; }
			set{ this.m_timeScaling = value; }
		}

		public void SetNonCollidableMeshes( string[] meshes )
		{
			// Replaces any earlier set; a repeated name makes Hashtable.Add throw
			// ArgumentException.
			this.m_nonCollidable = new Hashtable();
			foreach( string mesh in meshes )
				this.m_nonCollidable.Add( mesh, mesh );
		}

		public PinballItemCollection Items
		{
			get{ return this.m_items; }
		}

		/// <summary>
		/// With 0.01 s elapsed and scaling 1, each ball's vertical velocity drops by 4.
		/// </summary>
		private void ApplyGravity()
		{
			foreach( Ball ball in this.m_balls )
				ball.Velocity += m_counter.TimeElapsed*this.m_timeScaling *this.m_gravity;
		}

		private void UpdateBallsPosition()
		{
			foreach( Ball ball in this.m_balls )
			{
				// Each ball needs a Model here.
				ball.Model.Position.Set(ball.Position);
				ball.Model.UpdateModelTransform();
				ball.Model.UpdateTransformedVertices();
			}
		}

		private void CollideBallWithWorld( Ball ball, float timeLeft, Hashtable collidedItems, int count )
		{
			// This is also what ends the recursion when time runs out or the ball stops.
			if( ball.Velocity.Length <= this.m_epsilon || timeLeft <= 0.0f )
				return;

			// The box spans the ball at both the start and the end of the remaining motion, so the
			// octree returns everything it might touch.
			BoundingBox box = new BoundingBox( ball.Position-ball.Radius, ball.Position+ball.Radius );
			box.Adjust( ball.Position + ball.Velocity*timeLeft - ball.Radius );
			box.Adjust( ball.Position + ball.Velocity*timeLeft + ball.Radius );

			// get the 'best' collision response nearest the current ball position. gets all the penetrated planes, and finds the one that is closest to the ball

			float bestTime = float.MaxValue;
			// bestPoint stays null when nothing is hit; the ball then advances by the full
			// Velocity*timeLeft, which is what the time expression reduces to.
			Vector bestNormal = null;
			Vector bestPoint = null;
			PinballItem bestCollision = null;

			OctreeEnumerator enumerator = m_octree.QueryEnumerator( box );
			while( enumerator.MoveNext() )
			{
				if( enumerator.Current is PinballItemOctreeItem )
				{
					PinballItemOctreeItem item = enumerator.Current as PinballItemOctreeItem;
					// Items that have already responded during this step are not tested again.
					if( !collidedItems.ContainsKey( item.Item ) )
						if( item.Item.TestCollision( ball, timeLeft, ref bestTime, ref bestNormal, ref bestPoint ) )
							bestCollision = item.Item;
				}
				else
				{
					Mesh mesh = (enumerator.Current as MeshOctreeItem).Mesh;
					// Do not collide with some meshes
					if( this.m_nonCollidable.ContainsKey( mesh.Name ) )
						continue;

					// The last test that lowers bestTime decides the winner, so a mesh hit clears
					// any earlier item winner.
					if( ball.CollideWithStaticMesh( mesh, timeLeft, ref bestTime, ref bestNormal, ref bestPoint ) )
						bestCollision = null;
				}
			}

			// if no collision
			if( bestPoint == null )
				ball.Position += ball.Velocity*(m_counter.TimeElapsed*(timeLeft/m_counter.TimeElapsed));
			else
			{
				// The ball moves to the contact, then backs off by epsilon along its direction.
				// For example, speed 100, timeLeft 0.02 and bestTime 0.5 give a distance of 0.998,
				// and timeLeft drops by 0.00998.
				Vector velocity = ball.Velocity*timeLeft*bestTime - ball.Velocity.Normalized()*this.m_epsilon;
				ball.Position += velocity;
				timeLeft -= velocity.Length/ball.Velocity.Length;

				// The normal is recomputed from the contact point to the ball centre, replacing
				// the one the test returned.
				bestNormal = ((ball.Position-bestPoint)/ball.Radius).Normalized();
				bool handled = false;

				// if we collide with a pinball item, let it do its code
				if( bestCollision != null )
				{
					// Mark the item so later iterations in this step skip it.
					collidedItems[bestCollision] = null;
					handled = bestCollision.ApplyCollisionResponse( ball, bestTime, bestNormal, bestPoint );
				}

				if( !handled )
				{
					float restitution, friction;

					// With the defaults, a normal speed below 10 slides with restitution 0, while
					// a faster hit bounces at 0.5 and keeps 0.99 of its speed after friction.
					if( Math.Abs(ball.Velocity.Dot( bestNormal )) < this.m_bounceEpsilon )
					{
						restitution = this.m_slideRestitution;
						friction = this.m_slideFriction;
					}
					else
					{
						restitution = this.m_bounceRestitution;
						friction = this.m_bounceFriction;
					}
					// The factor on the normal term is 1 + restitution: 1.5 for a bounce and 1 for
					// a slide.
					ball.Velocity -= (1+restitution)*(ball.Velocity^bestNormal)*bestNormal;
					ball.Velocity *= 1-friction;
				}			

				// well... we have to stop somewhere sooner or later. max number of collision iteration...
				if( count++ == MAX_COLLISION_ITERATION )
					return;

				// Continue with the time left after the contact; count has already been
				// incremented for the next level.
				this.CollideBallWithWorld( ball, timeLeft, collidedItems, count );
			}
		}

		/// <summary>
		/// Each ball gets a fresh table of items it has collided with in this step.
		/// </summary>
		private void ProcessCollisions()
		{
			foreach( Ball ball in this.m_balls )
				CollideBallWithWorld( ball, m_counter.TimeElapsed*this.m_timeScaling, new Hashtable(), 0 );
		}

		/// <summary>
		/// Model must be set and items added before this; items added later never reach the octree.
		/// </summary>
		public void Initialize()
		{
			FillOctree();
		}

		/// <summary>
		/// The counter starts paused, so Update does nothing until this is called.
		/// </summary>
		public void Start()
		{
			this.m_counter.Resume();
		}

		public void Pause()
		{
			this.m_counter.Pause();
		}

		public void PreUpatePinballItems()
		{
			foreach( PinballItem item in this.m_items.Values )
				item.PreFrameUpdate( this.m_counter.TimeElapsed*this.m_timeScaling );
		}

		public void PostUpdatePinballItems()
		{
			foreach( PinballItem item in this.m_items.Values )
				item.PostFrameUpdate( this.m_counter.TimeElapsed*this.m_timeScaling );
		}

		private void UpdateCounter()
		{
			this.m_counter.Update();
		}

		public void Update()
		{
			if( !this.m_counter.Paused )
			{
				UpdateCounter();
				ApplyGravity();
				PreUpatePinballItems();
				ProcessCollisions();
				PostUpdatePinballItems();
				UpdateBallsPosition();
			}
		}

		/// <summary>
		/// Meshes without vertices and items whose BoundingBox is null are left out, so they never
		/// collide.
		/// </summary>
		private void FillOctree()
		{
			foreach( Mesh mesh in this.m_model.Meshes )
				if( mesh.Vertices.Length > 0 )
					this.m_octree.Add( new MeshOctreeItem(mesh) );
			foreach( PinballItem item in this.m_items.Values )
				if( item.BoundingBox != null )
					this.m_octree.Add( new PinballItemOctreeItem(item) );
		}
	}
}
