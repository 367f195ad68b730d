// Part of the Script# stand-in compiler: expressions, calls and the Lib mapping ([ScriptName], [InlineCode]).
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Operations;

namespace ScriptSharp;

public partial class Emitter
{
    string Expr(ExpressionSyntax e)
    {
        var constant = _model.GetConstantValue(e);
        if (constant.HasValue && e is not InterpolatedStringExpressionSyntax) return Constant(constant.Value);

        switch (e)
        {
            case LiteralExpressionSyntax lit:
                return lit.IsKind(SyntaxKind.DefaultLiteralExpression) ? DefaultValue(_model.GetTypeInfo(e).ConvertedType) : Constant(lit.Token.Value);
            case ParenthesizedExpressionSyntax p:
                return "(" + Expr(p.Expression) + ")";
            case CastExpressionSyntax c:
                return Expr(c.Expression);
            case ThisExpressionSyntax:
                return "this";
            case BaseExpressionSyntax:
                return "super";
            case IdentifierNameSyntax or GenericNameSyntax:
                return Name((SimpleNameSyntax)e);
            case MemberAccessExpressionSyntax ma:
                return MemberAccess(ma);
            case InvocationExpressionSyntax inv:
                return Invocation(inv);
            case ObjectCreationExpressionSyntax oc:
                return ObjectCreation(oc);
            case ElementAccessExpressionSyntax ea:
                return $"{Target(ea.Expression)}[{string.Join(", ", ea.ArgumentList.Arguments.Select(a => Expr(a.Expression)))}]";
            case AssignmentExpressionSyntax asg:
                return $"{Expr(asg.Left)} {asg.OperatorToken.Text} {Expr(asg.Right)}";
            case BinaryExpressionSyntax bin:
                return Binary(bin);
            case PrefixUnaryExpressionSyntax pre:
                return pre.OperatorToken.Text + Expr(pre.Operand);
            case PostfixUnaryExpressionSyntax post:
                return Expr(post.Operand) + post.OperatorToken.Text;
            case ConditionalExpressionSyntax ce:
                return $"{Expr(ce.Condition)} ? {Expr(ce.WhenTrue)} : {Expr(ce.WhenFalse)}";
            // Lambdas come out as arrow functions here, unlike Script#, which emits function
            // expressions, so inside them this keeps the enclosing method's value.
            case ParenthesizedLambdaExpressionSyntax pl:
                return $"({string.Join(", ", pl.ParameterList.Parameters.Select(p => Local(p.Identifier.Text)))}) => {LambdaBody(pl.Body)}";
            case SimpleLambdaExpressionSyntax sl:
                return $"({Local(sl.Parameter.Identifier.Text)}) => {LambdaBody(sl.Body)}";
            // Anonymous methods also become arrow functions here, unlike Script#, which emits
            // function expressions; a delegate written without a parameter list gives an arrow
            // with no parameters.
            case AnonymousMethodExpressionSyntax am:
                return $"({(am.ParameterList == null ? "" : string.Join(", ", am.ParameterList.Parameters.Select(p => Local(p.Identifier.Text))))}) => {LambdaBody(am.Block)}";
            case InterpolatedStringExpressionSyntax istr:
                return Interpolated(istr);
            case TypeOfExpressionSyntax tof:
                return TypeRef(_model.GetTypeInfo(tof.Type).Type);
            case ArrayCreationExpressionSyntax ac:
                return ac.Initializer != null ? "[" + string.Join(", ", ac.Initializer.Expressions.Select(Expr)) + "]" : "[]";
            case ImplicitArrayCreationExpressionSyntax iac:
                return "[" + string.Join(", ", iac.Initializer.Expressions.Select(Expr)) + "]";
            case AnonymousObjectCreationExpressionSyntax ao:
                return "{ " + string.Join(", ", ao.Initializers.Select(i => $"{i.NameEquals?.Name.Identifier.Text ?? ((IdentifierNameSyntax)i.Expression).Identifier.Text}: {Expr(i.Expression)}")) + " }";
            case CheckedExpressionSyntax ck:
                return Expr(ck.Expression);
        }
        Error(e.GetLocation(), $"expression {e.Kind()} is not supported");
        return "null";
    }

