// Stand-in for SQL Server: rewrites one T-SQL fragment into PostgreSQL text. It works on the
// parser's tokens: each rewrite replaces or blanks tokens of a fragment, or adds text after one.
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

class Translator : TSqlConcreteFragmentVisitor
{
    readonly IList<TSqlParserToken> tokens;
    readonly Dictionary<int, string> replaced = new();
    readonly Dictionary<int, string> added = new();
    readonly Func<string, string> variable;
    readonly ICollection<string> aliases;

    Translator(IList<TSqlParserToken> tokens, Func<string, string> variable, ICollection<string> aliases)
    {
        this.tokens = tokens;
        this.variable = variable;
        this.aliases = aliases;
    }

    /// <summary>The PostgreSQL text of a fragment; variable maps "@name" to its PostgreSQL
    /// reference, and the names that the select lists give their columns go into aliases.</summary>
    public static string Translate(TSqlFragment fragment, IList<TSqlParserToken> tokens,
        Func<string, string> variable, ICollection<string> aliases = null)
    {
        var t = new Translator(tokens, variable, aliases ?? new List<string>());
        fragment.Accept(t);
        return t.Emit(fragment.FirstTokenIndex, fragment.LastTokenIndex);
    }

    string Emit(int first, int last)
    {
        var sb = new StringBuilder();
        for (int i = first; i <= last; i++)
        {
            sb.Append(replaced.TryGetValue(i, out var r) ? r : tokens[i].Text);
            if (added.TryGetValue(i, out var a)) sb.Append(a);
        }
        return sb.ToString();
    }

    void Blank(int first, int last)
    {
        for (int i = first; i <= last; i++) replaced[i] = "";
    }

    // Inner fragments are visited after outer ones, and their text must come first.
    void Add(int index, string text) => added[index] = text + added.GetValueOrDefault(index);

    int Skip(int i, int step)
    {
        while (tokens[i].TokenType is TSqlTokenType.WhiteSpace or TSqlTokenType.MultilineComment or TSqlTokenType.SingleLineComment)
            i += step;
        return i;
    }

    static string Name(string value) =>
        value.All(c => char.IsLetterOrDigit(c) || c == '_') && !char.IsDigit(value[0]) ? value : "\"" + value.Replace("\"", "\"\"") + "\"";

    public override void Visit(Identifier node)
    {
        if (node.Value.StartsWith('#'))
            replaced[node.FirstTokenIndex] = "\"" + node.Value.ToLowerInvariant() + "\"";
        else if (node.QuoteType == QuoteType.SquareBracket)
            replaced[node.FirstTokenIndex] = Name(node.Value);
    }

    public override void Visit(SchemaObjectName node)
    {
        // dbo.#t names a temp table, which has no schema here.
        if (node.BaseIdentifier != null && node.BaseIdentifier.Value.StartsWith('#') && node.BaseIdentifier != node.Identifiers[0])
            Blank(node.FirstTokenIndex, node.BaseIdentifier.FirstTokenIndex - 1);
    }

    public override void Visit(NamedTableReference node)
    {
        // Table hints such as NOLOCK are dropped together with their WITH and parentheses, so the
        // locking that SQL Server takes from them has no effect here.
        if (node.TableHints.Count == 0) return;
        int open = Skip(node.TableHints[0].FirstTokenIndex - 1, -1);
        int close = Skip(node.TableHints[^1].LastTokenIndex + 1, 1);
        int with = Skip(open - 1, -1);
        Blank(tokens[with].TokenType == TSqlTokenType.With ? with : open, close);
    }

    public override void Visit(SelectStatement node)
    {
        if (node.Into == null || !node.Into.BaseIdentifier.Value.StartsWith('#')) return;
        int into = node.Into.FirstTokenIndex;
        while (tokens[into].TokenType != TSqlTokenType.Into) into--;
        Add(into, " TEMP");
    }

    public override void Visit(QuerySpecification node)
    {
        var top = node.TopRowFilter;
        if (top == null) return;
        string count = top.Expression is VariableReference v ? variable(v.Name) : Translate(top.Expression, tokens, variable);
        Blank(top.FirstTokenIndex, top.LastTokenIndex);
        Add(node.LastTokenIndex, " LIMIT " + count);
    }

    public override void Visit(UnqualifiedJoin node)
    {
        string join = node.UnqualifiedJoinType switch
        {
            UnqualifiedJoinType.OuterApply => "LEFT JOIN LATERAL",
            UnqualifiedJoinType.CrossApply => "CROSS JOIN LATERAL",
            _ => null
        };
        if (join == null) return;
        int first = Skip(node.FirstTableReference.LastTokenIndex + 1, 1);
        int last = Skip(node.SecondTableReference.FirstTokenIndex - 1, -1);
        Blank(first, last);
        replaced[first] = join;
        if (node.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply)
            Add(node.SecondTableReference.LastTokenIndex, " ON true");
    }

