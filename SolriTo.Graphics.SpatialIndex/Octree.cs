/*
 * Keeps items in a loose octree keyed by their bounding boxes, so box queries can skip whole
 * regions. Add builds a cubic root from the first item. It then grows that root outward with
 * OctreeNode.GrowByRoot until it encloses each new item, and descends or splits nodes until it
 * reaches the deepest node that holds the item's whole box. A hashtable maps each item to its
 * node, so Remove can find it directly and prune empty children afterwards. OctreeEnumerator walks
 * nodes breadth-first through a queue, skipping subtrees that miss the query box and yielding the
 * items whose boxes intersect it.
 */
using System;
using System.Collections;
using SolriTo.Graphics.Math;

namespace SolriTo.Graphics.SpatialIndex
{
	public interface IOctreeItem
	{
		BoundingBox BoundingBox	{ get; }
	}

	/// <summary>
	/// Owns the root node and the item-to-node map; Add, Remove and Clear each update both together
	/// so they stay in step.
	/// </summary>
	public class Octree : IEnumerable
	{
		private const float DEFAULT_NODE_SIZE = 10f; // Arbitrary Size

		private OctreeNode m_root = null;

		/// <summary>
		/// Maps each stored item to the node whose Items list holds it; adding the same item again
		/// overwrites the entry with the latest node.
		/// </summary>
		private Hashtable m_itemNodes = new Hashtable();


		public Octree() : base()
		{
		}

		private int Level
		{
			get
			{
				return 0;
			}
		}

		internal BoundingBox BoundingBox
		{
			get
			{
				if (m_root != null)
					return m_root.BoundingBox;
				return null;
			}
		}

		public OctreeNode Root
		{
			get
			{
				return m_root;
			}
		}


		/// <summary>
		/// Throws on an invalid box. An item may end up in an inner node rather than a leaf when no
		/// single child contains both its Min and Max corners.
		/// </summary>
		public void Add(IOctreeItem item)
		{
			if (!item.BoundingBox.IsValid)
				throw new Exception("Bounding box is invalid bounding for Octree insertion.");

			if (m_root == null)
			{
				BoundingBox bb;

				// The first item sets a cube at its Min corner whose side is the largest of width,
				// height and depth, e.g. a 2 x 3 x 1 box gives side 3; a zero-size box instead
				// gets a cube reaching 5 units either side of Min.
				if (item.BoundingBox.Width == 0 && item.BoundingBox.Height == 0 && item.BoundingBox.Depth == 0)
					bb = new BoundingBox(new Vector(item.BoundingBox.Min - 5), new Vector(item.BoundingBox.Min + 5));
				else if (item.BoundingBox.Width > item.BoundingBox.Height)
					if (item.BoundingBox.Depth > item.BoundingBox.Width)
						bb = new BoundingBox(new Vector(item.BoundingBox.Min), new Vector(item.BoundingBox.Min + item.BoundingBox.Depth));
					else
						bb = new BoundingBox(new Vector(item.BoundingBox.Min), new Vector(item.BoundingBox.Min + item.BoundingBox.Width));
				else
					if (item.BoundingBox.Depth > item.BoundingBox.Height)
						bb = new BoundingBox(new Vector(item.BoundingBox.Min), new Vector(item.BoundingBox.Min + item.BoundingBox.Depth));
					else
						bb = new BoundingBox(new Vector(item.BoundingBox.Min), new Vector(item.BoundingBox.Min + item.BoundingBox.Height));


				m_root = new OctreeNode(bb, null);

				m_root.Items.Add(item);
				m_itemNodes[item] = m_root;
			}
			else
			{
				// If the items bounding box is outside of our bounding box, create a new parent node container with inclusive size.
				while (!m_root.BoundingBox.IsPointInside(item.BoundingBox.Min) || !m_root.BoundingBox.IsPointInside(item.BoundingBox.Max))
				{
					// find in which corner the item is out of the box.
					Vector distance = m_root.BoundingBox.Center - item.BoundingBox.Center;
					// Each bit (1 for X, 2 for Y, 4 for Z) is set when the item centre is at or
					// beyond the root centre on that axis, which puts the root on the low side of
					// its new parent and the new siblings toward the item.
					byte rootIndex = 0;
					if (distance.X > 0)
						rootIndex = OctreeNode.CHILD_UP_NORTH_EAST;
					else
						rootIndex = OctreeNode.CHILD_UP_NORTH_WEST;

					if (distance.Y <= 0)
						rootIndex |= OctreeNode.CHILD_UP_SOUTH_EAST;

					if (distance.Z <= 0)
						rootIndex |= OctreeNode.CHILD_DN_NORTH_EAST;

					// We are outside the root box, grow it !
					m_root.GrowByRoot(rootIndex);

					// Each pass doubles the root's side; e.g. a root spanning 0..10 in X, with an
					// item centred at X 15, takes a slot with bit 1 set and gains a sibling
					// spanning 10..20. The loop repeats until both item corners are inside.
					m_root = m_root.ParentNode;
				}


				// Descends from the root while some existing child contains the whole item box.
				OctreeNode node = m_root;
				while (true)
				{
					if (node.ChildNodes == null)
					{
						// We are in the right box, we should split the node and insert our point.
						if (item.BoundingBox.Width != 0 || item.BoundingBox.Height != 0 || item.BoundingBox.Depth != 0)
						{
							// At a leaf, an item with size keeps splitting the node and stepping
							// into the child that contains it; at the first level where no child
							// fits, that last split is discarded. Zero-size items stay in the leaf
							// without splitting.
							while (true)
							{
								node.Split();

								OctreeNode child = node.GetChildAt(item.BoundingBox);

								if (child == null)
								{
									// the items belong to the node
									node.DeleteChilds();
									break;
								}
								// substree next level
								node = child;
							}
						}
						node.Items.Add(item);
						m_itemNodes[item] = node;
						break;
					}

					// We have childs, let find if the items should be in one of them.
					OctreeNode n = node.GetChildAt(item.BoundingBox);
					// An inner node keeps any item that straddles its children's boundaries.
					if (n == null)
					{
						node.Items.Add(item);
						m_itemNodes[item] = node;
						break;
					}
					node = n;
				}
			}
		}

