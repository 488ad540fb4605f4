/*
 * Options for IRenderDevice.UpdateCompiledMesh; None is its only value.
 */
namespace SolriTo.Graphics.Rendering
{
    public enum UpdateCompiledMeshOptions
    {
        None
    }
}