    public override void Visit(SelectScalarExpression node)
    {
        if (node.ColumnName == null) return;
        string alias = node.ColumnName.Value;
        aliases.Add(alias);
        if (node.ColumnName.StartOffset < node.Expression.StartOffset)
        {
            // alias = expression
            Blank(node.ColumnName.FirstTokenIndex, node.Expression.FirstTokenIndex - 1);
            Add(node.Expression.LastTokenIndex, " AS " + Name(alias));
        }
        else if (node.ColumnName.ValueExpression != null)
        {
            replaced[node.ColumnName.FirstTokenIndex] = Name(alias);
        }
    }

    public override void Visit(FunctionCall node)
    {
        string name = node.FunctionName.Value.ToUpperInvariant();
        if (name == "COUNT")
            Add(node.LastTokenIndex, "::integer"); // SQL Server's COUNT is an int
        if (name == "DATEADD" && node.Parameters.Count > 0 && node.Parameters[0] is not StringLiteral)
        {
            var part = node.Parameters[0];
            Blank(part.FirstTokenIndex, part.LastTokenIndex);
            replaced[part.FirstTokenIndex] = "'" + tokens[part.FirstTokenIndex].Text.ToLowerInvariant() + "'";
        }
    }

    public override void Visit(VariableReference node) => replaced[node.FirstTokenIndex] = variable(node.Name);

    public override void Visit(SqlDataTypeReference node)
    {
        string size = node.Parameters.Count == 0 ? "" :
            "(" + string.Join(",", node.Parameters.Select(p => p.Value)) + ")";
        bool max = node.Parameters.Any(p => p is MaxLiteral);
        // Unlike SQL Server, tinyint becomes smallint, so negative values and values over 255 are
        // stored instead of refused, and varchar or nvarchar with no length becomes varchar with
        // no limit, where SQL Server takes a length of 1 in a declaration.
        string type = node.SqlDataTypeOption switch
        {
            SqlDataTypeOption.VarChar or SqlDataTypeOption.NVarChar => max ? "text" : "varchar" + size,
            SqlDataTypeOption.Char or SqlDataTypeOption.NChar => "char" + size,
            SqlDataTypeOption.Text or SqlDataTypeOption.NText => "text",
            SqlDataTypeOption.DateTime or SqlDataTypeOption.SmallDateTime or SqlDataTypeOption.DateTime2 => "timestamp",
            SqlDataTypeOption.Date => "date",
            SqlDataTypeOption.Bit => "boolean",
            SqlDataTypeOption.TinyInt or SqlDataTypeOption.SmallInt => "smallint",
            SqlDataTypeOption.Int => "integer",
            SqlDataTypeOption.BigInt => "bigint",
            SqlDataTypeOption.Decimal or SqlDataTypeOption.Numeric => "numeric" + size,
            SqlDataTypeOption.Money => "numeric(19,4)",
            SqlDataTypeOption.Float => "double precision",
            SqlDataTypeOption.Real => "real",
            SqlDataTypeOption.UniqueIdentifier => "uuid",
            _ => null
        };
        if (type == null) return;
        Blank(node.FirstTokenIndex, node.LastTokenIndex);
        replaced[node.FirstTokenIndex] = type;
    }

    public override void Visit(IdentityOptions node)
    {
        // The seed and increment are dropped, so numbering starts at 1 and steps by 1 whatever
        // IDENTITY names, and explicit values can be inserted into the column, which SQL Server
        // refuses unless IDENTITY_INSERT is on.
        Blank(node.FirstTokenIndex, node.LastTokenIndex);
        replaced[node.FirstTokenIndex] = "GENERATED BY DEFAULT AS IDENTITY";
    }

    // ORDER BY after a UNION names the output columns of the first query.
    public override void Visit(BinaryQueryExpression node)
    {
        if (node.OrderByClause == null) return;
        QueryExpression first = node;
        while (first is BinaryQueryExpression b) first = b.FirstQueryExpression;
        if (first is not QuerySpecification spec) return;
        foreach (var sort in node.OrderByClause.OrderByElements)
        {
            if (sort.Expression is not ColumnReferenceExpression col || col.MultiPartIdentifier == null) continue;
            string text = string.Join(".", col.MultiPartIdentifier.Identifiers.Select(i => i.Value));
            foreach (var element in spec.SelectElements.OfType<SelectScalarExpression>())
            {
                if (element.Expression is not ColumnReferenceExpression c || c.MultiPartIdentifier == null ||
                    !string.Equals(text, string.Join(".", c.MultiPartIdentifier.Identifiers.Select(i => i.Value)), StringComparison.OrdinalIgnoreCase))
                    continue;
                Blank(col.FirstTokenIndex, col.LastTokenIndex);
                replaced[col.FirstTokenIndex] = Name(element.ColumnName?.Value ?? col.MultiPartIdentifier.Identifiers[^1].Value);
                break;
            }
        }
    }
}
