/*
 * Wraps a mesh together with the OpenGL device that compiled it and the texture name recorded at
 * compile time. Draw hands itself back to that device, and the bounding box comes straight from
 * the mesh.
 */
using SolriTo.Graphics.Modeling;
using SolriTo.Graphics.Math;

namespace SolriTo.Graphics.Rendering.OpenGl
{
    public class OpenGlCompiledMesh : ICompiledMesh
    {
        #region Members

        internal Mesh m_mesh;
        internal OpenGlRenderDevice m_device;
        /// <summary>
        /// Texture name captured by OpenGlRenderDevice.CompileMesh; FreeCompiledMesh releases this
        /// name, so release matches the earlier allocation even if the material changes later.
        /// </summary>
        internal string m_texture;

        #endregion

        #region Constructors

        public OpenGlCompiledMesh()
        {
        }

        #endregion

        #region Methods

        public void Draw()
        {
            // Requires m_device to have been set by CompileMesh; a mesh built with the bare
            // constructor has no device.
            m_device.DrawCompiledMesh(this);
        }        

        #endregion

        #region Properties

        public IRenderDevice RenderDevice
        {
            get { return m_device; }
        }

        public Mesh Mesh
        {
            get { return m_mesh; }
        }

        public BoundingBox BoundingBox
        {
            get { return m_mesh.BoundingBox; }
        }

        #endregion
    }
}
