/*
 * Subclasses the rendering library's tree node without adding any members.
 */
using MonolithLib;

using CGeometrica;

namespace MonolithCore
{
    public class MLRootTreeNode : RenderingGeneric.MLTreeNode
    {
    }
}
