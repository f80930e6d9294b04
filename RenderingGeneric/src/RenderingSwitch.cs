namespace RenderingGeneric
{
    /// <summary>
    /// On/off flag shared by passes and steps. Several passes or steps holding the same switch go
    /// on and off together.
    /// </summary>
    public class RenderingSwitch
    {
        private bool isActive = true;

        public RenderingSwitch()
        {
        }

        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }
    }
}
