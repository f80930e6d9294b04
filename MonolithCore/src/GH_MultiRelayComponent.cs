/*
 * Evaluates expression trees built from these node classes. Each node stores its result in Value.
 * Eval first evaluates a node's arguments, then passes their Values to a delegate, so the tree is
 * computed bottom-up and every child is evaluated again on each call. IsConst is combined upward
 * through the same tree, while IsValid checks only the node itself. EVXFunctionWrapper pairs a
 * name and an argument-kind tag with an untyped function object, and function nodes refer back to
 * it.
 */
using System;
using System.Numerics;

using Rhino;
using Rhino.Geometry;

using System.Windows;

namespace MonolithCore
{
    /// <summary>
    /// Base node whose Eval does nothing, so Value keeps whatever was last set, starting at 0.
    /// </summary>
    public class EVExpression
    {

        /// <summary>
        /// Result of the most recent Eval, or a value set directly, since the setter is public.
        /// </summary>
        protected double value = 0;

        public virtual bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// Overrides compute Value here; callers read Value only after calling Eval.
        /// </summary>
        public virtual void Eval()
        {
        }

        public virtual bool IsConst
        {
            get { return true; }
        }

        public double Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }

    /// <summary>
    /// Leaf node that copies its value from a shared variable definition on each Eval, so a changed
    /// definition shows up on the next evaluation.
    /// </summary>
    public class EVXVariable : EVExpression
    {
        protected EVVariableDef varDefinition = null;

        public override bool IsValid
        {
            get { return VarDefinition != null; }
        }

        /// <summary>
        /// With no definition bound, Value stays unchanged instead of being reset.
        /// </summary>
        public override void Eval()
        {
            if(VarDefinition!=null)
                Value = VarDefinition.Value;
        }

        /// <summary>
        /// Reports constant only while no definition is bound; once bound, parents that depend on
        /// it stop reporting constant.
        /// </summary>
        public override bool IsConst
        {
            get { return VarDefinition == null; }
        }

        public EVVariableDef VarDefinition
        {
            get { return varDefinition; }
            set { varDefinition = value; }
        }
    }

    public class EVXConstant : EVExpression
    {
        public override bool IsConst
        {
            get { return true; }
        }

        public override void Eval()
        {
            
        }
    }

    /// <summary>
    /// Constant that also keeps the function wrapper it came from.
    /// </summary>
    public class EVXNamedConstant : EVXConstant
    {
        /// <summary>
        /// The field initializer reads EVToken.Functions[0] on every construction, before the
        /// constructor replaces it with f.
        /// </summary>
        protected EVXFunctionWrapper functionDef = EVToken.Functions[0];

        public EVXNamedConstant(EVXFunctionWrapper f)
        {
            functionDef = f;
        }

        public EVXFunctionWrapper FunctionDef
        {
            get { return functionDef; }
            set { functionDef = value; }
        }
    }

    public class EVXFunction : EVExpression
    {
        protected EVXFunctionWrapper functionDef = EVToken.Functions[0];
        public EVXFunctionWrapper FunctionDef
        {
            get { return functionDef; }
            set { functionDef = value; }
        }
    }

    /// <summary>
    /// Two-argument node. For example, with a delegate that adds, Arg0 set to 2 and Arg1 a variable
    /// whose definition holds 3, Eval yields Value 5.
    /// </summary>
    public class EVXFunction2 : EVXFunction
    {
        protected Function2Delegate function = null;
        protected EVExpression arg0 = null;
        protected EVExpression arg1 = null;

        public override bool IsValid
        {
            get { return Function != null && Arg0 != null && Arg1 != null; }
        }

        /// <summary>
        /// Returns early when the delegate or either argument is missing, so Value keeps its old
        /// result.
        /// </summary>
        public override void Eval()
        {
            if (!IsValid)
                return;

            Arg0.Eval();
            Arg1.Eval();
            Value = Function(Arg0.Value, Arg1.Value);
        }

        /// <summary>
        /// A missing argument counts as constant here, so this can be true even while IsValid is
        /// false.
        /// </summary>
        public override bool IsConst
        {
            get { return ((Arg0 == null) || Arg0.IsConst) &&((Arg1 == null) || Arg1.IsConst); }
        }

        public Function2Delegate Function
        {
            get { return function; }
            set { function = value; }
        }


        public EVExpression Arg0
        {
            get { return arg0; }
            set { arg0 = value; }
        }

        public EVExpression Arg1
        {
            get { return arg1; }
            set { arg1 = value; }
        }
    }

    public class EVXFunction3 : EVXFunction
    {
        protected Function3Delegate function = null;
        protected EVExpression arg0 = null;
        protected EVExpression arg1 = null;
        protected EVExpression arg2 = null;

        public override bool IsValid
        {
            get { return Function != null && Arg0 != null && Arg1 != null && Arg2 != null; }
        }

        /// <summary>
        /// Arguments are evaluated in order 0, 1, 2 before the delegate runs.
        /// </summary>
        public override void Eval()
        {
            if (!IsValid)
                return;

            Arg0.Eval();
            Arg1.Eval();
            Arg2.Eval();
            Value = Function(Arg0.Value, Arg1.Value, Arg2.Value);
        }

