// Stand-in for SQL Server: a TDS server for System.Data.SqlClient that runs T-SQL on PostgreSQL.
// Usage: SqlServerStandIn <address>,<port> <PostgreSQL connection> <database>=<schema file> ...
// At start each database is (re)created on PostgreSQL and its schema file is run through the
// stand-in's own T-SQL path.
using System.Net;
using System.Net.Sockets;
using Npgsql;

var endpoint = args[0].Split(',');
Session.PostgresConnection = args[1];
string support = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "support.sql"));
using (var admin = Session.Open("postgres"))
{
    foreach (var arg in args.Skip(2))
    {
        var (name, schema) = (arg[..arg.IndexOf('=')], arg[(arg.IndexOf('=') + 1)..]);
        foreach (var sql in new[] { $"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)", $"CREATE DATABASE \"{name}\"", $"ALTER DATABASE \"{name}\" SET search_path = dbo, public" })
            new NpgsqlCommand(sql, admin).ExecuteNonQuery();
        Session.Databases.Add(name);
        using var pg = Session.Open(name);
        new NpgsqlCommand(support, pg).ExecuteNonQuery();
        new Session(pg, name).RunBatch(File.ReadAllText(schema), new Dictionary<string, object>());
        Console.WriteLine($"database {name} made from {schema}");
    }
}
var listener = new TcpListener(IPAddress.Parse(endpoint[0]), int.Parse(endpoint[1]));
listener.Start();
Console.WriteLine($"listening on {args[0]}");
while (true)
{
    var client = listener.AcceptTcpClient();
    client.NoDelay = true;
    new Thread(() =>
    {
        try { new Session(client.GetStream()).Serve(); }
        catch (Exception e) { Console.Error.WriteLine(e); }
    }) { IsBackground = true }.Start();
}
