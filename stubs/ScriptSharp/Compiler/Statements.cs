// Part of the Script# stand-in compiler: statements.
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace ScriptSharp;

public partial class Emitter
{
    string BlockInner(BlockSyntax block, string indent)
    {
        var sb = new StringBuilder();
        foreach (var s in block.Statements) sb.Append(Stmt(s, indent));
        return sb.ToString();
    }

    string Stmt(StatementSyntax s, string ind)
    {
        string inner = ind + "  ";
        switch (s)
        {
            case BlockSyntax b:
                return $"{ind}{{\n{BlockInner(b, inner)}{ind}}}\n";
            case LocalDeclarationStatementSyntax ld:
                // Locals become let or const here, while the Script# compiler emits var
                // declarations for them.
                return $"{ind}{VarDecl(ld.Declaration, ld.IsConst)};\n";
            case ExpressionStatementSyntax es:
                return $"{ind}{Expr(es.Expression)};\n";
            case ReturnStatementSyntax rs:
                return rs.Expression == null ? $"{ind}return;\n" : $"{ind}return {Expr(rs.Expression)};\n";
            case IfStatementSyntax ifs:
            {
                var sb = new StringBuilder($"{ind}if ({Expr(ifs.Condition)}) {Sub(ifs.Statement, ind)}");
                if (ifs.Else != null)
                {
                    if (ifs.Else.Statement is IfStatementSyntax)
                        sb.Append($"{ind}else {Stmt(ifs.Else.Statement, ind).TrimStart()}");
                    else sb.Append($"{ind}else {Sub(ifs.Else.Statement, ind)}");
                }
                return sb.ToString();
            }
            case ForStatementSyntax fs:
            {
                string init = fs.Declaration != null ? VarDecl(fs.Declaration, false) : string.Join(", ", fs.Initializers.Select(Expr));
                string cond = fs.Condition != null ? Expr(fs.Condition) : "";
                string inc = string.Join(", ", fs.Incrementors.Select(Expr));
                return $"{ind}for ({init}; {cond}; {inc}) {Sub(fs.Statement, ind)}";
            }
            case ForEachStatementSyntax fe:
                return ForEach(fe, ind);
            case WhileStatementSyntax ws:
                return $"{ind}while ({Expr(ws.Condition)}) {Sub(ws.Statement, ind)}";
            case DoStatementSyntax ds:
                return $"{ind}do {Sub(ds.Statement, ind).TrimEnd()} while ({Expr(ds.Condition)});\n";
            case BreakStatementSyntax:
                return $"{ind}break;\n";
            case ContinueStatementSyntax:
                return $"{ind}continue;\n";
            case EmptyStatementSyntax:
                return "";
            case ThrowStatementSyntax ts:
                return ts.Expression == null ? $"{ind}throw $e;\n" : $"{ind}throw {Expr(ts.Expression)};\n";
            case SwitchStatementSyntax sw:
            {
                var sb = new StringBuilder($"{ind}switch ({Expr(sw.Expression)}) {{\n");
                foreach (var sec in sw.Sections)
                {
                    foreach (var label in sec.Labels)
                    {
                        if (label is CaseSwitchLabelSyntax c) sb.Append($"{inner}case {Expr(c.Value)}:\n");
                        else if (label is DefaultSwitchLabelSyntax) sb.Append($"{inner}default:\n");
                        else Error(label.GetLocation(), "pattern case labels are not supported");
                    }
                    foreach (var st in sec.Statements) sb.Append(Stmt(st, inner + "  "));
                }
                return sb.Append($"{ind}}}\n").ToString();
            }
            case TryStatementSyntax tr:
            {
                var sb = new StringBuilder($"{ind}try {{\n{BlockInner(tr.Block, inner)}{ind}}}\n");
                foreach (var c in tr.Catches)
                {
                    string name = c.Declaration != null && c.Declaration.Identifier.Text != "" ? Local(c.Declaration.Identifier.Text) : "$e";
                    sb.Append($"{ind}catch ({name}) {{\n{BlockInner(c.Block, inner)}{ind}}}\n");
                }
                if (tr.Finally != null) sb.Append($"{ind}finally {{\n{BlockInner(tr.Finally.Block, inner)}{ind}}}\n");
                return sb.ToString();
            }
        }
        Error(s.GetLocation(), $"statement {s.Kind()} is not supported");
        return "";
    }

    /// <summary>A nested statement as a braced block.</summary>
    string Sub(StatementSyntax s, string ind)
    {
        if (s is BlockSyntax b) return $"{{\n{BlockInner(b, ind + "  ")}{ind}}}\n";
        return $"{{\n{Stmt(s, ind + "  ")}{ind}}}\n";
    }

    string VarDecl(VariableDeclarationSyntax d, bool isConst)
    {
        var parts = d.Variables.Select(v => v.Initializer != null ? $"{Local(v.Identifier.Text)} = {Expr(v.Initializer.Value)}" : Local(v.Identifier.Text));
        return (isConst ? "const " : "let ") + string.Join(", ", parts);
    }

    string ForEach(ForEachStatementSyntax fe, string ind)
    {
        var type = _model.GetTypeInfo(fe.Expression).Type;
        string name = Local(fe.Identifier.Text);
        bool list = type is IArrayTypeSymbol || type?.OriginalDefinition.Name == "List" || type?.SpecialType == SpecialType.System_String;
        // Arrays, List and string are walked with for...of, a form the Script# compiler never
        // emits.
        if (list) return $"{ind}for (const {name} of {Expr(fe.Expression)}) {Sub(fe.Statement, ind)}";
        // any other collection is a script object: walk its own keys as key/value entries
        int n = ++_temp;
        string body = fe.Statement is BlockSyntax b ? BlockInner(b, ind + "    ") : Stmt(fe.Statement, ind + "    ");
        return $"{ind}{{\n{ind}  const $d{n} = {Expr(fe.Expression)};\n{ind}  for (const $k{n} of Object.keys($d{n})) {{\n" +
               $"{ind}    const {name} = {{ key: $k{n}, value: $d{n}[$k{n}] }};\n{body}{ind}  }}\n{ind}}}\n";
    }
}
