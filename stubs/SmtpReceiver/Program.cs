// Stand-in for the mail servers (SMTP) the program's sharing sends through, which no registry here serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpReceiver
{
	/// <summary>
	/// A small SMTP server that takes every message it is sent and keeps it: each message is
	/// written to the data folder as NNNN.eml (the envelope sender and recipients first, as
	/// X-Envelope-From / X-Envelope-To lines, then the message as received). The program is
	/// pointed at it with /SMTPRELAY=127.0.0.1:PORT.
	/// </summary>
	public static class Program
	{
		private static string dataDir;
		private static int counter = 0;
		private static readonly object fileLock = new object();

		public static int Main(string[] args)
		{
			int port = 2525;
			dataDir = Path.GetFullPath("smtp-mail");
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
				else if (args[i] == "--data" && i + 1 < args.Length) dataDir = Path.GetFullPath(args[++i]);
				else
				{
					Console.Error.WriteLine("usage: SmtpReceiver [--port N] [--data DIR]");
					return 2;
				}
			}
			Directory.CreateDirectory(dataDir);
			counter = Directory.GetFiles(dataDir, "*.eml").Length;

			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine($"SMTP stand-in listening on 127.0.0.1:{port}, keeping mail in {dataDir}");
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => Session(client)) { IsBackground = true }.Start();
			}
		}

		private static void Session(TcpClient client)
		{
			using (client)
			using (var stream = client.GetStream())
			using (var reader = new StreamReader(stream, Encoding.ASCII))
			using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
			{
				string from = null;
				var to = new List<string>();
				try
				{
					writer.WriteLine("220 localhost SMTP stand-in ready");
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						// Commands are matched on their first four characters only, and nothing
						// after them is checked. A bare "MAIL" line is therefore accepted with an
						// empty sender, where an SMTP server following RFC 5321 answers a
						// malformed command with a 500 or 501 reply.
						string cmd = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
						switch (cmd)
						{
							case "EHLO":
								writer.WriteLine("250-localhost");
								writer.WriteLine("250-8BITMIME");
								writer.WriteLine("250 OK");
								break;
							case "HELO":
								writer.WriteLine("250 localhost");
								break;
							case "MAIL":
								from = Address(line);
								to.Clear();
								writer.WriteLine("250 OK");
								break;
							case "RCPT":
								if (from == null) { writer.WriteLine("503 MAIL first"); break; }
								to.Add(Address(line));
								writer.WriteLine("250 OK");
								break;
							case "DATA":
								if (from == null || to.Count == 0) { writer.WriteLine("503 MAIL and RCPT first"); break; }
								writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
								var body = new StringBuilder();
								while ((line = reader.ReadLine()) != null && line != ".")
									body.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
								string file = Keep(from, to, body.ToString());
								writer.WriteLine("250 OK kept as " + Path.GetFileName(file));
								from = null;
								to.Clear();
								break;
							case "RSET":
								from = null;
								to.Clear();
								writer.WriteLine("250 OK");
								break;
							case "NOOP":
								writer.WriteLine("250 OK");
								break;
							case "QUIT":
								writer.WriteLine("221 Bye");
								return;
							default:
								writer.WriteLine("502 Command not implemented");
								break;
						}
					}
				}
				catch (IOException) { }
			}
		}

		/// <summary>
		/// The address of "MAIL FROM:&lt;a@b&gt;" or "RCPT TO:&lt;a@b&gt;".
		/// </summary>
		private static string Address(string line)
		{
			int colon = line.IndexOf(':');
			string a = colon < 0 ? "" : line.Substring(colon + 1).Trim();
			int sp = a.IndexOf(' ');
			if (sp > 0) a = a.Substring(0, sp);
			return a.Trim('<', '>');
		}

		private static string Keep(string from, List<string> to, string message)
		{
			lock (fileLock)
			{
				counter++;
				string file = Path.Combine(dataDir, counter.ToString("0000") + ".eml");
				File.WriteAllText(file, $"X-Envelope-From: {from}\r\nX-Envelope-To: {string.Join(", ", to)}\r\n{message}", new UTF8Encoding(false));
				Console.WriteLine($"mail from {from} to {string.Join(", ", to)} kept as {file}");
				return file;
			}
		}
	}
}
