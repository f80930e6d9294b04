namespace RenderingGeneric
{
    /// <summary>
    /// Base of the nodes of the program's object tree; MLRootTreeNode, the tree's root node,
    /// derives from it. Nothing in the program adds members to it yet.
    /// </summary>
    public class MLTreeNode
    {
    }
}