		public void AddRange(ICollection items )
		{
			foreach (IOctreeItem item in items)
				Add(item);
		}
		public void Clear()
		{
			m_root = null;
			m_itemNodes.Clear();
		}



		/// <summary>
		/// Drains the enumerator into an array, so Query returns all matches at once in the
		/// enumerator's breadth-first order.
		/// </summary>
		private IOctreeItem[] GetAllEnumeratorItems(OctreeEnumerator it)
		{			
			ArrayList tmp = new ArrayList();
			while(it.MoveNext())
				tmp.Add(it.Current);
			return (IOctreeItem[])tmp.ToArray(typeof(IOctreeItem));
		}

		public IOctreeItem[] Query(BoundingBox box)
		{
			return GetAllEnumeratorItems(QueryEnumerator(box));
		}

		public OctreeEnumerator QueryEnumerator(BoundingBox box)
		{
			return new OctreeEnumerator(this, box);
		}

		/// <summary>
		/// Throws when the item is not in the map. From the holding node's parent up to the root,
		/// drops a node's eight children when none of them holds items or children; the holding
		/// node itself is only dropped through its parent's check.
		/// </summary>
		public void Remove(IOctreeItem item)
		{
			OctreeNode node = m_itemNodes[item] as OctreeNode;

			if (node == null)
				throw new Exception("Error removing item from Octree.");

			m_itemNodes.Remove(item);
			node.Items.Remove(item);

			// Maintain the octree...
			node = node.ParentNode;
			while (node != null)
			{
				bool delete = true;

				foreach (OctreeNode n in node.ChildNodes)
					if (n.Items.Count > 0 || n.ChildNodes != null)
						delete = false;
				if (delete)
					node.DeleteChilds();

				node = node.ParentNode;
			}

			// Once the last item is gone the root is discarded, so the next Add rebuilds it from
			// that item's box.
			if (m_itemNodes.Count == 0)
				m_root = null; 
		}

		public void RemoveRange(ICollection items)
		{
			foreach (IOctreeItem item in items)
				Remove(item);
		}






		public IEnumerator GetEnumerator()
		{
			return new OctreeEnumerator(this);
		}




	}

	/// <summary>
	/// Serves both whole-tree enumeration (null query box) and box queries; nodes are queued
	/// breadth-first, so a parent's items come before its children's.
	/// </summary>
	public class OctreeEnumerator : IEnumerator
	{
		internal OctreeEnumerator(Octree octree) : this(octree,null)
		{}

		/// <summary>
		/// Pairs a queued node with whether it was judged wholly inside the query, in which case
		/// all its children are queued without further box tests.
		/// </summary>
		struct QueueNodeItem
		{
			public OctreeNode node;
			public bool inside;

			public QueueNodeItem(OctreeNode node, bool inside)
			{
				this.node = node;
				this.inside = inside;
			}
		}

