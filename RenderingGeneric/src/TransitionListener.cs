namespace RenderingGeneric
{
    /// <summary>
    /// An owner of animated properties that wants to hear of each step written to them.
    /// </summary>
    public interface TransitionListener
    {
        void TransitionVariableChanged(TransitionVariable variable);
    }
}
