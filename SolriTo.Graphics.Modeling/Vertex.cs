/*
 * Holds one mesh vertex as flat floats: a source position, normal and texture coordinates, a
 * transformed copy of each, and a bone index. The Vector properties pack these fields into Vectors
 * and unpack them again; the transformed values stay zero until something sets them.
 */
using SolriTo.Graphics.Math;

namespace SolriTo.Graphics.Modeling
{
	public struct Vertex
	{
		/// <summary>
		/// Internal, so code in this assembly can reach each component directly instead of going
		/// through a property, which builds a new Vector on every get.
		/// </summary>
		internal float m_x;
		internal float m_y;
		internal float m_z;
		internal float m_normalX;
		internal float m_normalY;
		internal float m_normalZ;
		internal float m_texCoordU;
		internal float m_texCoordV;
		internal float m_transTexCoordU;
		internal float m_transTexCoordV;
		internal float m_transNormalX;
		internal float m_transNormalY;
		internal float m_transNormalZ;
		internal float m_transX;
		internal float m_transY;
		internal float m_transZ;
		internal int m_boneIndex;

		/// <summary>
		/// A struct constructor must assign every field, so every field except the position and
		/// bone index starts at zero.
		/// </summary>
		public Vertex(int boneIndex, float x, float y, float z)
		{
			m_x = x;
			m_y = y;
			m_z = z;
			m_normalX = 0;
			m_normalY = 0;
			m_normalZ = 0;
			m_texCoordU = 0;
			m_texCoordV = 0;
			m_transX = 0;
			m_transY = 0;
			m_transZ = 0;
			m_transNormalX = 0;
			m_transNormalY = 0;
			m_transNormalZ = 0;
			m_transTexCoordU = 0;
			m_transTexCoordV = 0;
			m_boneIndex = boneIndex;
		}

		public Vector Position
		{
			get{ return new Vector(m_x, m_y, m_z);}
			set
			{
				m_x = value.X;
				m_y = value.Y;
				m_z = value.Z;
			}
		}
		public Vector TransformedPosition
		{
			get{ return new Vector(m_transX, m_transY, m_transZ);}
			set
			{
				m_transX = value.X;
				m_transY = value.Y;
				m_transZ = value.Z;
			}
		}
		public Vector Normal
		{
			get{ return new Vector(m_normalX, m_normalY, m_normalZ);}
			set
			{
				m_normalX = value.X;
				m_normalY = value.Y;
				m_normalZ = value.Z;
			}
		}
		public Vector TransformedNormal
		{
			get{ return new Vector(m_transNormalX, m_transNormalY, m_transNormalZ);}
			set
			{
				m_transNormalX = value.X;
				m_transNormalY = value.Y;
				m_transNormalZ = value.Z;
			}
		}
		/// <summary>
		/// Only X and Y are stored; the getter returns Z as zero, so any Z passed to the setter is
		/// lost.
		/// </summary>
		public Vector TextureCoordinates
		{
			get{ return new Vector(m_texCoordU, m_texCoordV, 0F);}
			set
			{
				m_texCoordU = value.X;
				m_texCoordV = value.Y;
			}
		}
		public Vector TransformedTextureCoordinates
		{
			get{ return new Vector(m_transTexCoordU, m_transTexCoordV, 0F);}
			set
			{
				m_transTexCoordU = value.X;
				m_transTexCoordV = value.Y;
			}
		}
		public int BoneIndex
		{
			get{ return m_boneIndex;}
			set{ m_boneIndex = value;}
		}
	}
}