    string LambdaBody(CSharpSyntaxNode body)
    {
        if (body is BlockSyntax b)
        {
            string ind = "  ";
            return "{\n" + BlockInner(b, ind + "  ") + ind + "}";
        }
        return "(" + Expr((ExpressionSyntax)body) + ")";
    }

    string Interpolated(InterpolatedStringExpressionSyntax s)
    {
        var sb = new StringBuilder("`");
        foreach (var c in s.Contents)
        {
            if (c is InterpolatedStringTextSyntax t)
                sb.Append(t.TextToken.ValueText.Replace("\\", "\\\\").Replace("`", "\\`").Replace("${", "\\${"));
            else if (c is InterpolationSyntax i)
                sb.Append("${").Append(Expr(i.Expression)).Append('}');
        }
        return sb.Append('`').ToString();
    }

    string Binary(BinaryExpressionSyntax b)
    {
        string op = b.OperatorToken.Text;
        if (b.IsKind(SyntaxKind.IsExpression) || b.IsKind(SyntaxKind.AsExpression))
        {
            Error(b.GetLocation(), "'is' and 'as' have no script meaning");
            return "null";
        }
        if (op is "==" or "!=")
        {
            bool nullTest = IsNull(b.Left) || IsNull(b.Right);
            if (!nullTest) op += "=";
        }
        return $"{Expr(b.Left)} {op} {Expr(b.Right)}";
    }

    bool IsNull(ExpressionSyntax e)
    {
        var c = _model.GetConstantValue(e);
        return c.HasValue && c.Value == null;
    }

    /// <summary>An expression placed before "." or "[": wrapped in parentheses unless it is primary.</summary>
    string Target(ExpressionSyntax e)
    {
        string s = Expr(e);
        return Primary(e) ? s : "(" + s + ")";
    }

    bool Primary(ExpressionSyntax e)
    {
        while (e is CastExpressionSyntax c) e = c.Expression;
        if (_model.GetConstantValue(e) is { HasValue: true, Value: double or int or long or float }) return false;
        if (e is InvocationExpressionSyntax inv && IsScriptLiteral(inv)) return true; // already parenthesised
        return e is IdentifierNameSyntax or GenericNameSyntax or MemberAccessExpressionSyntax or InvocationExpressionSyntax
            or ElementAccessExpressionSyntax or ThisExpressionSyntax or BaseExpressionSyntax or ParenthesizedExpressionSyntax
            or LiteralExpressionSyntax or ArrayCreationExpressionSyntax or ImplicitArrayCreationExpressionSyntax
            or InterpolatedStringExpressionSyntax or ObjectCreationExpressionSyntax;
    }

    // ----------------------------------------------------------------------------------------------
    // names and member access

    string Name(SimpleNameSyntax n)
    {
        var info = _model.GetSymbolInfo(n);
        var sym = info.Symbol ?? info.CandidateSymbols.FirstOrDefault();
        switch (sym)
        {
            case ILocalSymbol or IParameterSymbol:
                return Local(sym.Name);
            case INamedTypeSymbol t:
                return TypeRef(t);
            case INamespaceSymbol ns:
                return ns.ToDisplayString();
            case IMethodSymbol m:
                return MethodGroup(m, null, n);
            case IFieldSymbol or IPropertySymbol:
                return sym.IsStatic ? StaticMember(sym) : MemberOn("this", sym);
        }
        Error(n.GetLocation(), $"cannot resolve '{n}'");
        return n.Identifier.Text;
    }

    string StaticMember(ISymbol sym)
    {
        if (sym is IPropertySymbol p && InlineOf(p) is { } tpl) return Template(tpl, null, new List<Arg>());
        return TypeRef(sym.ContainingType) + "." + MemberName(sym);
    }

