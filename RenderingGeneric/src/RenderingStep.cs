namespace RenderingGeneric
{
    /// <summary>
    /// One instruction of a RenderingPass chain: a delegate run with its pass, skipped while its
    /// switch is off.
    /// </summary>
    public class RenderingStep
    {
        public enum PASSCODES { OK = 0, HALT };

        public delegate PASSCODES PassDelegate(RenderingPass pass);

        public PassDelegate Function;
        public RenderingPass Pass;
        public RenderingSwitch Switch;

        public RenderingStep(PassDelegate _function, RenderingPass _pass, RenderingSwitch _switch)
        {
            Function = _function;
            Pass = _pass;
            Switch = _switch;
        }

        public PASSCODES Execute()
        {
            // A step with an inactive switch is skipped and lets the chain go on.
            if (Switch != null && !Switch.IsActive) return PASSCODES.OK;
            return Function(Pass);
        }
    }
}
