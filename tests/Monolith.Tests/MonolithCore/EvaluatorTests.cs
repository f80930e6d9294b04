/*
 * Runs the formula evaluator on operator precedence, inline parameter definitions and malformed
 * input, which must give 0. It also covers variables shared between evaluators and the preset
 * formulas. Every evaluator starts from WithCoordinates, so coordinate names are known beforehand
 * and never become UI parameters.
 */
using System;
using MonolithCore;
using Xunit;

namespace Monolith.Tests.MonolithCore
{
    /// <summary>
    /// The formula evaluator of the function filters: parsing, parameters, shared variables.
    /// </summary>
    public class EvaluatorTests
    {
        /// <summary>
        /// A single owner object is used for every variable that WithCoordinates registers.
        /// </summary>
        static readonly object Owner = new object();

        /// <summary>
        /// These names are registered before any formula is built, so formulas can use them without
        /// defining them.
        /// </summary>
        static Evaluator WithCoordinates()
        {
            var ev = new Evaluator();
            foreach (var n in new[] { "x", "y", "z", "u", "v", "w", "r", "d", "s", "ruv", "phi", "theta" })
                ev.AddVariable(n, Owner, false);
            return ev;
        }

        [Fact]
        public void Formula_WithAParameterDefinition_EvaluatesByPrecedenceAndFollowsItsVariables()
        {
            var ev = WithCoordinates();
            // -2^2 gives -4, so the unary minus binds looser than ^. atan2(1,1)*4 is pi.
            // k:(5,0,10) defines k = 5 with range 0 to 10, and times x = 2 gives 10. max over
            // three arguments gives 3.
            ev.Expression = "-2^2 + atan2(1,1)*4 + k:(5,0,10)*x - max(1,3,2)";
            ev.SetVariable("x", 2);
            Assert.Equal(-4 + Math.PI + 10 - 3, ev.Evaluate(), 12);

            // the definition made a UI parameter with its value and range; x stays hidden
            var k = Assert.Single(ev.OVariables);
            Assert.Equal("k", k.Name);
            Assert.Equal(new[] { 5.0, 0, 10 }, new[] { k.Value, k.Min, k.Max });

            // A new Value is used at the next Evaluate: k * x becomes 1 * 2 = 2.
            k.Value = 1;
            Assert.Equal(-4 + Math.PI + 2 - 3, ev.Evaluate(), 12);
        }

        [Fact]
        public void MalformedOrUndefinedResults_EvaluateToZero()
        {
            var ev = WithCoordinates();
            // The five cases are a trailing operator, two numbers with no operator between them, a
            // function without arguments, too few arguments, and a root of a negative number. Each
            // must evaluate to 0 rather than throw.
            foreach (var f in new[] { "2*", "1 2", "sin", "atan2(1)", "sqrt(-1)" })
            {
                ev.Build(f);
                Assert.Equal(0.0, ev.Evaluate());
            }
        }

        [Fact]
        public void SharedVariables_SurviveWhileAnotherEvaluatorStillUsesThem()
        {
            var u = WithCoordinates();
            // v is built from u, so a, defined in u's formula as 3, is visible to v, and 3 + 1 =
            // 4.
            var v = new Evaluator(u);
            u.Build("a:(3,0,5)*u");
            v.Build("a+1");
            Assert.Equal(4.0, v.Evaluate());

            u.Build("u");
            // u no longer uses a, but v still does, so a is kept.
            Assert.NotNull(u.GetVariable("a"));
            v.Build("2");
            // Once neither evaluator uses a, it is removed, while the registered u stays.
            Assert.Null(u.GetVariable("a"));
            Assert.NotNull(u.GetVariable("u"));
        }

        [Fact]
        public void EveryPresetFormula_BuildsAValidExpression()
        {
            // Each preset must build a valid root expression, and f.Name in the message names the
            // one that fails.
            foreach (var f in FunctionFormula.Formulas)
            {
                var ev = WithCoordinates();
                ev.Build(f.Formula);
                Assert.True(ev.RootExpression != null && ev.RootExpression.IsValid, f.Name);
            }
            // gyroid at u, v, w = 0.3, 0.2, 0.1 with all frequencies 1
            var g = WithCoordinates();
            g.Build(FunctionFormula.Formulas[0].Formula);
            g.SetVariable("u", 0.3); g.SetVariable("v", 0.2); g.SetVariable("w", 0.1);
            // The expected value is worked out directly from the sine and cosine terms.
            double e = Math.Sin(0.3) * Math.Cos(0.2) + Math.Sin(0.2) * Math.Cos(0.1) + Math.Sin(0.1) * Math.Cos(0.3);
            Assert.Equal(e, g.Evaluate(), 12);
        }
    }
}