        public override bool IsConst
        {
            get { return ((Arg0 == null) || Arg0.IsConst) && ((Arg1 == null) || Arg1.IsConst) && ((Arg2 == null) || Arg2.IsConst); }
        }

        public Function3Delegate Function
        {
            get { return function; }
            set { function = value; }
        }


        public EVExpression Arg0
        {
            get { return arg0; }
            set { arg0 = value; }
        }

        public EVExpression Arg1
        {
            get { return arg1; }
            set { arg1 = value; }
        }

        public EVExpression Arg2
        {
            get { return arg2; }
            set { arg2 = value; }
        }
    }

    /// <summary>
    /// Single-argument node, following the same evaluate-then-apply order as the two- and
    /// three-argument forms.
    /// </summary>
    public class EVXFunction1 : EVXFunction
    {
        protected Function1Delegate function = null;
        protected EVExpression arg = null;

        public override bool IsValid
        {
            get { return Function != null && Arg != null; }
        }

        public override void Eval()
        {
            if (!IsValid)
                return;
            Arg.Eval();
            Value = Function(Arg.Value);
        }

        public override bool IsConst
        {
            get { return (Arg == null) || Arg.IsConst; }
        }

        public Function1Delegate Function
        {
            get { return function; }
            set { function = value; }
        }

        public EVExpression Arg
        {
            get { return arg; }
            set { arg = value; }
        }
    }

    /// <summary>
    /// Node for a delegate with no arguments, called afresh on each Eval.
    /// </summary>
    public class EVXFunction0 : EVXFunction
    {
        protected Function0Delegate function = null;

        public override bool IsValid
        {
            get { return Function != null; }
        }

        public override void Eval()
        {
            if (!IsValid)
                return;
            Value = Function();
        }

        /// <summary>
        /// Always false, even when no delegate is set, so any tree containing this node never
        /// reports constant.
        /// </summary>
        public override bool IsConst
        {
            get { return false; }
        }

        public Function0Delegate Function
        {
            get { return function; }
            set { function = value; }
        }
    }

    /// <summary>
    /// Node whose delegate receives the whole argument list object rather than separate values.
    /// </summary>
    public class EVXFunctionList : EVXFunction
    {
        protected FunctionListDelegate function = null;
        protected EVXList args = null;

        public override bool IsValid
        {
            get { return Function != null && Args != null; }
        }

        /// <summary>
        /// The list is evaluated first, then handed to the delegate as is.
        /// </summary>
        public override void Eval()
        {
            if (!IsValid || args == null)
                return;
            args.Eval();

            Value = Function(args);
        }

        /// <summary>
        /// A missing list makes this false, unlike the fixed-arity nodes, where missing arguments
        /// count as constant.
        /// </summary>
        public override bool IsConst
        {
            get { return Args != null && Args.IsConst; }
        }


        public FunctionListDelegate Function
        {
            get { return function; }
            set { function = value; }
        }

        public EVXList Args
        {
            get { return args; }
            set { args = value; }
        }
    }


    /// <summary>
    /// Describes a callable by name and argument kind. Function holds an untyped object that
    /// callers must cast to the delegate type that matches ArgumentType.
    /// </summary>
    public class EVXFunctionWrapper
    {
        protected string name = "";
        protected EVARGUMENTTYPE argumentType;
        /// <summary>
        /// Stored as object so that one wrapper type can hold delegates of any arity.
        /// </summary>
        protected Object function;

        public EVXFunctionWrapper(string _name, EVARGUMENTTYPE _type, Object _func)
        {
            Name = _name;
            ArgumentType = _type;
            Function = _func;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public EVARGUMENTTYPE ArgumentType
        {
            get { return argumentType; }
            set { argumentType = value; }
        }

        public Object Function
        {
            get { return function; }
            set { function = value; }
        }

        /// <summary>
        /// True only for the CONST kind, which is how named constants are told apart from
        /// callables.
        /// </summary>
        public bool IsConst
        {
            get { return ArgumentType == EVARGUMENTTYPE.CONST; }
        }

        /// <summary>
        /// True for every kind except CONST and F0, so zero-argument functions and constants both
        /// report that they take no arguments.
        /// </summary>
        public bool TakesArguments
        {
            get { return ArgumentType != EVARGUMENTTYPE.CONST && ArgumentType != EVARGUMENTTYPE.F0; }
        }
    }

    /// <summary>
    /// Wrapper that also carries a textual operator symbol alongside the name.
    /// </summary>
    public class EVXFunctionOperatorWrapper : EVXFunctionWrapper
    {
        protected string symbol;

        public EVXFunctionOperatorWrapper(string _name, EVARGUMENTTYPE _type, Object _func, string _symbol)
            : base(_name, _type, _func)
        {
            symbol = _symbol;
        }

        public string Symbol
        {
            get { return symbol; }
            set { symbol = value; }
        }
    }
}