    string MemberOn(string target, ISymbol sym)
    {
        if (sym is IPropertySymbol p && InlineOf(p) is { } tpl) return Template(tpl, target, new List<Arg>());
        return target + "." + MemberName(sym);
    }

    string InlineOf(IPropertySymbol p)
    {
        p = p.OriginalDefinition;
        if (!IsLib(p)) return null;
        return AttrArg(p, "InlineCodeAttribute") ?? (p.GetMethod != null ? AttrArg(p.GetMethod, "InlineCodeAttribute") : null);
    }

    string MemberAccess(MemberAccessExpressionSyntax ma)
    {
        // typeof(T).FullName is the type's dotted name
        if (ma.Expression is TypeOfExpressionSyntax tof && ma.Name.Identifier.Text == "FullName")
        {
            var t = _model.GetTypeInfo(tof.Type).Type;
            return Str(t.ContainingNamespace.IsGlobalNamespace ? t.Name : t.ContainingNamespace.ToDisplayString() + "." + t.Name);
        }
        var sym = _model.GetSymbolInfo(ma).Symbol ?? _model.GetSymbolInfo(ma.Name).Symbol;
        switch (sym)
        {
            case INamespaceSymbol ns:
                return ns.ToDisplayString();
            case INamedTypeSymbol t:
                return TypeRef(t);
            case IMethodSymbol m:
                return MethodGroup(m, ma.Expression, ma);
            case IFieldSymbol or IPropertySymbol:
                if (sym.IsStatic) return StaticMember(sym);
                return MemberOn(Target(ma.Expression), sym);
        }
        Error(ma.GetLocation(), $"cannot resolve '{ma}'");
        return "null";
    }

    /// <summary>A method used as a value: static ones as their dotted name, instance ones bound to their object.</summary>
    string MethodGroup(IMethodSymbol m, ExpressionSyntax target, SyntaxNode at)
    {
        if (m.ReducedFrom != null) { Error(at.GetLocation(), "extension methods cannot be used as values"); return "null"; }
        string name = MemberName(m);
        if (m.IsStatic) return TypeRef(m.ContainingType) + "." + name;
        if (target == null || target is ThisExpressionSyntax) return $"this.{name}.bind(this)";
        if (target is BaseExpressionSyntax) return $"super.{name}.bind(this)";
        return $"ss.bind({Expr(target)}, {Str(name)})";
    }

    // ----------------------------------------------------------------------------------------------
    // calls

    sealed class Arg
    {
        public IParameterSymbol Param;
        public List<string> Values = new();  // emitted expressions
        public bool Expanded;                 // params given as separate values
        public bool Missing;                  // optional parameter left out
        public bool Spread;                   // params given as one array
    }

    List<Arg> Arguments(IEnumerable<IArgumentOperation> ops)
    {
        var list = new List<Arg>();
        foreach (var a in ops.OrderBy(a => a.Parameter.Ordinal))
        {
            var arg = new Arg { Param = a.Parameter };
            switch (a.ArgumentKind)
            {
                case ArgumentKind.DefaultValue:
                    arg.Missing = true;
                    arg.Values.Add(a.Parameter.HasExplicitDefaultValue ? Constant(a.Parameter.ExplicitDefaultValue) : "undefined");
                    break;
                case ArgumentKind.ParamArray when a.Value is IArrayCreationOperation { IsImplicit: true } arr:
                    arg.Expanded = true;
                    if (arr.Initializer != null)
                        foreach (var v in arr.Initializer.ElementValues) arg.Values.Add(Expr((ExpressionSyntax)v.Syntax));
                    break;
                default:
                    arg.Values.Add(Expr(a.Syntax is ArgumentSyntax syn ? syn.Expression : (ExpressionSyntax)a.Syntax));
                    arg.Spread = a.ArgumentKind == ArgumentKind.ParamArray;
                    break;
            }
            list.Add(arg);
        }
        return list;
    }

