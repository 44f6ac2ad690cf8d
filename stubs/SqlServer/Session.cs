// Stand-in for SQL Server: one client connection. It answers the TDS requests and runs each
// T-SQL statement on its own PostgreSQL connection; IF, BEGIN...END, EXEC and procedures are
// run here, every other statement is translated and run by PostgreSQL.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.Sockets;
using System.Numerics;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;
using NpgsqlTypes;

class SqlError : Exception
{
    public SqlError(string message) : base(message) { }
}

/// <summary>A procedure kept by the stand-in: its statement and the tokens it was parsed from.</summary>
record Procedure(ProcedureStatementBody Body, IList<TSqlParserToken> Tokens);

class ResultSet
{
    public List<(string Name, string Type, int Precision, int Scale)> Columns = new();
    public List<object[]> Rows = new();
    public int Affected = -1;
}

class Session
{
    public static string PostgresConnection;
    public static readonly List<string> Databases = new();
    static readonly ConcurrentDictionary<string, Procedure> Procedures = new(StringComparer.OrdinalIgnoreCase);
    static readonly ConcurrentDictionary<string, string> ColumnNames = new(StringComparer.OrdinalIgnoreCase);

    static readonly object NotSupplied = new();
    readonly NetworkStream stream;
    NpgsqlConnection pg;
    NpgsqlTransaction transaction;
    string database;
    int packetSize = 4096;
    long transactionId;
    TdsWriter output;
    byte doneToken = Tds.TokenDone;

    public Session(NetworkStream stream) => this.stream = stream;

    /// <summary>A session without a client, to load a schema file into a database.</summary>
    public Session(NpgsqlConnection pg, string database)
    {
        this.pg = pg;
        this.database = database;
        output = new TdsWriter();
    }

    public void Serve()
    {
        try
        {
            while (Tds.ReadMessage(stream) is var (type, status, data))
            {
                output = new TdsWriter();
                switch (type)
                {
                    case Tds.Prelogin: Prelogin(); break;
                    // Login reads only the packet size and the database name from LOGIN7, and no
                    // user name or password is looked at in this stub, unlike SQL Server, which
                    // authenticates the login.
                    case Tds.Login7: if (!Login(data)) { Reply(); return; } break;
                    case Tds.Attention: output.Done(Tds.TokenDone, Tds.DoneAttention, 0, 0); break;
                    default: Request(type, status, data); break;
                }
                Reply();
            }
        }
        finally
        {
            pg?.Dispose();
            stream.Dispose();
        }
    }

    void Reply() => Tds.Send(stream, output.ToArray(), packetSize);

