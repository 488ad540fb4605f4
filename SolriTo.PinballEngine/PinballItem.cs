/*
 * Base class for interactive table parts, named and attached to a Pinball. Pinball calls the pre-
 * and post-frame hooks with the scaled step time, and TestCollision follows the same ref contract
 * as Ball's collision methods.
 */
using SolriTo.Graphics.Math;
using SolriTo.Graphics.Modeling;

namespace SolriTo.PinballEngine
{
	public abstract class PinballItem
	{
		protected Pinball m_pinball;
		protected string m_name;
		protected bool m_enabled;

		public abstract BoundingBox BoundingBox { get; }
		public abstract void PreFrameUpdate( float timeElapsed );
		public abstract void PostFrameUpdate( float timeElapsed );
		public abstract bool TestCollision( Ball ball, float frameTime, ref float bestTime, ref Vector bestNormal, ref Vector bestPoint );
		/// <summary>
		/// Returning true tells Pinball to skip its default slide-or-bounce response.
		/// </summary>
		public abstract bool ApplyCollisionResponse( Ball ball, float bestTime, Vector bestNormal, Vector bestPoint );

		protected PinballItem( Pinball pinball, string name )
		{
			this.m_pinball = pinball;
			this.m_name = name;
		}

		public virtual Model Model
		{
			get{ return null; }
		}

		public virtual bool Enabled
		{
			get{ return this.m_enabled; }
			set{ this.m_enabled = value; }
		}

		public string Name
		{
			get{ return this.m_name; }
		}
	}
}
