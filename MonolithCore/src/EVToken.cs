/*
 * Turns expression text into an evaluable tree through passes run in order on the root token.
 * Build splits the text into NUMBER, NAME, OPERATOR, COMMA and COLON tokens, with a nested GROUP
 * per parenthesis. Regroup resolves names against the static Functions registry and binds
 * operators to operands with a small recursive descent parser. Cleanup collapses one-token groups
 * and unary plus. ConvertToExpression walks the result into EVExpression nodes, registering
 * variables with the Evaluator and optionally folding constant branches. The Functions list is
 * filled once by the static constructor and shared by every token; FindFunction and FindOperator
 * search it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MonolithCore
{
    public enum EVTOKENTYPE
    {
        NONE,       // nothing usable: converts to an invalid node
        GROUP,      // parenthesis, or the whole expression
        NUMBER,
        NAME,
        OPERATOR,   // + - * / % ^, one child when unary, two when binary
        COMMA,
        COLON,
        LIST,       // comma separated items
        FUNCTION,   // name of a function, child 0 holds its arguments
        CONSTANT,   // named constant such as pi
        VARIABLE,
        DEFINITION  // name:(value, min, max), a variable with its UI range
    }

    /// <summary>
    /// Parse tree of an expression string. Build splits the text into tokens, with parentheses as
    /// nested groups; Regroup binds names to functions, constants and variables and operators to
    /// their operands by precedence (^ right to left, then unary signs, then * / %, then + -);
    /// Cleanup drops groups holding one token; ConvertToExpression makes the EVExpression tree.
    /// </summary>
    public class EVToken
    {
        /// <summary>
        /// Operators, named constants and functions the expressions can use, looked up by name
        /// (operators also by symbol).
        /// </summary>
        public static List<EVXFunctionWrapper> Functions = new List<EVXFunctionWrapper>();

        /// <summary>
        /// Registration order matters: FindFunction returns the first entry whose name matches, and
        /// FindOperator the first whose symbol and arity match.
        /// </summary>
        static EVToken()
        {
            Functions.Add(new EVXFunctionOperatorWrapper("add", EVARGUMENTTYPE.F2, (Function2Delegate)((a, b) => a + b), "+"));
            Functions.Add(new EVXFunctionOperatorWrapper("sub", EVARGUMENTTYPE.F2, (Function2Delegate)((a, b) => a - b), "-"));
            Functions.Add(new EVXFunctionOperatorWrapper("mul", EVARGUMENTTYPE.F2, (Function2Delegate)((a, b) => a * b), "*"));
            Functions.Add(new EVXFunctionOperatorWrapper("div", EVARGUMENTTYPE.F2, (Function2Delegate)((a, b) => a / b), "/"));
            Functions.Add(new EVXFunctionOperatorWrapper("mod", EVARGUMENTTYPE.F2, (Function2Delegate)((a, b) => a % b), "%"));
            Functions.Add(new EVXFunctionOperatorWrapper("pow", EVARGUMENTTYPE.F2, (Function2Delegate)Math.Pow, "^"));
            // Shares the symbol "-" with sub; FindOperator tells them apart by argument type, F1
            // for unary and F2 for binary.
            Functions.Add(new EVXFunctionOperatorWrapper("neg", EVARGUMENTTYPE.F1, (Function1Delegate)(a => -a), "-"));

            // CONST entries become CONSTANT tokens in Regroup, and conversion calls the delegate
            // once to store a fixed value.
            Functions.Add(new EVXFunctionWrapper("pi", EVARGUMENTTYPE.CONST, (Function0Delegate)(() => Math.PI)));
            Functions.Add(new EVXFunctionWrapper("e", EVARGUMENTTYPE.CONST, (Function0Delegate)(() => Math.E)));

            // Registered as F0, so Regroup accepts both "rnd" and "rnd()".
            Functions.Add(new EVXFunctionWrapper("rnd", EVARGUMENTTYPE.F0, (Function0Delegate)ThreadSafeRandom.NextDouble));

            Functions.Add(new EVXFunctionWrapper("sin", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Sin));
            Functions.Add(new EVXFunctionWrapper("cos", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Cos));
            Functions.Add(new EVXFunctionWrapper("tan", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Tan));
            Functions.Add(new EVXFunctionWrapper("asin", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Asin));
            Functions.Add(new EVXFunctionWrapper("acos", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Acos));
            Functions.Add(new EVXFunctionWrapper("atan", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Atan));
            Functions.Add(new EVXFunctionWrapper("sinh", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Sinh));
            Functions.Add(new EVXFunctionWrapper("cosh", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Cosh));
            Functions.Add(new EVXFunctionWrapper("tanh", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Tanh));
            Functions.Add(new EVXFunctionWrapper("exp", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Exp));
            Functions.Add(new EVXFunctionWrapper("log", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Log));
            Functions.Add(new EVXFunctionWrapper("log10", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Log10));
            Functions.Add(new EVXFunctionWrapper("sqrt", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Sqrt));
            Functions.Add(new EVXFunctionWrapper("abs", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Abs));
            Functions.Add(new EVXFunctionWrapper("floor", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Floor));
            Functions.Add(new EVXFunctionWrapper("ceil", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Ceiling));
            Functions.Add(new EVXFunctionWrapper("round", EVARGUMENTTYPE.F1, (Function1Delegate)Math.Round));
            // Math.Sign returns an int, so the lambda wraps it to fit the double-returning
            // delegate.
            Functions.Add(new EVXFunctionWrapper("sign", EVARGUMENTTYPE.F1, (Function1Delegate)(a => Math.Sign(a))));

            Functions.Add(new EVXFunctionWrapper("atan2", EVARGUMENTTYPE.F2, (Function2Delegate)Math.Atan2));

            // if(c, a, b) gives a where c is positive, else b
            Functions.Add(new EVXFunctionWrapper("if", EVARGUMENTTYPE.F3, (Function3Delegate)((c, a, b) => c > 0 ? a : b)));
            // clamp(5, 0, 1): 5 < 0 is false, 5 > 1 is true, so the result is 1.
            Functions.Add(new EVXFunctionWrapper("clamp", EVARGUMENTTYPE.F3, (Function3Delegate)((x, a, b) => x < a ? a : (x > b ? b : x))));

            // LIST entries take any number of arguments; ConvertFunction skips its argument count
            // check for them.
            Functions.Add(new EVXFunctionWrapper("min", EVARGUMENTTYPE.LIST, (FunctionListDelegate)ListMin));
            Functions.Add(new EVXFunctionWrapper("max", EVARGUMENTTYPE.LIST, (FunctionListDelegate)ListMax));
            Functions.Add(new EVXFunctionWrapper("sum", EVARGUMENTTYPE.LIST, (FunctionListDelegate)ListSum));
            // Without the guard an empty list would give 0 / 0, which is NaN; avg() gives 0
            // instead.
            Functions.Add(new EVXFunctionWrapper("avg", EVARGUMENTTYPE.LIST, (FunctionListDelegate)(l => l.Count == 0 ? 0.0 : ListSum(l) / l.Count)));
        }

        /// <summary>
        /// Starts at +infinity, so an empty list yields +infinity; min(3, 1, 2) steps through 3,
        /// then 1, then stays 1.
        /// </summary>
        static double ListMin(EVXList l)
        {
            double r = double.PositiveInfinity;
            for (int i = 0; i < l.Count; i++) r = Math.Min(r, l[i]);
            return r;
        }

        /// <summary>
        /// Starts at -infinity, so an empty list yields -infinity.
        /// </summary>
        static double ListMax(EVXList l)
        {
            double r = double.NegativeInfinity;
            for (int i = 0; i < l.Count; i++) r = Math.Max(r, l[i]);
            return r;
        }

        static double ListSum(EVXList l)
        {
            double r = 0.0;
            for (int i = 0; i < l.Count; i++) r += l[i];
            return r;
        }

        /// <summary>
        /// Exact, case-sensitive linear search; null when no entry has the name.
        /// </summary>
        public static EVXFunctionWrapper FindFunction(string _name)
        {
            foreach (EVXFunctionWrapper f in Functions)
                if (f.Name == _name) return f;
            return null;
        }

        /// <summary>
        /// "-" returns sub with _unary false and neg with _unary true; "+" has no unary entry, so
        /// it returns null.
        /// </summary>
        public static EVXFunctionOperatorWrapper FindOperator(string _symbol, bool _unary)
        {
            EVARGUMENTTYPE t = _unary ? EVARGUMENTTYPE.F1 : EVARGUMENTTYPE.F2;
            foreach (EVXFunctionWrapper f in Functions)
            {
                EVXFunctionOperatorWrapper o = f as EVXFunctionOperatorWrapper;
                if (o != null && o.Symbol == _symbol && o.ArgumentType == t) return o;
            }
            return null;
        }

        /// <summary>
        /// A new token is a GROUP so Build can fill it. Text keeps the source text, Number the
        /// parsed value of a NUMBER, FunctionDef is set by Regroup for FUNCTION and CONSTANT.
        /// Children holds operands, arguments or group items, depending on Type.
        /// </summary>
        public EVTOKENTYPE Type = EVTOKENTYPE.GROUP;
        public string Text = "";
        public double Number = 0.0;
        public EVXFunctionWrapper FunctionDef = null;
        public List<EVToken> Children = new List<EVToken>();

        public EVToken()
        {
        }

        public EVToken(EVTOKENTYPE _type, string _text)
        {
            Type = _type;
            Text = _text;
        }

        #region Build

        /// <summary>
        /// Makes this token the group of the tokens in _str from _start to _end, both included.
        /// An unclosed parenthesis runs to _end; a stray closing one and unknown characters are
        /// skipped.
        /// </summary>
        public void Build(Evaluator ev, string _str, int _start, int _end)
        {
            // Reset, so rebuilding a token drops whatever it held before.
            Type = EVTOKENTYPE.GROUP;
            Children.Clear();

            int i = _start;
            while (i <= _end)
            {
                char c = _str[i];
                // Parentheses matched by FindClosing are jumped over, so only unmatched closing
                // ones reach this branch.
                if (char.IsWhiteSpace(c) || c == ')')
                {
                    i++;
                }
                else if (c == '(')
                {
                    // For "(1+2)*3" with the parenthesis at 0, FindClosing returns 4 and the child
                    // group is built from 1 to 3.
                    int close = FindClosing(_str, i, _end);
                    EVToken g = new EVToken();
                    // For "()" the range is empty, so the loop never runs and the group has no
                    // children; rnd() relies on this.
                    g.Build(ev, _str, i + 1, close - 1);
                    Children.Add(g);
                    i = close + 1;
                }
                else if (char.IsDigit(c) || c == '.')
                {
                    // Takes digits and dots only; "1.2.3" is read as one token, fails to parse and
                    // becomes NONE.
                    int j = i;
                    while (j <= _end && (char.IsDigit(_str[j]) || _str[j] == '.')) j++;
                    // exponent: e5, e-5, e+5
                    if (j < _end && _str[j] == 'e')
                    {
                        int k = j + 1;
                        if ((_str[k] == '-' || _str[k] == '+') && k < _end) k++;
                        if (char.IsDigit(_str[k]))
                        {
                            j = k;
                            while (j <= _end && char.IsDigit(_str[j])) j++;
                        }
                    }
                    EVToken t = new EVToken(EVTOKENTYPE.NUMBER, _str.Substring(i, j - i));
                    // The invariant culture makes '.' the decimal separator whatever the user's
                    // locale is.
                    if (!double.TryParse(t.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out t.Number))
                        t.Type = EVTOKENTYPE.NONE;
                    Children.Add(t);
                    i = j;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    // A name starts with a letter or underscore and goes on through letters,
                    // digits and underscores, so "x2" is one name.
                    int j = i;
                    while (j <= _end && (char.IsLetterOrDigit(_str[j]) || _str[j] == '_')) j++;
                    Children.Add(new EVToken(EVTOKENTYPE.NAME, _str.Substring(i, j - i)));
                    i = j;
                }
                else
                {
                    // Any other character, for example '#', is dropped without a token.
                    if (c == ',') Children.Add(new EVToken(EVTOKENTYPE.COMMA, ","));
                    else if (c == ':') Children.Add(new EVToken(EVTOKENTYPE.COLON, ":"));
                    else if ("+-*/%^".IndexOf(c) >= 0) Children.Add(new EVToken(EVTOKENTYPE.OPERATOR, c.ToString()));
                    i++;
                }
            }
        }

        /// <summary>
        /// Counts nesting depth from the opening parenthesis. When it is unclosed, _end + 1 is
        /// returned, so the group runs to _end and the caller's index moves past the range.
        /// </summary>
        static int FindClosing(string _str, int _open, int _end)
        {
            int depth = 0;
            for (int i = _open; i <= _end; i++)
            {
                if (_str[i] == '(') depth++;
                else if (_str[i] == ')')
                {
                    depth--;
                    if (depth == 0) return i;
                }
            }
            return _end + 1;
        }

        #endregion

        #region Regroup

        /// <summary>
        /// Inner groups first. Afterwards a group holds one token (the root of its expression) or
        /// is a LIST of one root per comma separated part.
        /// </summary>
        public void Regroup(Evaluator ev)
        {
            // Inner groups go first, so an argument group is already a LIST or a one-root group
            // when IsGroup checks it below.
            foreach (EVToken t in Children)
                if (t.Type == EVTOKENTYPE.GROUP) t.Regroup(ev);

            List<EVToken> seq = new List<EVToken>();
            for (int i = 0; i < Children.Count; i++)
            {
                EVToken t = Children[i];
                if (t.Type == EVTOKENTYPE.NAME)
                {
                    EVToken next = i + 1 < Children.Count ? Children[i + 1] : null;
                    EVToken next2 = i + 2 < Children.Count ? Children[i + 2] : null;
                    EVXFunctionWrapper def = FindFunction(t.Text);

                    // "a:(0.5, 0, 1)" turns the name into a DEFINITION holding the group; i += 2
                    // skips the colon and the group. This test comes before the function lookup,
                    // so a registered name followed by a colon and a group is also a definition.
                    if (next != null && next.Type == EVTOKENTYPE.COLON && IsGroup(next2))
                    {
                        t.Type = EVTOKENTYPE.DEFINITION;
                        t.Children.Add(next2);
                        i += 2;
                    }
                    else if (def != null && def.TakesArguments)
                    {
                        // A function that takes arguments but has no group after it becomes NONE
                        // and converts to an invalid node.
                        if (IsGroup(next))
                        {
                            t.Type = EVTOKENTYPE.FUNCTION;
                            t.FunctionDef = def;
                            t.Children.Add(next);
                            i++;
                        }
                        else t.Type = EVTOKENTYPE.NONE;
                    }
                    else if (def != null && def.IsConst)
                    {
                        t.Type = EVTOKENTYPE.CONSTANT;
                        t.FunctionDef = def;
                    }
                    else if (def != null)
                    {
                        // no arguments: rnd or rnd()
                        t.Type = EVTOKENTYPE.FUNCTION;
                        t.FunctionDef = def;
                        // Only an empty group is swallowed. In "rnd(1)" the group stays as a
                        // second atom after the function, and ParseSequence then rejects the part
                        // as leftover.
                        if (IsGroup(next) && next.Children.Count == 0) i++;
                    }
                    else t.Type = EVTOKENTYPE.VARIABLE;
                }
                // Tokens consumed with a name are skipped through i, so seq holds each function
                // with its group attached and no loose copy of it.
                seq.Add(t);
            }

            Children.Clear();
            // Splits on commas of this level only; inner commas were handled by each group's own
            // Regroup. "1, 2+3" becomes a LIST of the number 1 and a + holding 2 and 3.
            List<EVToken> part = new List<EVToken>();
            bool isList = false;
            foreach (EVToken t in seq)
            {
                // A trailing comma still makes a list. For "1," the last part is empty and parses
                // to null, and that null item later makes the EVXList invalid.
                if (t.Type == EVTOKENTYPE.COMMA)
                {
                    isList = true;
                    Children.Add(ParseSequence(part));
                    part.Clear();
                }
                else part.Add(t);
            }
            if (isList)
            {
                Children.Add(ParseSequence(part));
                Type = EVTOKENTYPE.LIST;
            }
            else if (part.Count > 0)
                Children.Add(ParseSequence(part));
        }

        static bool IsGroup(EVToken t)
        {
            return t != null && (t.Type == EVTOKENTYPE.GROUP || t.Type == EVTOKENTYPE.LIST);
        }

        /// <summary>
        /// A missing operand is left null, which makes the node invalid; tokens left over after
        /// the expression make the whole part invalid.
        /// </summary>
        static EVToken ParseSequence(List<EVToken> seq)
        {
            int i = 0;
            EVToken t = ParseSum(seq, ref i);
            if (i < seq.Count) return new EVToken(EVTOKENTYPE.NONE, "");
            return t;
        }

        /// <summary>
        /// An operator token counts only while it has no operands, so a token that already has
        /// operands acts as an atom.
        /// </summary>
        static bool IsOperator(List<EVToken> seq, int i, string symbols)
        {
            return i < seq.Count && seq[i].Type == EVTOKENTYPE.OPERATOR && seq[i].Children.Count == 0 && symbols.IndexOf(seq[i].Text) >= 0;
        }

        /// <summary>
        /// Left associative: "8-3-2" builds (8-3)-2, which is 3.
        /// </summary>
        static EVToken ParseSum(List<EVToken> seq, ref int i)
        {
            EVToken left = ParseProduct(seq, ref i);
            while (IsOperator(seq, i, "+-"))
            {
                EVToken op = seq[i++];
                EVToken right = ParseProduct(seq, ref i);
                op.Children.Add(left);
                op.Children.Add(right);
                left = op;
            }
            return left;
        }

        /// <summary>
        /// Same loop one level tighter, so "1+2*3" binds 2*3 first.
        /// </summary>
        static EVToken ParseProduct(List<EVToken> seq, ref int i)
        {
            EVToken left = ParseUnary(seq, ref i);
            while (IsOperator(seq, i, "*/%"))
            {
                EVToken op = seq[i++];
                EVToken right = ParseUnary(seq, ref i);
                op.Children.Add(left);
                op.Children.Add(right);
                left = op;
            }
            return left;
        }

        /// <summary>
        /// A unary sign covers a whole power: "-2^2" parses as neg(2^2), which is -4. Since
        /// ParseProduct reads its right side through here, "2*-3" also parses.
        /// </summary>
        static EVToken ParseUnary(List<EVToken> seq, ref int i)
        {
            if (IsOperator(seq, i, "+-"))
            {
                EVToken op = seq[i++];
                op.Children.Add(ParseUnary(seq, ref i));
                return op;
            }
            return ParsePower(seq, ref i);
        }

        /// <summary>
        /// The exponent is read through ParseUnary, which comes back here, so "2^3^2" is 2^(3^2),
        /// that is 512, and "2^-1" is 0.5.
        /// </summary>
        static EVToken ParsePower(List<EVToken> seq, ref int i)
        {
            EVToken b = ParseAtom(seq, ref i);
            if (IsOperator(seq, i, "^"))
            {
                EVToken op = seq[i++];
                EVToken x = ParseUnary(seq, ref i);
                op.Children.Add(b);
                op.Children.Add(x);
                return op;
            }
            return b;
        }

        /// <summary>
        /// Returns null without advancing when the operand is missing, so "3*" gets a null right
        /// operand. Every token that is not an operator counts as an atom, groups and NONE tokens
        /// included.
        /// </summary>
        static EVToken ParseAtom(List<EVToken> seq, ref int i)
        {
            if (i >= seq.Count || seq[i].Type == EVTOKENTYPE.OPERATOR) return null;
            return seq[i++];
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Replaces every child group of a single token by that token, and unary plus by its
        /// operand.
        /// </summary>
        public void Cleanup(Evaluator ev)
        {
            // Children are cleaned bottom-up before being unwrapped; the token the method is
            // called on is never unwrapped itself, so the root group stays and conversion handles
            // its one child.
            for (int i = 0; i < Children.Count; i++)
            {
                EVToken t = Children[i];
                if (t == null) continue;
                t.Cleanup(ev);
                // The loop removes nested layers: "((x))" becomes x. A lone "+" has a null
                // operand, so t ends up null and null is stored.
                while (t != null && ((t.Type == EVTOKENTYPE.GROUP && t.Children.Count == 1)
                    || (t.Type == EVTOKENTYPE.OPERATOR && t.Text == "+" && t.Children.Count == 1)))
                    t = t.Children[0];
                Children[i] = t;
            }
        }

        #endregion

        #region Conversion

        /// <summary>
        /// Names become variables of ev (made with UI when new); a definition also sets the value,
        /// Min and Max of its variable. With _foldConstants every valid constant branch is
        /// evaluated once and replaced by its value.
        /// </summary>
        public EVExpression ConvertToExpression(Evaluator ev, bool _foldConstants)
        {
            EVExpression x = null;
            switch (Type)
            {
                // An empty group such as "()" yields null, which makes its parent node invalid.
                case EVTOKENTYPE.GROUP:
                    if (Children.Count == 1) x = Convert(Children[0], ev, _foldConstants);
                    break;
                case EVTOKENTYPE.NUMBER:
                    x = new EVXConstant() { Value = Number };
                    break;
                case EVTOKENTYPE.CONSTANT:
                    // The delegate is called here, so the constant's value is fixed at conversion
                    // time.
                    x = new EVXNamedConstant(FunctionDef) { Value = ((Function0Delegate)FunctionDef.Function)() };
                    break;
                case EVTOKENTYPE.VARIABLE:
                    x = new EVXVariable() { VarDefinition = ev.AddVariable(Text, true) };
                    break;
                case EVTOKENTYPE.DEFINITION:
                    {
                        EVVariableDef d = ev.AddVariable(Text, true);
                        // Arguments are value, min and max in that order; more than three are
                        // ignored. Each one is converted with folding and evaluated at once, and
                        // an invalid one leaves that setting as it was. "a:(1/2, 0, 2)" sets Value
                        // 0.5, Min 0 and Max 2.
                        List<EVToken> args = Arguments(Children[0]);
                        for (int k = 0; k < args.Count && k < 3 && d != null; k++)
                        {
                            EVExpression a = Convert(args[k], ev, true);
                            if (a == null || !a.IsValid) continue;
                            a.Eval();
                            if (k == 0) d.Value = a.Value;
                            else if (k == 1) d.Min = a.Value;
                            else d.Max = a.Value;
                        }
                        x = new EVXVariable() { VarDefinition = d };
                    }
                    break;
                case EVTOKENTYPE.FUNCTION:
                    x = ConvertFunction(ev, _foldConstants);
                    break;
                case EVTOKENTYPE.OPERATOR:
                    if (Children.Count == 1)
                    {
                        // "-" finds neg. "+" has no unary entry, so its operand is converted
                        // directly; Cleanup has normally removed unary plus already.
                        EVXFunctionWrapper op = FindOperator(Text, true);
                        if (op == null) x = Convert(Children[0], ev, _foldConstants);
                        else x = new EVXFunction1() { FunctionDef = op, Function = (Function1Delegate)op.Function, Arg = Convert(Children[0], ev, _foldConstants) };
                    }
                    else if (Children.Count == 2)
                    {
                        EVXFunctionWrapper op = FindOperator(Text, false);
                        x = new EVXFunction2() { FunctionDef = op, Function = (Function2Delegate)op.Function, Arg0 = Convert(Children[0], ev, _foldConstants), Arg1 = Convert(Children[1], ev, _foldConstants) };
                    }
                    else x = new EVXFunction0();
                    break;
                case EVTOKENTYPE.LIST:
                    {
                        EVXList l = new EVXList();
                        foreach (EVToken t in Children) l.Items.Add(Convert(t, ev, _foldConstants));
                        x = l;
                    }
                    break;
                default:
                    // invalid: never valid, never constant
                    x = new EVXFunction0();
                    break;
            }

            // When every part is constant and valid, the branch is evaluated once and replaced.
            // "2*pi" becomes a single constant, about 6.283, while "2*x" stays a tree. Existing
            // constants are not wrapped again.
            if (_foldConstants && x != null && !(x is EVXConstant) && x.IsValid && x.IsConst)
            {
                x.Eval();
                x = new EVXConstant() { Value = x.Value };
            }
            return x;
        }

        /// <summary>
        /// Passes null through, so a missing operand stays null inside its parent node.
        /// </summary>
        static EVExpression Convert(EVToken t, Evaluator ev, bool _foldConstants)
        {
            if (t == null) return null;
            return t.ConvertToExpression(ev, _foldConstants);
        }

        /// <summary>
        /// The tokens of an argument list: the items of a LIST, none for an empty group, else the
        /// single token itself.
        /// </summary>
        static List<EVToken> Arguments(EVToken t)
        {
            if (t == null) return new List<EVToken>();
            // After Regroup a LIST's children are one root per comma separated part.
            if (t.Type == EVTOKENTYPE.LIST) return t.Children;
            if (t.Type == EVTOKENTYPE.GROUP) return t.Children;
            return new List<EVToken>() { t };
        }

        /// <summary>
        /// A call with a wrong number of arguments is invalid.
        /// </summary>
        EVExpression ConvertFunction(Evaluator ev, bool _foldConstants)
        {
            // A function without arguments has no group attached, so args is empty and the count
            // check passes.
            List<EVToken> args = Children.Count > 0 ? Arguments(Children[0]) : new List<EVToken>();
            EVXFunctionWrapper f = FunctionDef;
            // The numeric value of ArgumentType is compared with the number of arguments, so
            // sin(1, 2), which has two arguments for an F1 function, becomes an invalid node.
            int n = (int)f.ArgumentType;
            // LIST functions accept any count, so min() gets an empty list and yields +infinity.
            if (f.ArgumentType != EVARGUMENTTYPE.LIST && args.Count != n)
                return new EVXFunction0();

            switch (f.ArgumentType)
            {
                case EVARGUMENTTYPE.F0:
                    return new EVXFunction0() { FunctionDef = f, Function = (Function0Delegate)f.Function };
                case EVARGUMENTTYPE.F1:
                    return new EVXFunction1() { FunctionDef = f, Function = (Function1Delegate)f.Function, Arg = Convert(args[0], ev, _foldConstants) };
                case EVARGUMENTTYPE.F2:
                    return new EVXFunction2() { FunctionDef = f, Function = (Function2Delegate)f.Function, Arg0 = Convert(args[0], ev, _foldConstants), Arg1 = Convert(args[1], ev, _foldConstants) };
                case EVARGUMENTTYPE.F3:
                    return new EVXFunction3() { FunctionDef = f, Function = (Function3Delegate)f.Function, Arg0 = Convert(args[0], ev, _foldConstants), Arg1 = Convert(args[1], ev, _foldConstants), Arg2 = Convert(args[2], ev, _foldConstants) };
                case EVARGUMENTTYPE.LIST:
                    {
                        EVXList l = new EVXList();
                        foreach (EVToken t in args) l.Items.Add(Convert(t, ev, _foldConstants));
                        return new EVXFunctionList() { FunctionDef = f, Function = (FunctionListDelegate)f.Function, Args = l };
                    }
            }
            // Reached for argument types without a case here, such as CONST.
            return new EVXFunction0();
        }

        #endregion
    }
}
