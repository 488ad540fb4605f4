/*
 * Holds an animated model: meshes, materials and a bone hierarchy, placed by a position, rotation
 * and scale. InitBones must run once after loading. It builds each bone's rest matrices, moves
 * bound vertices into bone space and poses the model at time zero. AdvanceToTime computes each
 * bone's current matrix from its keys and combines it with the placement matrix. It can then
 * re-pose all meshes, which read those matrices back through GetBoneTransform.
 */
using System;

namespace SolriTo.Graphics.Modeling {
	public class Model {
		#region Fields
		internal Math.BoundingBox m_box = null;
		internal Math.BoundingBox m_transBox = null;
		
		internal Bone[] m_bones = null;
		internal Material[] m_materials = null;
		internal Mesh[] m_meshes = null;
		
		internal Math.Vector m_position = new Math.Vector(0.0f, 0.0f, 0.0f);
		internal Math.Vector m_rotation = new Math.Vector(0.0f, 0.0f, 0.0f);
		internal Math.Vector m_scale    = new Math.Vector(1.0f, 1.0f, 1.0f);
		
		internal Math.Matrix m_transform = null;
		
		/// <summary>
		/// Per-bone matrices: m_relative is the rest pose against the parent and m_absolute the
		/// rest pose in model space. m_current is the animated pose in model space, and
		/// m_currentTrans is that pose with the placement applied.
		/// </summary>
		internal Math.Matrix[] m_relative = null;
		internal Math.Matrix[] m_absolute = null;
		internal Math.Matrix[] m_current = null;
		internal Math.Matrix[] m_currentTrans = null;
		
		internal float m_time = 0.0f;
		internal float m_duration = 0.0f;
		#endregion
		
