/*
 * Holds one triangle group of a model: three vertex indices per triangle and one face normal per
 * triangle, kept for both raw and posed positions. UpdateTransformedVertices poses each vertex
 * with the matrix the owning model returns for its bone index and then refreshes the posed face
 * normals. UpdateBoundingBox bounds the posed positions.
 */
using System;

namespace SolriTo.Graphics.Modeling {
	public class Mesh {
		#region Fields
		internal string m_name = "";
		/// <summary>
		/// -1 means no material, and the Material property then returns null.
		/// </summary>
		internal int m_materialIndex = -1;
		internal int[] m_indices = null;
		internal Vertex[] m_vertices = null;
		internal Math.Vector[] m_normals = null;
		internal Model m_model = null;
		internal Math.Vector[] m_transNormals = null;
		internal Math.BoundingBox m_box = null;
		internal Math.Matrix m_textureTrans = Math.Matrix.Identity();
		#endregion
		
		#region Methods
		public Mesh() {
		}
		/// <summary>
		/// Applies TextureTransform to each vertex's stored coordinates, so it has to run again
		/// whenever the transform changes.
		/// </summary>
		public void UpdateTextureCoordinates() {
			for (int i = 0; i < m_vertices.Length; ++i)
				m_vertices[i].TransformedTextureCoordinates = m_textureTrans.Transform(m_vertices[i].TextureCoordinates);
		}
		public void UpdateBoundingBox() {
			// The box is rebuilt from scratch, so it covers only the current posed positions.
			m_box = new Math.BoundingBox();
			
			for (int i = 0; i < m_vertices.Length; ++i)
				m_box.Adjust(m_vertices[i].TransformedPosition);
		}
		public void UpdateFaceNormals() {
			// Steps one triangle at a time, and slot i / 3 holds that triangle's normal; for
			// example, indices 3 to 5 write m_normals[1]. The two edges from the first corner are
			// combined with % and normalized.
			for (int i = 0; i < m_indices.Length; i += 3) {
				Math.Vector v1 = m_vertices[m_indices[i + 1]].Position - m_vertices[m_indices[i + 0]].Position;
				Math.Vector v2 = m_vertices[m_indices[i + 2]].Position - m_vertices[m_indices[i + 0]].Position;
				
				m_normals[i / 3] = (v1 % v2).Normalize();
			}
		}
		void UpdateTransformedFaceNormals() {
			for (int i = 0; i < m_indices.Length; i += 3) {
				Math.Vector v1 = m_vertices[m_indices[i + 1]].TransformedPosition - m_vertices[m_indices[i + 0]].TransformedPosition;
				Math.Vector v2 = m_vertices[m_indices[i + 2]].TransformedPosition - m_vertices[m_indices[i + 0]].TransformedPosition;
				
				m_transNormals[i / 3] = (v1 % v2).Normalize();
			}
		}
		public void UpdateTransformedVertices() {
			for (int i = 0; i < m_vertices.Length; ++i) {
				Math.Matrix boneMatrix = m_model.GetBoneTransform(m_vertices[i].BoneIndex);
				m_vertices[i].TransformedPosition = boneMatrix.Transform(m_vertices[i].Position);
				m_vertices[i].TransformedNormal = boneMatrix.TransformW0(m_vertices[i].Normal);
			}
			// Face normals depend on the new positions, so they are refreshed only after the
			// vertex loop.
			UpdateTransformedFaceNormals();
		}
		#endregion
		
		#region Properties
		public string Name {
			get {
				return m_name;
			}
		}
		public int MaterialIndex {
			get {
				return m_materialIndex;
			}
			set {
				m_materialIndex = value;
			}
		}
		public Material Material {
			get {
				return m_materialIndex == -1 ? null : m_model.Materials[m_materialIndex];
			}
		}
		public Vertex[] Vertices {
			get {
				return m_vertices;
			}
		}
		public int[] Indices {
			get {
				return m_indices;
			}
		}
		public Math.Vector[] Normals {
			get {
				return m_normals;
			}
		}
		public Math.Vector[] TransformedNormals {
			get {
				return m_transNormals;
			}
		}
		public Model Model {
			get {
				return m_model;
			}
		}
		public Math.BoundingBox BoundingBox {
			get {
				return m_box;
			}
		}
		public Math.Matrix TextureTransform {
			get {
				return m_textureTrans;
			}
			set {
				m_textureTrans = value;
			}
		}
		#endregion
	}
}
