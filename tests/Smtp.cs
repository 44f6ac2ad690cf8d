/*
 * Accepts SMTP sessions on a loopback port picked by the system and keeps each message's text, so
 * tests can read what the services mailed. The constructor starts the listener, runs Serve on a
 * background thread and writes the port, the login and the mail lists into ParamSystem, so an Smtp
 * must exist before the call whose mail a test checks. Serve handles one client at a time and
 * answers every command except DATA and QUIT with 250.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>An SMTP listener on this machine that keeps every message it is given; ParamSystem
/// is pointed at it.</summary>
class Smtp
{
    /// <summary>
    /// Port 0 lets the system pick a free port; the constructor reads the real one from
    /// LocalEndpoint.
    /// </summary>
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    public readonly List<string> Messages = new List<string>();

    public Smtp()
    {
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
        Db.Run("UPDATE ParamSystem SET SMTPServer = '127.0.0.1', SMTPPort = " + ((IPEndPoint)listener.LocalEndpoint).Port +
               ", SMTPAccount = 'robot@example.com', SMTPPass = 'secret', " +
               "SystemAdminMails = 'admin1@example.com;admin2@example.com', SejourImportNotificationMails = 'import@example.com'");
    }

    void Serve()
    {
        while (true)
        {
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
            {
                writer.WriteLine("220 localhost");
                var message = new StringBuilder();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "DATA")
                    {
                        // Every line up to the lone dot is the message; Messages is locked because
                        // the test thread reads it while this thread adds to it.
                        writer.WriteLine("354 go on");
                        while ((line = reader.ReadLine()) != null && line != ".") message.AppendLine(line);
                        lock (Messages) Messages.Add(message.ToString());
                        writer.WriteLine("250 kept");
                    }
                    else if (verb == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                    {
                        writer.WriteLine("250 ok");
                    }
                }
            }
        }
    }
}
