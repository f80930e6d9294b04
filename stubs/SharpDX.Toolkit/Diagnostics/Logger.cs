// Stand-in for SharpDX.Toolkit.Diagnostics (not served by any registry): the log of an effect
// compiler result. Only the members RenderingEngineDX reads are declared.
using System.Collections.Generic;

namespace SharpDX.Toolkit.Diagnostics
{
    public class LogMessage
    {
        private LogMessage()
        {
        }

        public string Text { get; private set; }
    }

    public class Logger
    {
        public readonly List<LogMessage> Messages = new List<LogMessage>();
    }
}
