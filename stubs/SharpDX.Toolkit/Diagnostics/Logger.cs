// Stand-in for SharpDX.Toolkit.Diagnostics (not served by any registry): the log the effect
// compiler stand-in writes its errors to. Only the members RenderingEngineDX reads are declared.
using System.Collections.Generic;

namespace SharpDX.Toolkit.Diagnostics
{
    public class LogMessage
    {
        internal LogMessage(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public class Logger
    {
        public readonly List<LogMessage> Messages = new List<LogMessage>();

        public bool HasErrors { get; private set; }

        public void Error(string message)
        {
            HasErrors = true;
            Messages.Add(new LogMessage(message));
        }
    }
}