		#region Methods
		public Model() {
		}
		/// <summary>
		/// Merges each mesh's box, so every mesh's UpdateBoundingBox must have run first.
		/// </summary>
		internal Math.BoundingBox CalculateBoundingBox() {
			Math.BoundingBox box = new Math.BoundingBox();
			
			foreach (Mesh mesh in m_meshes)
				box.Adjust(mesh.BoundingBox);
				
			return box;
		}
		public Math.Matrix GetTransform() {
			return m_transform;
		}
		public void UpdateModelTransform() {
			m_transform = Math.Matrix.Translation3d(m_position.X, m_position.Y, m_position.Z) * Math.Matrix.Rotation3d(m_rotation.X, m_rotation.Y, m_rotation.Z) * Math.Matrix.Scale3d(m_scale.X, m_scale.Y, m_scale.Z);
			
			// m_currentTrans is allocated in InitBones, so this loop needs InitBones to have run.
			for (int i = 0; i < m_currentTrans.Length; ++i)
				m_currentTrans[i] = m_transform * m_current[i];
		}
		public Math.Matrix GetBoneTransform(int i) {
			// A bone index of -1, or one out of range, falls back to the placement matrix alone,
			// which is how vertices without a bone are posed.
			if (m_current != null && i >= 0 && i < m_current.Length)
				return m_currentTrans[i];
			else
				return m_transform;
		}
		public void UpdateTransformedVertices() {
			foreach (Mesh mesh in m_meshes)
				mesh.UpdateTransformedVertices();
				
			// The stored model box is moved by the placement matrix only and ignores the bone
			// poses.
			m_transBox = m_box.Transformed(m_transform);
		}
		public void InitBones() {
			m_relative = new Math.Matrix[m_bones.Length];
			m_absolute = new Math.Matrix[m_bones.Length];
			m_current = new Math.Matrix[m_bones.Length];
			m_currentTrans = new Math.Matrix[m_bones.Length];

			// Parents always have lower indices than their children, so the parent's m_absolute is
			// already filled when a child is reached.
			for (int i = 0; i < m_bones.Length; ++i) {
				Bone bone = m_bones[i];

				m_relative[i] = Math.Matrix.Rotation3d(bone.Rotation.X, bone.Rotation.Y, bone.Rotation.Z);
				m_relative[i].M14 = bone.Position.X;
				m_relative[i].M24 = bone.Position.Y;
				m_relative[i].M34 = bone.Position.Z;
				
				if (bone.m_parentIndex == -1) {
					m_absolute[i] = m_relative[i].Clone() as Math.Matrix;
					m_current[i] = m_relative[i].Clone() as Math.Matrix;
				}
				else {
					m_absolute[i] = m_absolute[bone.m_parentIndex] * m_relative[i];
					m_current[i] = m_absolute[i].Clone() as Math.Matrix;
				}
			}
			
			foreach (Mesh mesh in m_meshes)
				for (int i = 0; i < mesh.Vertices.Length; ++i) {
					Vertex vertex = mesh.Vertices[i];
					
					if (vertex.m_boneIndex == -1)
						continue;

					// This is the bone's forward absolute matrix. Subtracting its translation and
					// then multiplying by the transpose of its 3x3 part undoes it when that part
					// is a pure rotation, which leaves the vertex in the bone's local frame.
					Math.Matrix inverse = m_absolute[vertex.m_boneIndex];
					vertex.m_x -= inverse.M14;
					vertex.m_y -= inverse.M24;
					vertex.m_z -= inverse.M34;
					Math.Vector vec = vertex.Position;
					vertex.m_x = vec.X * inverse.M11 + vec.Y * inverse.M21 + vec.Z * inverse.M31;
					vertex.m_y = vec.X * inverse.M12 + vec.Y * inverse.M22 + vec.Z * inverse.M32;
					vertex.m_z = vec.X * inverse.M13 + vec.Y * inverse.M23 + vec.Z * inverse.M33;
					mesh.Vertices[i] = vertex;
				}
				
			AdvanceToTime(0.0f, true);
		}
		public void AdvanceToTime(float time, bool update) {
			m_time = time;
			
			// Only the upper end is clamped, to the duration.
			if (m_time > m_duration)
				m_time = m_duration;

			for (int i = 0; i < m_bones.Length; ++i) {
				Bone bone = m_bones[i];

				// A bone without keys keeps its rest pose in model space and ignores its parent's
				// animation.
				if (bone.AnimationKeys.Length == 0)
					m_current[i] = m_absolute[i].Clone() as Math.Matrix;
				else {
					AnimationKey prev = null, next = null;
					
					// next becomes the first key at or after the time, and prev the last key
					// before it. For example, keys at 0, 0.5 and 1 with time 0.7 give prev 0.5 and
					// next 1.
					foreach (AnimationKey key in bone.AnimationKeys)
						if (key.Time >= m_time) {
							next = key;
							break;
						}
						else {
							prev = key;
						}
						
					Math.Vector rot = null, pos = null, scale = null;
					
					if (prev != null && next != null) {
						// Since prev.Time < m_time <= next.Time, the divisor is positive; in the
						// example, t = (0.7 - 0.5) / 0.5 = 0.4.
						float t = (m_time - prev.Time) / (next.Time - prev.Time);
						rot = prev.Rotation + ((next.Rotation - prev.Rotation) * t);
						pos = prev.Position + ((next.Position - prev.Position) * t);
						scale = prev.Scale + ((next.Scale - prev.Scale) * t);
					}
					else if (prev == null) {
						// Before the first key, or after the last one, the nearest key is held
						// unchanged.
						rot = next.Rotation;
						pos = next.Position;
						scale = next.Scale;
					}
					else if (next == null) {
						rot = prev.Rotation;
						pos = prev.Position;
						scale = prev.Scale;
					}
						
					Math.Matrix anim = Math.Matrix.Scale3d(scale.X, scale.Y, scale.Z) * Math.Matrix.Rotation3d(rot.X, rot.Y, rot.Z);
					anim.M14 = pos.X;
					anim.M24 = pos.Y;
					anim.M34 = pos.Z;
					
					// A root's pose is its rest matrix times the key matrix. A child's pose is its
					// parent's current pose times that product, and the parent was already updated
					// earlier in this loop.
					if (bone.m_parentIndex == -1)
						m_current[i] = m_relative[i] * anim;
					else
						m_current[i] = m_current[bone.m_parentIndex] * (m_relative[i] * anim);
				}
			}
			
			UpdateModelTransform();
			if (update)
				UpdateTransformedVertices();
		}
		public void AdvanceToTime(float time) {
			AdvanceToTime(time, true);
		}
		public Mesh FindMesh(string name) {
			foreach (Mesh mesh in m_meshes)
				if (mesh.m_name == name)
					return mesh;
					
			return null;
		}
		#endregion

		#region Properties
		public Bone[] Bones {
			get {
				return m_bones;
			}
		}
		public Material[] Materials {
			get {
				return m_materials;
			}
		}
		public Mesh[] Meshes {
			get {
				return m_meshes;
			}
		}
		public Math.Vector Position {
			get {
				return m_position;
			}
			set {
				m_position = value;
			}
		}
		public Math.Vector Rotation {
			get {
				return m_rotation;
			}
			set {
				m_rotation = value;
			}
		}
		public Math.Vector Scale {
			get {
				return m_scale;
			}
			set {
				m_scale = value;
			}
		}
		public float Time {
			get {
				return m_time;
			}
		}
		public float Duration {
			get {
				return m_duration;
			}
		}
		public Math.BoundingBox BoundingBox {
			get {
				return m_transBox;
			}
		}
		#endregion
	}
}
