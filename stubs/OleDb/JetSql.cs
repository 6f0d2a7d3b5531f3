// Stand-in for the Jet OLE DB provider: rewrites a Jet SQL statement into SQLite's dialect before SQLite sees it.
// A small tokenizer that leaves quoted text alone: `select [distinct] top N` becomes `limit N`, #date# literals become
// quoted 'yyyy-MM-dd HH:mm:ss' text, a `+` beside a string literal or cstr() becomes `||`, a column named `values`
// becomes [values], and left( becomes jetleft( (LEFT is a keyword in SQLite).
using System.Collections.Generic;
using System.Text;

namespace System.Data.OleDb
{
    /// <summary>
    /// Rewrite splits a statement into tokens and edits each one by looking at its nearest
    /// non-blank neighbours. It then joins the tokens again and adds the number taken from TOP as a
    /// trailing limit. Jet's TOP N keeps rows tied with the last one, but SQLite's limit returns
    /// exactly N rows.
    /// </summary>
    internal static class JetSql
    {
        private static List<string> Tokenize(string strSQL)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < strSQL.Length)
            {
                char c = strSQL[i];
                int j = i + 1;
                if (c == '\'')
                {
                    while (j < strSQL.Length && (strSQL[j] != '\'' || (j + 1 < strSQL.Length && strSQL[j + 1] == '\'')))
                        j += strSQL[j] == '\'' ? 2 : 1;
                    j++;
                }
                else if (c == '[' || c == '#')
                {
                    char close = c == '[' ? ']' : '#';
                    while (j < strSQL.Length && strSQL[j] != close) j++;
                    j++;
                }
                else if (char.IsLetterOrDigit(c) || c == '_' || c == '.')
                    while (j < strSQL.Length && (char.IsLetterOrDigit(strSQL[j]) || strSQL[j] == '_' || strSQL[j] == '.')) j++;
                else if (char.IsWhiteSpace(c))
                    while (j < strSQL.Length && char.IsWhiteSpace(strSQL[j])) j++;
                j = Math.Min(j, strSQL.Length);
                tokens.Add(strSQL.Substring(i, j - i));
                i = j;
            }
            return tokens;
        }

        private static int Next(List<string> tokens, int i, int step)
        {
            for (i += step; i >= 0 && i < tokens.Count; i += step)
                if (tokens[i].Trim() != "") return i;
            return -1;
        }

        private static string At(List<string> tokens, int i)
        {
            return i < 0 ? "" : tokens[i].ToLowerInvariant();
        }

        public static string Rewrite(string strSQL)
        {
            List<string> tokens = Tokenize(strSQL);
            string strLimit = null;
            for (int i = 0; i < tokens.Count; i++)
            {
                string token = tokens[i].ToLowerInvariant();
                int prev = Next(tokens, i, -1), next = Next(tokens, i, 1);
                if (token == "") continue;
                if (token[0] == '#' && token.Length > 1)
                    tokens[i] = "'" + JetFunctions.CDate(tokens[i].Trim('#')) + "'";
                else if (token == "values" && At(tokens, next) != "(")
                    tokens[i] = "[values]";
                else if (token == "left" && At(tokens, next) == "(")
                    tokens[i] = "jetleft";
                else if (token == "+" && (At(tokens, prev).StartsWith("'") || At(tokens, next).StartsWith("'") || At(tokens, next) == "cstr"))
                    tokens[i] = "||";
                else if (token == "top" && (At(tokens, prev) == "select" || At(tokens, prev) == "distinct") && next >= 0)
                {
                    strLimit = tokens[next];
                    tokens[i] = "";
                    tokens[next] = "";
                }
            }
            StringBuilder sb = new StringBuilder();
            foreach (string token in tokens) sb.Append(token);
            if (strLimit != null) sb.Append(" limit " + strLimit);
            return sb.ToString();
        }
    }
}
