/*
 * A mesh prepared by an IRenderDevice that draws itself and keeps its device, its source Mesh and
 * a BoundingBox.
 */
using SolriTo.Graphics.Modeling;
using SolriTo.Graphics.Math;

namespace SolriTo.Graphics.Rendering
{
    public interface ICompiledMesh
    {
        #region Methods

        void Draw();

        #endregion

        #region Properties

        IRenderDevice RenderDevice { get; }
        Mesh Mesh { get; }
        BoundingBox BoundingBox { get; }

        #endregion
    }
}
