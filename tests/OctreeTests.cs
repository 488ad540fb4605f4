/*
 * Checks the octree spatial index against four fixed items: each test builds a fresh tree with
 * Fill, then queries, enumerates, removes or adds items and compares the results with the known
 * layout. EVERYWHERE spans -100 to 100 on each axis and so covers every item, which makes a query
 * with it a count of what the tree still holds.
 */
using System;
using System.Collections;
using SolriTo.Graphics.Math;
using SolriTo.Graphics.SpatialIndex;
using Xunit;

namespace SolriTo.Tests
{
    public class OctreeTests
    {
        /// <summary>
        /// Wraps a box fixed at construction, so each test knows exactly where every item sits in
        /// space.
        /// </summary>
        class Item : IOctreeItem
        {
            BoundingBox m_box;

            public Item(float x, float y, float z, float size)
            {
                m_box = new BoundingBox(new Vector(x, y, z), size, size, size);
            }

            public BoundingBox BoundingBox
            {
                get { return m_box; }
            }
        }

        static readonly BoundingBox EVERYWHERE = new BoundingBox(new Vector(-100, -100, -100), new Vector(100, 100, 100));

        /// <summary>
        /// Item 2 at x = -20 lies far from the others, and item 3 is small enough to be the only
        /// one inside the box from 1.9 to 2.1.
        /// </summary>
        Item[] m_items = { new Item(0, 0, 0, 1), new Item(5, 5, 5, 0.5f), new Item(-20, 0, 0, 1), new Item(2, 2, 2, 0.2f) };

        /// <summary>
        /// Returns a new tree filled with all four items, so a test's removals or clears never
        /// affect another tree.
        /// </summary>
        Octree Fill()
        {
            Octree octree = new Octree();
            octree.AddRange(m_items);
            return octree;
        }

        [Fact]
        public void AddGrowsTheRootAndQueryFindsTheItemsInABox()
        {
            Octree octree = Fill();

            // The root must have been enlarged on adding to contain the item at x = -20.
            Assert.True(octree.Root.BoundingBox.IsBoxInside(m_items[2].BoundingBox));
            Assert.Equal(4, octree.Query(EVERYWHERE).Length);
            Assert.Equal(new IOctreeItem[] { m_items[3] }, octree.Query(new BoundingBox(new Vector(1.9f, 1.9f, 1.9f), new Vector(2.1f, 2.1f, 2.1f))));

            // The box from -1 to 0.5 reaches only item 0, so the enumerator yields it once and
            // then stops.
            OctreeEnumerator enumerator = octree.QueryEnumerator(new BoundingBox(new Vector(-1, -1, -1), new Vector(0.5f, 0.5f, 0.5f)));
            Assert.True(enumerator.MoveNext());
            Assert.Same(m_items[0], enumerator.Current);
            Assert.False(enumerator.MoveNext());
        }

        [Fact]
        public void EnumeratingAllItemsFindsEachOnce()
        {
            ArrayList found = new ArrayList();
            // The octree itself is enumerable; each item must appear exactly once, with no
            // duplicates from overlapping nodes.
            foreach (IOctreeItem item in Fill())
                found.Add(item);

            Assert.Equal(4, found.Count);
            foreach (Item item in m_items)
                Assert.Contains(item, found.ToArray());
        }

        [Fact]
        public void RemoveKeepsTheOthersAndRemoveRangeOrClearEmptiesTheTree()
        {
            Octree octree = Fill();

            octree.Remove(m_items[0]);
            Assert.Equal(3, octree.Query(EVERYWHERE).Length);
            octree.Remove(m_items[3]);
            Assert.Equal(2, octree.Query(EVERYWHERE).Length);
            Assert.Empty(octree.Query(new BoundingBox(new Vector(1.9f, 1.9f, 1.9f), new Vector(2.1f, 2.1f, 2.1f))));

            octree.RemoveRange(new Item[] { m_items[1], m_items[2] });
            // Once the last item is gone the root becomes null, and a query on the empty tree
            // still returns an empty result.
            Assert.Null(octree.Root);
            Assert.Empty(octree.Query(EVERYWHERE));

            octree = Fill();
            octree.Clear();
            Assert.Empty(octree.Query(EVERYWHERE));
        }

        [Fact]
        public void RemoveOfAnUnknownItemAndAddOfAnInvalidBoxThrow()
        {
            Octree octree = Fill();

            // A new item with the same box as item 0 is a different object, and the test expects
            // removing it to throw; a negative size gives a box that Add must reject.
            Assert.Throws<Exception>(() => octree.Remove(new Item(0, 0, 0, 1)));
            Assert.Throws<Exception>(() => octree.Add(new Item(0, 0, 0, -1)));
        }
    }
}
