/*
 * One skeleton joint: its rest position and rotation, its keyframes, and a parent found by index
 * in the owning model's bone array.
 */
using System;

namespace SolriTo.Graphics.Modeling {
	public class Bone {
		#region Fields
		internal Math.Vector m_position      = new Math.Vector();
		internal Math.Vector m_rotation      = new Math.Vector();
		
		internal AnimationKey[] m_animationKeys = null;
		
		internal Model m_model       = null;
		/// <summary>
		/// -1 marks a root bone; any other value indexes m_model.Bones, and the reader only ever
		/// stores the index of an earlier bone.
		/// </summary>
		internal int m_parentIndex = -1;
		#endregion
		
		#region Methods
		public Bone() {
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
		public AnimationKey[] AnimationKeys {
			get {
				return m_animationKeys;
			}
		}
		public Bone Parent {
			get {
				if (m_parentIndex == -1)
					return null;
				else
					return m_model.Bones[m_parentIndex];
			}
		}
		#endregion
	}
}
