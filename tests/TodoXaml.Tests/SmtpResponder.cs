/*
 * Runs a minimal SMTP responder on a loopback port, serving one connection at a time on a
 * background task that the constructor starts. Each session sends a greeting and answers commands
 * with success codes. It records the MAIL and RCPT lines, then collects the DATA lines up to a
 * lone "." and adds the joined text to Messages under a lock. Dispose stops the listener, which
 * makes the pending accept throw and ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace TodoXaml.Tests
{
    /// <summary>
    /// A tiny SMTP server on a free port of this machine: it accepts every message and keeps its
    /// envelope and data ("MAIL FROM:<..>", "RCPT TO:<..>", then the DATA lines).
    /// </summary>
    sealed class SmtpResponder : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Port then reads back from the bound
        /// endpoint.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public List<string> Messages { get; } = new List<string>();

        /// <summary>
        /// The endpoint holds the real port only after listener.Start, which the constructor calls.
        /// </summary>
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public SmtpResponder()
        {
            listener.Start();
            // Serving runs on a pooled task that is not awaited, so the constructor returns at
            // once.
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (true)
            {
                TcpClient client;
                // Once Dispose stops the listener, the accept throws and the task returns instead
                // of looping.
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                using (client)
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
                {
                    var message = new StringBuilder();
                    await writer.WriteLineAsync("220 localhost SMTP");
                    string line;
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        // Splitting on space and colon turns "MAIL FROM:<..>" into "MAIL" and
                        // "RCPT TO:<..>" into "RCPT".
                        string verb = line.Split(' ', ':')[0].ToUpperInvariant();
                        if (verb == "DATA")
                        {
                            await writer.WriteLineAsync("354 end with .");
                            // A null line from a closed client also ends the data, and the partial
                            // text is still stored.
                            while ((line = await reader.ReadLineAsync()) != null && line != ".")
                                message.AppendLine(line);
                            // The lock lets code that also locks Messages read it while this task
                            // adds to it.
                            lock (Messages)
                                Messages.Add(message.ToString());
                            await writer.WriteLineAsync("250 queued");
                        }
                        else if (verb == "QUIT")
                        {
                            await writer.WriteLineAsync("221 bye");
                            break;
                        }
                        else
                        {
                            if (verb == "MAIL" || verb == "RCPT")
                                message.AppendLine(line);
                            // Any verb other than DATA and QUIT gets a 250 reply, so no command is
                            // ever refused.
                            await writer.WriteLineAsync(verb == "EHLO" || verb == "HELO" ? "250 localhost" : "250 ok");
                        }
                    }
                }
            }
        }

        public void Dispose() => listener.Stop();
    }
}
