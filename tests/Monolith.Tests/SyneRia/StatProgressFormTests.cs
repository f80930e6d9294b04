using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using SyneRia;
using Xunit;

namespace Monolith.Tests.SyneRia
{
    public class StatProgressFormTests
    {
        [Fact]
        public void ProgressWindow_OpensLogsAnalysisAndInterruptsOnClose()
        {
            var sys = new StatSystem3D();
            sys.LaunhProgressWindow();
            var sw = Stopwatch.StartNew();
            StatProgressForm form;
            // The window is built on its own thread: wait until it belongs to that thread and its
            // message loop answers, so the calls below are marshalled to it.
            while (((form = sys.LogForm) == null || !form.InvokeRequired || !form.Visible) && sw.Elapsed.TotalSeconds < 20)
                Thread.Sleep(50);
            Assert.NotNull(form);
            form.Invoke((MethodInvoker)(() => { }));
            Assert.True(form.Visible);

            // One optimization step with its analysis, as the solvers report them.
            sys.StartOptimization(1);
            sys.StartAnalysis();
            sys.EndAnalysis(0);
            sys.EndOptimization();
            string log = (string)form.Invoke((Func<string>)(() => form.TextLog.Text));
            Assert.Contains("Complete in", log);
            Assert.Contains("OptTime", log);
            Assert.Equal(1.0, form.uiProgressBar1.Value);

            form.Invoke((MethodInvoker)(() => form.Close()));
            while (sys.LogForm != null && sw.Elapsed.TotalSeconds < 30)
                Thread.Sleep(50);
            Assert.Null(sys.LogForm);
            Assert.True(sys.Interrupt);
        }
    }
}
