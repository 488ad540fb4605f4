/*
 * Wraps a Mesh so the octree can index it by the mesh's bounding box; with the parameterless
 * constructor the mesh stays null.
 */
using SolriTo.Graphics.Math;
using SolriTo.Graphics.SpatialIndex;
using SolriTo.Graphics.Modeling;

namespace SolriTo.PinballEngine
{
	public class MeshOctreeItem : IOctreeItem
	{
		private Mesh m_mesh;

		public MeshOctreeItem()
		{
		}

		public MeshOctreeItem( Mesh mesh )
		{
			this.m_mesh = mesh;
		}

		public Mesh Mesh
		{
			get{ return this.m_mesh; }
		}

		public BoundingBox BoundingBox
		{
			get{ return this.m_mesh.BoundingBox; }
		}
	}
}
