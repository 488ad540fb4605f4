/*
 * One bone keyframe: a time plus a position, rotation and scale, which Model.AdvanceToTime blends
 * between the keys on either side of the current time.
 */
using System;

namespace SolriTo.Graphics.Modeling {
	public class AnimationKey {
		#region Fields
		internal Math.Vector m_position = new Math.Vector();
		internal Math.Vector m_rotation = new Math.Vector();
		/// <summary>
		/// Scale starts at one on each axis, so keys that get no scale data do not resize the bone.
		/// </summary>
		internal Math.Vector m_scale    = new Math.Vector(1.0f, 1.0f, 1.0f);
		internal float m_time = 0.0f;
		#endregion
		
		#region Methods
		public AnimationKey() {
		}
		#endregion
		
		#region Properties
		public Math.Vector Position {
			get {
				return m_position;
			}
		}
		public Math.Vector Rotation {
			get {
				return m_rotation;
			}
		}
		public Math.Vector Scale {
			get {
				return m_scale;
			}
		}
		public float Time {
			get {
				return m_time;
			}
			set {
				m_time = value;
			}
		}
		#endregion
	}
}