		BoundingBox m_queryBox = null;
		Octree m_octree = null;
		IEnumerator m_itemEnumerator = null;
		OctreeNode m_currentNode = null;
		Queue m_nodeQueue = new Queue();
		int m_itemCount = 0;

		/// <summary>
		/// While m_maxLevel is -1, the depth check in MoveNext never limits descent.
		/// </summary>
		int m_maxLevel = -1;
		int m_level = -1;

		internal OctreeEnumerator(Octree octree, BoundingBox box)
		{
			m_octree = octree;
			m_queryBox = box;
		}

		public object Current
		{
			get
			{
				if (m_itemEnumerator != null)
					return m_itemEnumerator.Current;
				return null;
			}
		}
		
		public int ItemCount
		{
			get
			{
				return m_itemCount;
			}
		}

		internal OctreeNode CurrentNode
		{
			get
			{
				return m_currentNode;
			}
		}

		internal int CurrentLevel
		{
			get
			{
				return m_level;
			}
		}

		/// <summary>
		/// Clears progress so the next MoveNext reseeds the queue from the root.
		/// </summary>
		public void Reset()
		{
			m_currentNode = null;
			m_itemEnumerator = null;
			m_nodeQueue = new Queue();
			m_itemCount = 0;
			m_level = -1;
		}

		public bool MoveNext()
		{
			// Seeds the queue only when nothing is queued and no node's items are in progress,
			// which holds on the first call and after Reset. A root that misses the query box ends
			// enumeration at once.
			if (m_nodeQueue.Count == 0 && m_itemEnumerator == null)
				if (m_octree.Root != null)
					if (m_queryBox == null)
						m_nodeQueue.Enqueue(new QueueNodeItem(m_octree.Root, true));
					else if (m_octree.Root.BoundingBox.Intersect(m_queryBox))
						m_nodeQueue.Enqueue(new QueueNodeItem(m_octree.Root, m_queryBox.IsBoxInside(m_octree.Root.BoundingBox)));
					else
						return false;

			while(true)
			{
				// With a query box, each item's own box is still tested, since a node can overlap
				// the query while its items do not.
				if (m_itemEnumerator != null && m_itemEnumerator.MoveNext())
				{
					IOctreeItem item = m_itemEnumerator.Current as IOctreeItem;
					if (m_queryBox == null || item.BoundingBox.Intersect(m_queryBox))
					{
						m_itemCount++;
						return true;
					}
				}
				else
				{
					if (m_nodeQueue.Count != 0)
					{
						QueueNodeItem node = (QueueNodeItem)m_nodeQueue.Dequeue();
						m_currentNode = node.node;
						m_itemEnumerator = m_currentNode.Items.GetEnumerator();
						m_level = m_currentNode.Level;
						
						// When the current node's items run out, the next node is dequeued and its
						// children are queued right away, before its own items are yielded.
						if (m_currentNode.ChildNodes != null && (m_maxLevel == -1 || m_level < m_maxLevel))
						{
							if (node.inside)
							{
								for (int i=0; i<OctreeNode.CHILD_COUNT; i++)
									m_nodeQueue.Enqueue(new QueueNodeItem(m_currentNode.ChildNodes[i],true));
							}
							else
							{
								for (int i=0; i<OctreeNode.CHILD_COUNT; i++)
									if (m_currentNode.ChildNodes[i].BoundingBox.Intersect(m_queryBox))
										m_nodeQueue.Enqueue(new QueueNodeItem(m_currentNode.ChildNodes[i],m_currentNode.ChildNodes[i].BoundingBox.IsBoxInside(m_queryBox)));
							}
						}
					}
					else
						break;
				}
			}
			return false;
		}

		

		
	}

	public class OctreeNode
	{
		static readonly Vector[] CHILDS_BASE_POINTS =  
		{
			new Vector(+0, +0, +0),
			new Vector(-1, +0, +0),
			new Vector(+0, -1, +0),
			new Vector(-1, -1, +0),
			new Vector(+0, +0, -1),
			new Vector(-1, +0, -1),
			new Vector(+0, -1, -1),
			new Vector(-1, -1, -1)
		};

		internal const int	CHILD_COUNT					= 8;

		internal const byte	CHILD_UP_NORTH_EAST			= 0;
		internal const byte	CHILD_UP_NORTH_WEST			= 1;
		internal const byte	CHILD_UP_SOUTH_EAST			= 2;
		internal const byte	CHILD_UP_SOUTH_WEST			= 3;
		internal const byte	CHILD_DN_NORTH_EAST			= 4;
		internal const byte	CHILD_DN_NORTH_WEST			= 5;
		internal const byte	CHILD_DN_SOUTH_EAST			= 6;
		internal const byte	CHILD_DN_SOUTH_WEST			= 7;

