/*
 * Adapts a PinballItem for the octree, exposing the item's bounding box and handing the item back
 * to collision queries.
 */
using SolriTo.Graphics.Math;
using SolriTo.Graphics.SpatialIndex;
using SolriTo.Graphics.Modeling;

namespace SolriTo.PinballEngine
{
	public class PinballItemOctreeItem : IOctreeItem
	{
		PinballItem m_item;

		public PinballItemOctreeItem( PinballItem item )
		{
			this.m_item = item; 
		}

		public BoundingBox BoundingBox
		{
			get{ return this.m_item.BoundingBox; }
		}

		public PinballItem Item
		{
			get{ return this.m_item; }
		}
	}
}