    List<Arg> ArgsOf(SyntaxNode call)
    {
        var op = _model.GetOperation(call);
        IEnumerable<IArgumentOperation> items = op switch
        {
            IInvocationOperation i => i.Arguments,
            IObjectCreationOperation o => o.Arguments,
            IInvalidOperation => Enumerable.Empty<IArgumentOperation>(),
            _ => null
        };
        if (items == null && op is IExpressionStatementOperation es && es.Operation is IInvocationOperation ii) items = ii.Arguments;
        if (items == null) { Error(call.GetLocation(), $"cannot bind the arguments of '{call}'"); return new List<Arg>(); }
        return Arguments(items);
    }

    /// <summary>Arguments of an own method: params packed into one array, trailing left-out optionals omitted.</summary>
    static string OwnArgs(List<Arg> args)
    {
        var parts = new List<string>();
        foreach (var a in args)
        {
            if (a.Missing) { parts.Add("undefined"); continue; }
            parts.Add(a.Expanded ? "[" + string.Join(", ", a.Values) + "]" : a.Values[0]);
        }
        while (parts.Count > 0 && parts[^1] == "undefined") parts.RemoveAt(parts.Count - 1);
        return string.Join(", ", parts);
    }

    /// <summary>Arguments of a Lib member: params passed expanded.</summary>
    static string LibArgs(List<Arg> args)
    {
        var parts = new List<string>();
        foreach (var a in args)
        {
            if (a.Missing) { parts.Add(a.Values[0]); continue; }
            if (a.Spread) parts.Add("..." + a.Values[0]);
            else parts.AddRange(a.Values);
        }
        while (parts.Count > 0 && parts[^1] == "undefined") parts.RemoveAt(parts.Count - 1);
        return string.Join(", ", parts);
    }

    bool IsScriptLiteral(InvocationExpressionSyntax inv)
    {
        var m = _model.GetSymbolInfo(inv).Symbol as IMethodSymbol;
        return m != null && m.Name == "Literal" && m.ContainingType.Name == "Script" && IsLib(m);
    }

    string Invocation(InvocationExpressionSyntax inv)
    {
        var sym = _model.GetSymbolInfo(inv).Symbol as IMethodSymbol;
        if (sym == null) { Error(inv.GetLocation(), $"cannot resolve the call '{inv.Expression}'"); return "null"; }
        if (IsScriptLiteral(inv)) return ScriptLiteral(inv);
        var args = ArgsOf(inv);
        var target = inv.Expression is MemberAccessExpressionSyntax ma ? ma.Expression : null;

        if (sym.MethodKind == MethodKind.DelegateInvoke)
        {
            string fn = inv.Expression is MemberAccessExpressionSyntax { Name.Identifier.Text: "Invoke" } mi ? Target(mi.Expression) : Target(inv.Expression);
            return $"{fn}({OwnArgs(args)})";
        }
        if (sym.ReducedFrom != null)
        {
            // the bound call lists the receiver as the first argument of the static method
            return $"{TypeRef(sym.ReducedFrom.ContainingType)}.{MemberName(sym.ReducedFrom)}({OwnArgs(args)})";
        }
        if (IsLib(sym))
        {
            string recvLib = sym.IsStatic ? null : target == null ? "this" : target is BaseExpressionSyntax ? "super" : Target(target);
            var tpl = AttrArg(sym.OriginalDefinition, "InlineCodeAttribute");
            if (tpl != null) return Template(tpl, recvLib, args);
            string owner = sym.IsStatic ? TypeRef(sym.ContainingType) : recvLib;
            return $"{owner}.{MemberName(sym)}({LibArgs(args)})";
        }
        string call = MemberName(sym);
        string recvOwn = sym.IsStatic ? TypeRef(sym.ContainingType)
            : target == null || target is ThisExpressionSyntax ? "this" : target is BaseExpressionSyntax ? "super" : Target(target);
        return $"{recvOwn}.{call}({OwnArgs(args)})";
    }