		private BoundingBox m_box = null;
		private ArrayList m_items = new ArrayList();
		private OctreeNode m_parent = null;
		private OctreeNode[] m_childs = null;




		public OctreeNode()
		{
		}

		public OctreeNode(BoundingBox box, OctreeNode parent)
		{
			m_box = box;
			m_parent = parent;
		}



		public OctreeNode[] ChildNodes
		{
			get
			{
				return m_childs;
			}
		}

		public OctreeNode ParentNode
		{
			get
			{
				return m_parent;
			}
		}

		public ArrayList Items
		{
			get
			{
				return m_items;
			}
		}

		public BoundingBox BoundingBox
		{
			get
			{
				return m_box;
			}
		}

		public bool IsRoot
		{
			get
			{
				return m_parent == null;
			}
		}

		/// <summary>
		/// Counts nodes from this one up to the root inclusive, so the root is level 1 and its
		/// children level 2; each call walks the whole parent chain.
		/// </summary>
		public int Level
		{
			get
			{
				OctreeNode n = this;
				int i = 0;
				while (n != null)
				{
					i++;
					n = n.ParentNode;
				}
				return i;
			}
		}

		public void DeleteChilds()
		{
			m_childs = null;
		}

		public void Clear()
		{
			m_childs = null;
			m_items.Clear();
		}

		



		/// <summary>
		/// Wraps this root in a new parent: this node keeps slot rootIndex and seven new same-size
		/// siblings are placed around it, together spanning twice its side per axis; the parent's
		/// box is adjusted to each child's box. Throws when the node already has a parent.
		/// </summary>
		public void GrowByRoot(int rootIndex)
		{
			if (m_parent == null)
			{
				OctreeNode parent = new OctreeNode();
				parent.m_box = new BoundingBox();
				parent.m_childs = new OctreeNode[CHILD_COUNT];

				for (int i=0; i<CHILD_COUNT; i++)
				{
					parent.m_childs[i] = i == rootIndex ? this : new OctreeNode();
					parent.m_childs[i].m_parent = parent;
					// The offset is the difference of base points times the width; e.g. root in
					// slot 1 (base X -1) and sibling 0 (base X 0) gives an X offset of +width.
					// Only Width is used, relying on the node being a cube.
					Vector childOffSet = (CHILDS_BASE_POINTS[i] - CHILDS_BASE_POINTS[rootIndex]) * m_box.Width;
					parent.m_childs[i].m_box = new BoundingBox(BoundingBox.Min + childOffSet, BoundingBox.Min + childOffSet + m_box.Width);
					parent.m_box.Adjust(parent.m_childs[i].m_box);
				}
				m_parent = parent;
			}
			else
				throw new Exception("Le noeud courrant n'est pas la racine.");
		}

		public OctreeNode GetChildAt(Vector pt)
		{
			if (m_childs != null)
				for (int i=0; i<CHILD_COUNT; i++)
					if (m_childs[i].BoundingBox.IsPointInside(pt))
						return m_childs[i];
			return null;
		}

		/// <summary>
		/// Returns the first child holding both corners of the box, or null when the node is a leaf
		/// or the box straddles children.
		/// </summary>
		public OctreeNode GetChildAt(BoundingBox box)
		{
			if (m_childs != null)
				for (int i=0; i<CHILD_COUNT; i++)
					if (m_childs[i].BoundingBox.IsPointInside(box.Min) && m_childs[i].BoundingBox.IsPointInside(box.Max))
						return m_childs[i];
			return null;
		}

		/// <summary>
		/// Throws if already split. Each child has half the side and is anchored at the centre plus
		/// its base point times that half side, so slot 0 sits at the centre and slot 7 at the
		/// centre minus the half side on every axis.
		/// </summary>
		public void Split()
		{
			if (m_childs == null)
			{
				m_childs = new OctreeNode[CHILD_COUNT];
				float width = m_box.Width/2;
				for (int i=0; i<CHILD_COUNT; i++)
				{
					m_childs[i] = new OctreeNode();
					m_childs[i].m_parent = this;
					m_childs[i].m_box = new BoundingBox(CHILDS_BASE_POINTS[i]*width + m_box.Center, width, width, width);
				}
			}
			else
				throw new Exception("Le noeud a deja été divisé.");
		}
	
	}
}
