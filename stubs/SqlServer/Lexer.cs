// Stand-in for Microsoft SQL Server: the T-SQL lexer and statement splitter (batch -> IF/ELSE/BEGIN..END tree).
using System.Text;

namespace SqlServerStandIn;

public enum K { Ws, Word, Quoted, Str, Num, Var, Temp, Op }

public sealed class Tok(K k, string t)
{
    public K K = k;
    public string T = t;
    public bool Is(params string[] words) => K == K.Word && words.Any(w => string.Equals(T, w, StringComparison.OrdinalIgnoreCase));
    public bool IsOp(string o) => K == K.Op && T == o;
    public bool IsIdent => K is K.Word or K.Quoted or K.Temp;
    /// <summary>Identifier value without [..] or ".." quoting.</summary>
    public string Name => K != K.Quoted ? T : T[0] == '[' ? T[1..^1].Replace("]]", "]") : T[1..^1].Replace("\"\"", "\"");
    public override string ToString() => T;
}

public static class Lexer
{
    /// <summary>Tokenises T-SQL. Comments become whitespace; N'..' becomes '..'; 0xABCD becomes X'ABCD'.</summary>
    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i]; int st = i;
            if (char.IsWhiteSpace(c)) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; r.Add(new(K.Ws, s[st..i])); }
            else if (c == '-' && At(s, i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; r.Add(new(K.Ws, "\n")); }
            else if (c == '/' && At(s, i + 1) == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; r.Add(new(K.Ws, " ")); }
            else if (c == '\'' || (c is 'N' or 'n' && At(s, i + 1) == '\''))
            {
                if (c != '\'') i++;
                int b = i++;
                while (i < s.Length) { if (s[i] == '\'') { if (At(s, i + 1) == '\'') i += 2; else break; } else i++; }
                // A string with no closing quote runs to the end of the text here, unlike SQL
                // Server, which stops with an unclosed quotation mark error.
                i++; r.Add(new(K.Str, s[b..Math.Min(i, s.Length)]));
            }
            else if (c == '[') { i++; while (i < s.Length && !(s[i] == ']' && At(s, i + 1) != ']')) i += s[i] == ']' ? 2 : 1; i++; r.Add(new(K.Quoted, s[st..Math.Min(i, s.Length)])); }
            else if (c == '"') { i = s.IndexOf('"', i + 1) + 1; if (i == 0) i = s.Length; r.Add(new(K.Quoted, s[st..i])); }
            else if (c == '0' && At(s, i + 1) is 'x' or 'X') { i += 2; while (i < s.Length && Uri.IsHexDigit(s[i])) i++; var h = s[(st + 2)..i]; r.Add(new(K.Str, "X'" + (h.Length % 2 == 1 ? "0" : "") + h + "'")); }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(s, i + 1))))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && s[i] is 'e' or 'E' && (char.IsDigit(At(s, i + 1)) || At(s, i + 1) is '+' or '-')) { i += 2; while (i < s.Length && char.IsDigit(s[i])) i++; }
                r.Add(new(K.Num, s[st..i]));
            }
            else if (c is '@' or '#' || char.IsLetter(c) || c == '_')
            {
                i++; while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '@' or '#' or '$')) i++;
                r.Add(new(c == '@' ? K.Var : c == '#' ? K.Temp : K.Word, s[st..i]));
            }
            else
            {
                var two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                i += two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "||" ? 2 : 1;
                r.Add(new(K.Op, s[st..i]));
            }
        }
        return r;
    }

    static char At(string s, int i) => i < s.Length ? s[i] : '\0';

    public static string Text(IEnumerable<Tok> t) => string.Concat(t.Select(x => x.T)).Trim();
    public static List<Tok> Sig(IEnumerable<Tok> t) => t.Where(x => x.K != K.Ws).ToList();

    /// <summary>Index of the parenthesis matching the '(' at i (or the last token).</summary>
    public static int Close(List<Tok> t, int i)
    {
        for (int d = 0; i < t.Count; i++)
            if (t[i].IsOp("(")) d++;
            else if (t[i].IsOp(")") && --d == 0) return i;
        return t.Count - 1;
    }

    /// <summary>Splits a batch into statements at ';' and at statement-starting keywords (T-SQL needs no separators).
    /// IF conditions, ELSE, block BEGIN and END come out as segments of their own.</summary>
    public static List<List<Tok>> Split(List<Tok> toks)
    {
        var res = new List<List<Tok>>(); var cur = new List<Tok>();
        int depth = 0, caseDepth = 0; Tok prev = null, first = null; bool insertBody = false;
        var sig = toks.Where(x => x.K != K.Ws).ToList();
        for (int i = 0, k = -1; i < toks.Count; i++)
        {
            var t = toks[i];
            if (t.K == K.Ws) { cur.Add(t); continue; }
            k++;
            if (depth == 0 && t.IsOp(";")) { Flush(); continue; }
            bool start = false;
            if (depth == 0 && caseDepth == 0 && first != null)
            {
                if (t.Is("select")) start = !prev.Is("union", "all", "except", "intersect", "as") && !(first.Is("insert") && !insertBody);
                else if (t.Is("insert", "update", "delete")) start = !prev.Is("on", "for", "after", "of", "then", "instead") && !prev.IsOp(",");
                else if (t.Is("set")) start = !first.Is("update") && !prev.Is("delete", "update");
                else if (t.Is("drop")) start = !first.Is("alter");
                else start = t.Is("create", "alter", "truncate", "declare", "exec", "execute", "print", "return", "if", "else", "begin", "commit", "rollback", "end");
            }
            if (start && first.Is("with") && prev.IsOp(")")) start = false; // WITH cte AS (...) SELECT/INSERT/...
            if (start) Flush();
            first ??= t;
            if (t.IsOp("(")) depth++;
            else if (t.IsOp(")")) depth--;
            else if (t.Is("case")) caseDepth++;
            else if (t.Is("end") && caseDepth > 0) caseDepth--;
            else if (depth == 0 && first.Is("insert") && t.Is("select", "values", "exec", "execute", "default")) insertBody = true;
            cur.Add(t); prev = t;
            var next = k + 1 < sig.Count ? sig[k + 1] : null;
            if (first == t && (t.Is("else", "end") || (t.Is("begin") && !(next?.Is("tran", "transaction") ?? false)))) Flush();
        }
        Flush();
        return res;

        void Flush()
        {
            if (cur.Any(x => x.K != K.Ws)) res.Add(cur);
            cur = new(); first = null; prev = null; insertBody = false; caseDepth = 0;
        }
    }
}