    string ObjectCreation(ObjectCreationExpressionSyntax oc)
    {
        var type = _model.GetTypeInfo(oc).Type as INamedTypeSymbol;
        if (type?.TypeKind == TypeKind.Delegate)
            return Expr(oc.ArgumentList.Arguments[0].Expression);
        var ctor = _model.GetSymbolInfo(oc).Symbol as IMethodSymbol;
        if (ctor == null) { Error(oc.GetLocation(), $"cannot resolve the constructor of '{oc.Type}'"); return "null"; }
        var args = ArgsOf(oc);
        string created;
        if (IsLib(ctor))
        {
            var tpl = AttrArg(ctor.OriginalDefinition, "InlineCodeAttribute");
            created = tpl != null ? Template(tpl, null, args) : $"new {TypeRef(type)}({LibArgs(args)})";
        }
        else created = $"new {TypeRef(type)}({OwnArgs(args)})";
        if (oc.Initializer == null) return created;
        if (!oc.Initializer.IsKind(SyntaxKind.ObjectInitializerExpression))
        {
            Error(oc.Initializer.GetLocation(), "collection initialisers are not supported");
            return created;
        }
        var props = oc.Initializer.Expressions.OfType<AssignmentExpressionSyntax>().Select(a =>
            $"{MemberName(_model.GetSymbolInfo(a.Left).Symbol)}: {Expr(a.Right)}");
        return $"Object.assign({created}, {{ {string.Join(", ", props)} }})";
    }

    static readonly Regex Placeholder = new(@"\{(\*|this|[A-Za-z_][A-Za-z0-9_]*|\d+)\}");

    /// <summary>Expands an [InlineCode] template: {this}, {0}.., {name}, {*} (the params values).</summary>
    string Template(string tpl, string recv, List<Arg> args)
    {
        return Placeholder.Replace(tpl, match =>
        {
            string key = match.Groups[1].Value;
            if (key == "this") return recv ?? "this";
            if (key == "*")
            {
                var rest = args.Where(a => a.Param.IsParams).ToList();
                return LibArgs(rest);
            }
            Arg a = int.TryParse(key, out int idx) ? args.FirstOrDefault(x => x.Param.Ordinal == idx)
                : args.FirstOrDefault(x => x.Param.Name == key);
            if (a == null) return match.Value;
            if (a.Param.IsParams) return LibArgs(new List<Arg> { a });
            string v = a.Values.Count > 0 ? a.Values[0] : "undefined";
            return SimpleJs(v) ? v : "(" + v + ")";
        });
    }

    static readonly Regex SimpleRx = new(@"^(?:[\w$.]+|""(?:[^""\\]|\\.)*""|[\w$.]+\([^()]*\))$");

    static bool SimpleJs(string v) => SimpleRx.IsMatch(v);

    /// <summary>Script.Literal(fmt, args): the arguments' script text put into the format; parenthesised in expressions.</summary>
    string ScriptLiteral(InvocationExpressionSyntax inv)
    {
        var args = ArgsOf(inv);
        var fmtConst = _model.GetConstantValue(inv.ArgumentList.Arguments[0].Expression);
        if (!fmtConst.HasValue || fmtConst.Value is not string fmt)
        {
            Error(inv.GetLocation(), "Script.Literal needs a constant format");
            return "null";
        }
        var values = args.Skip(1).SelectMany(a => a.Values).ToList();
        // with no arguments the text stands as written; with arguments {n} is replaced and {{ }} unescaped
        string text = values.Count == 0 ? fmt : Regex.Replace(fmt, @"\{\{|\}\}|\{(\d+)\}", m =>
            m.Value == "{{" ? "{" : m.Value == "}}" ? "}" : values[int.Parse(m.Groups[1].Value)]);
        var sb = new StringBuilder(text);
        SyntaxNode parent = inv.Parent;
        while (parent is CastExpressionSyntax or ParenthesizedExpressionSyntax) parent = parent.Parent;
        return parent is ExpressionStatementSyntax ? sb.ToString() : "(" + sb + ")";
    }
}