    void Prelogin()
    {
        // VERSION, ENCRYPTION (not supported: no TLS follows), INSTOPT, THREADID, MARS
        byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, Array.Empty<byte>(), new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            output.Byte((byte)i);
            output.Byte((byte)(offset >> 8)); output.Byte((byte)offset);
            output.Byte(0); output.Byte((byte)options[i].Length);
            offset += options[i].Length;
        }
        output.Byte(0xFF);
        foreach (var o in options) output.Bytes(o);
    }

    bool Login(byte[] d)
    {
        packetSize = BitConverter.ToInt32(d, 8);
        int pos = BitConverter.ToUInt16(d, 68);
        string requested = Tds.ReadUnicode(d, ref pos, BitConverter.ToUInt16(d, 70));
        database = Databases.FirstOrDefault(k => string.Equals(k, requested, StringComparison.OrdinalIgnoreCase));
        if (database == null)
        {
            output.Error($"Cannot open database \"{requested}\" requested by the login. The login failed.", 4060);
            output.Done(Tds.TokenDone, Tds.DoneError, 0, 0);
            return false;
        }
        pg = Open(database);
        output.EnvChange(1, database, "master");
        output.EnvChange(7, Tds.Collation, Array.Empty<byte>());
        output.EnvChange(4, packetSize.ToString(), "4096");
        output.Token(0xAD, w =>
        {
            w.Byte(1);
            w.Bytes(new byte[] { 0x74, 0, 0, 4 });
            w.BVarChar("Microsoft SQL Server");
            w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        });
        output.Done(Tds.TokenDone, 0, 0, 0);
        return true;
    }

    public static NpgsqlConnection Open(string database)
    {
        var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(PostgresConnection) { Database = database, Pooling = false }.ConnectionString);
        connection.Open();
        return connection;
    }

    void Request(byte type, byte status, byte[] data)
    {
        doneToken = type == Tds.Rpc ? Tds.TokenDoneInProc : Tds.TokenDone;
        byte last = type == Tds.Rpc ? Tds.TokenDoneProc : Tds.TokenDone;
        try
        {
            if ((status & Tds.StatusResetConnection) != 0)
            {
                // A reset here only rolls back and drops temporary tables, whereas SQL Server's
                // connection reset also restores session settings such as SET options.
                transaction?.Rollback();
                transaction = null;
                using var discard = new NpgsqlCommand("DISCARD TEMP", pg);
                discard.ExecuteNonQuery();
            }
            int pos = Tds.SkipAllHeaders(data);
            if (type == Tds.Batch)
                RunBatch(Tds.ReadUnicode(data, ref pos, (data.Length - pos) / 2), new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase));
            else if (type == Tds.Rpc)
                RemoteCall(data, pos);
            else if (type == Tds.TransactionManager)
                TransactionRequest(data, pos);
            else
                throw new SqlError($"TDS packet type {type} is not served by this stand-in");
            output.Done(last, 0, 0, 0);
        }
        catch (Exception e) when (e is SqlError or PostgresException or NotSupportedException)
        {
            // Every error goes out with number 50000, severity 16 and the PostgreSQL text, unlike
            // SQL Server, which sends its own numbers (such as 2627 for a duplicate key), so
            // client code that tests SqlException.Number sees 50000.
            output.Error(e is PostgresException p ? p.MessageText : e.Message);
            output.Done(last, Tds.DoneError, 0, 0);
        }
    }

    void TransactionRequest(byte[] d, int pos)
    {
        int request = BitConverter.ToUInt16(d, pos);
        var descriptor = BitConverter.GetBytes(transactionId);
        switch (request)
        {
            case 5: // begin
                transaction?.Rollback();
                // The isolation level carried in the begin request is not read, so the PostgreSQL
                // connection's default applies, unlike SQL Server, which starts the transaction at
                // the level the client asked for.
                transaction = pg.BeginTransaction();
                descriptor = BitConverter.GetBytes(++transactionId);
                output.EnvChange(8, descriptor, Array.Empty<byte>());
                break;
            case 7: // commit
                transaction?.Commit();
                transaction = null;
                output.EnvChange(9, Array.Empty<byte>(), descriptor);
                break;
            case 8: // rollback
                transaction?.Rollback();
                transaction = null;
                output.EnvChange(10, Array.Empty<byte>(), descriptor);
                break;
            default:
                throw new SqlError($"Transaction request {request} is not served by this stand-in");
        }
    }

    void RemoteCall(byte[] d, int pos)
    {
        int nameLength = BitConverter.ToUInt16(d, pos);
        pos += 2;
        string name = null;
        if (nameLength == 0xFFFF)
        {
            int id = BitConverter.ToUInt16(d, pos);
            pos += 2;
            // Only sp_executesql is served by id in this stub, while SQL Server also serves its
            // other well-known procedure ids.
            if (id != 10) throw new SqlError($"Procedure id {id} is not served by this stand-in");
        }
        else
        {
            name = Tds.ReadUnicode(d, ref pos, nameLength);
        }
        pos += 2; // option flags
        var args = new List<(string Name, object Value)>();
        while (pos < d.Length && d[pos] != 0x80 && d[pos] != 0xFF)
        {
            int argLength = d[pos++];
            string argName = Tds.ReadUnicode(d, ref pos, argLength);
            bool byDefault = (d[pos++] & 0x02) != 0; // a parameter whose value is null, not DBNull
            object value = Tds.ReadValue(d, ref pos);
            args.Add((argName, byDefault ? NotSupplied : value));
        }
        if (name == null)
        {
            // sp_executesql: @stmt, @params, then one value for each declared parameter
            var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var (argName, value) in args.Skip(2)) vars[argName] = value;
            RunBatch((string)args[0].Value, vars);
        }
        else
        {
            RunProcedure(name, args);
        }
        // The return status is always 0 and output parameters are never sent back, unlike SQL
        // Server, which returns the value of RETURN n and the output values.
        output.ReturnStatus(0);
    }

    public void RunBatch(string sql, Dictionary<string, object> vars)
    {
        var parser = new TSql160Parser(true);
        var script = (TSqlScript)parser.Parse(new StringReader(sql), out var errors);
        if (errors.Count > 0) throw new SqlError($"Incorrect syntax near line {errors[0].Line}: {errors[0].Message}");
        foreach (var batch in script.Batches)
            Run(batch.Statements, script.ScriptTokenStream, vars);
    }

    /// <summary>Runs statements; false when a RETURN ends them.</summary>
    bool Run(IEnumerable<TSqlStatement> statements, IList<TSqlParserToken> tokens, Dictionary<string, object> vars)
    {
        foreach (var statement in statements)
        {
            switch (statement)
            {
                // SET statements are dropped, so after SET NOCOUNT ON the DONE tokens still carry
                // row counts, unlike SQL Server, which omits them.
                case PredicateSetStatement or SetCommandStatement or SetTransactionIsolationLevelStatement:
                    break;
                case ReturnStatement:
                    return false;
                case BeginEndBlockStatement block:
                    if (!Run(block.StatementList.Statements, tokens, vars)) return false;
                    break;
                case IfStatement test:
                    var holds = Query("SELECT CASE WHEN " + Translate(test.Predicate, tokens, vars, out var values) + " THEN 1 ELSE 0 END", values);
                    var branch = Convert.ToInt32(holds.Rows[0][0]) == 1 ? test.ThenStatement : test.ElseStatement;
                    if (branch != null && !Run(new[] { branch }, tokens, vars)) return false;
                    break;
                case ProcedureStatementBody procedure when procedure is CreateProcedureStatement or CreateOrAlterProcedureStatement or AlterProcedureStatement:
                    // Procedures live in process memory keyed by database and name, shared by
                    // every session and lost when the process stops, unlike SQL Server, which
                    // stores them in the database.
                    Procedures[database + "|" + procedure.ProcedureReference.Name.BaseIdentifier.Value] = new Procedure(procedure, tokens);
                    break;
                case CreateFunctionStatement function:
                    CreateFunction(function, tokens);
                    break;
                case ExecuteStatement execute:
                    Execute(execute, tokens, vars);
                    break;
                default:
                    Statement(statement, tokens, vars);
                    break;
            }
        }
        return true;
    }

    void Statement(TSqlStatement statement, IList<TSqlParserToken> tokens, Dictionary<string, object> vars)
    {
        var aliases = new List<string>();
        if (statement is CreateTableStatement create)
            foreach (var column in create.Definition.ColumnDefinitions)
                ColumnNames[database + "|" + column.ColumnIdentifier.Value] = column.ColumnIdentifier.Value;
        var result = Query(Translate(statement, tokens, vars, out var values, aliases), values);
        ushort command = statement switch
        {
            SelectStatement => 0xC1,
            InsertStatement => 0xC3,
            DeleteStatement => 0xC4,
            UpdateStatement => 0xC5,
            _ => 0
        };
        if (result.Columns.Count > 0)
            Write(result, aliases);
        output.Done(doneToken, (ushort)(Tds.DoneMore | (command != 0 ? Tds.DoneCount : 0)), command,
            result.Columns.Count > 0 ? result.Rows.Count : Math.Max(result.Affected, 0));
    }

    string Translate(TSqlFragment fragment, IList<TSqlParserToken> tokens, Dictionary<string, object> vars, out List<object> values, ICollection<string> aliases = null)
    {
        var bound = new List<object>();
        var numbers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        string text = Translator.Translate(fragment, tokens, name =>
        {
            if (!vars.TryGetValue(name, out var value)) throw new SqlError($"Must declare the scalar variable \"{name}\".");
            if (value == NotSupplied) throw new SqlError($"The parameterized query expects the parameter '{name}', which was not supplied.");
            if (!numbers.TryGetValue(name, out int n))
            {
                bound.Add(value);
                numbers[name] = n = bound.Count;
            }
            return "$" + n;
        }, aliases);
        values = bound;
        return text;
    }

    /// <summary>Runs one PostgreSQL statement; inside a transaction a failed statement is
    /// undone alone, as SQL Server does, and the caller decides about the rest.</summary>
    ResultSet Query(string sql, List<object> values)
    {
        transaction?.Save("standin");
        try
        {
            var result = new ResultSet();
            using (var command = new NpgsqlCommand(sql, pg, transaction))
            {
                // Text and NULL go untyped, so that PostgreSQL converts them where they are used,
                // as SQL Server converts a varchar; numbers and dates keep their types.
                foreach (var value in values)
                    command.Parameters.Add(value is null or string
                        ? new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = value ?? DBNull.Value }
                        : new NpgsqlParameter { Value = value });
                using var reader = command.ExecuteReader();
                var schema = reader.FieldCount > 0 ? reader.GetColumnSchema() : null;
                for (int i = 0; i < reader.FieldCount; i++)
                    result.Columns.Add((reader.GetName(i), reader.GetPostgresType(i).InternalName, schema[i].NumericPrecision ?? 0, schema[i].NumericScale ?? -1));
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    result.Rows.Add(row);
                }
                result.Affected = reader.RecordsAffected;
            }
            transaction?.Release("standin");
            return result;
        }
        catch
        {
            transaction?.Rollback("standin");
            throw;
        }
    }

    void CreateFunction(CreateFunctionStatement function, IList<TSqlParserToken> tokens)
    {
        var statement = function.StatementList?.Statements.SingleOrDefault();
        if (statement is BeginEndBlockStatement block) statement = block.StatementList.Statements.SingleOrDefault();
        // Only scalar functions with a single RETURN are kept, while SQL Server also creates
        // table-valued and multi-statement functions.
        if (function.ReturnType is not ScalarFunctionReturnType returns || statement is not ReturnStatement body)
            throw new SqlError("This stand-in keeps only functions of the form RETURNS type AS BEGIN RETURN expression END");
        var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        var numbers = function.Parameters.Select((p, i) => (p.VariableName.Value, i + 1)).ToDictionary(p => p.Item1, p => p.Item2, StringComparer.OrdinalIgnoreCase);
        string Part(TSqlFragment f) => Translator.Translate(f, tokens, name => "$" + numbers[name]);
        string sql = $"CREATE OR REPLACE FUNCTION {Part(function.Name)}({string.Join(", ", function.Parameters.Select(p => Part(p.DataType)))}) " +
                     $"RETURNS {Part(returns.DataType)} LANGUAGE sql AS $standin$ SELECT {Part(body.Expression)} $standin$";
        Query(sql, new List<object>());
    }

    void Execute(ExecuteStatement execute, IList<TSqlParserToken> tokens, Dictionary<string, object> vars)
    {
        if (execute.ExecuteSpecification.ExecutableEntity is not ExecutableProcedureReference call || call.ProcedureReference.ProcedureReference == null)
            throw new SqlError("This stand-in runs EXEC of a procedure by name only");
        var args = new List<(string, object)>();
        foreach (var p in call.Parameters)
        {
            object value = p.ParameterValue switch
            {
                VariableReference v => vars.TryGetValue(v.Name, out var found) ? found : throw new SqlError($"Must declare the scalar variable \"{v.Name}\"."),
                NullLiteral => null,
                _ => Query("SELECT " + Translate(p.ParameterValue, tokens, vars, out var values), values).Rows[0][0]
            };
            args.Add((p.Variable?.Name, value is DBNull ? null : value));
        }
        RunProcedure(call.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value, args);
    }

    void RunProcedure(string name, List<(string Name, object Value)> args)
    {
        if (!Procedures.TryGetValue(database + "|" + name, out var procedure))
            throw new SqlError($"Could not find stored procedure '{name}'.");
        var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        var parameters = procedure.Body.Parameters;
        for (int i = 0; i < parameters.Count; i++)
        {
            string parameter = parameters[i].VariableName.Value;
            int given = args.FindIndex(a => string.Equals(a.Name, parameter, StringComparison.OrdinalIgnoreCase));
            if (given < 0 && i < args.Count && string.IsNullOrEmpty(args[i].Name)) given = i;
            vars[parameter] = given >= 0 ? args[given].Value : (parameters[i].Value as Literal)?.Value;
        }
        Run(procedure.Body.StatementList.Statements, procedure.Tokens, vars);
    }

    void Write(ResultSet result, List<string> aliases)
    {
        var w = output;
        var columns = result.Columns.Select((c, i) =>
        {
            string name = aliases.FirstOrDefault(a => string.Equals(a, c.Name, StringComparison.OrdinalIgnoreCase))
                          ?? ColumnNames.GetValueOrDefault(database + "|" + c.Name, c.Name);
            int scale = c.Scale;
            if (c.Type == "numeric" && scale < 0)
                scale = result.Rows.Select(r => r[i] is decimal d ? d.Scale : 0).DefaultIfEmpty(0).Max();
            return (Name: name, c.Type, Precision: c.Precision > 0 ? c.Precision : 38, Scale: Math.Max(scale, 0));
        }).ToList();
        w.Byte(0x81);
        w.UShort(columns.Count);
        foreach (var c in columns)
        {
            w.Int(0);
            // Every column is announced as nullable, whereas SQL Server reports each column's real
            // nullability.
            w.UShort(0x0009); // nullable, updatable unknown
            switch (c.Type)
            {
                case "int2": w.Byte(0x26); w.Byte(2); break;
                case "int4": w.Byte(0x26); w.Byte(4); break;
                case "int8": w.Byte(0x26); w.Byte(8); break;
                case "numeric": w.Byte(0x6A); w.Byte(DecimalLength(c.Precision)); w.Byte((byte)c.Precision); w.Byte((byte)c.Scale); break;
                case "float4": w.Byte(0x6D); w.Byte(4); break;
                case "float8": w.Byte(0x6D); w.Byte(8); break;
                case "bool": w.Byte(0x68); w.Byte(1); break;
                // Date and timestamp columns all go out as 8-byte datetime, rounded to 1/300
                // second, with timestamptz shifted to local time, unlike SQL Server, which sends
                // date and datetime2 as their own types.
                case "timestamp" or "timestamptz" or "date": w.Byte(0x6F); w.Byte(8); break;
                // Every other PostgreSQL type, such as uuid or bytea, is sent as nvarchar(max)
                // text, unlike SQL Server, which sends uniqueidentifier or varbinary.
                default: w.Byte(0xE7); w.UShort(0xFFFF); w.Bytes(Tds.Collation); break;
            }
            w.BVarChar(c.Name);
        }
        foreach (var row in result.Rows)
        {
            w.Byte(0xD1);
            for (int i = 0; i < columns.Count; i++)
            {
                object v = row[i] is DBNull ? null : row[i];
                switch (columns[i].Type)
                {
                    case "int2": if (v == null) w.Byte(0); else { w.Byte(2); w.UShort((short)v); } break;
                    case "int4": if (v == null) w.Byte(0); else { w.Byte(4); w.Int((int)v); } break;
                    case "int8": if (v == null) w.Byte(0); else { w.Byte(8); w.Long((long)v); } break;
                    case "numeric":
                        if (v == null) { w.Byte(0); break; }
                        byte length = DecimalLength(columns[i].Precision);
                        var units = (BigInteger)(Math.Round((decimal)v, columns[i].Scale) * (decimal)BigInteger.Pow(10, columns[i].Scale));
                        var magnitude = new byte[length - 1];
                        BigInteger.Abs(units).TryWriteBytes(magnitude, out _, isUnsigned: true);
                        w.Byte(length);
                        w.Byte((byte)(units.Sign < 0 ? 0 : 1));
                        w.Bytes(magnitude);
                        break;
                    case "float4": if (v == null) w.Byte(0); else { w.Byte(4); w.Bytes(BitConverter.GetBytes((float)v)); } break;
                    case "float8": if (v == null) w.Byte(0); else { w.Byte(8); w.Bytes(BitConverter.GetBytes((double)v)); } break;
                    case "bool": if (v == null) w.Byte(0); else { w.Byte(1); w.Byte((bool)v ? (byte)1 : (byte)0); } break;
                    case "timestamp" or "timestamptz" or "date":
                        if (v == null) { w.Byte(0); break; }
                        var t = v is DateTimeOffset o ? o.LocalDateTime : (DateTime)v;
                        var day = t.Date;
                        long ticks = (long)Math.Round((t - day).TotalMilliseconds * 0.3);
                        if (ticks >= 25920000) { day = day.AddDays(1); ticks = 0; }
                        w.Byte(8);
                        w.Int((int)(day - new DateTime(1900, 1, 1)).TotalDays);
                        w.Int((int)ticks);
                        break;
                    default:
                        if (v == null) { w.Long(-1); break; }
                        var bytes = System.Text.Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                        w.Long(bytes.Length);
                        if (bytes.Length > 0) { w.Int(bytes.Length); w.Bytes(bytes); }
                        w.Int(0);
                        break;
                }
            }
        }
    }

    static byte DecimalLength(int precision) => (byte)(precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17);
}
