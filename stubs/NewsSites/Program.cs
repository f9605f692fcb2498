// Stand-in for the screener and news sites the headline search reads, which no registry here serves.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace NewsSites
{
	/// <summary>
	/// Serves the result pages of a search site from files: a request for /some/path?...
	/// answers with DATA/some_path.html (page 1) or DATA/some_path.pN.html (page N, read from
	/// "page=N" or the 20-row offset "r=..."), and 404 past the last page. The headline search
	/// tabs are pointed at it with their URL (http://127.0.0.1:PORT/...).
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 18090;
			string dataDir = Path.GetFullPath("news-sites");
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
				else if (args[i] == "--data" && i + 1 < args.Length) dataDir = Path.GetFullPath(args[++i]);
				else
				{
					Console.Error.WriteLine("usage: NewsSites [--port N] [--data DIR]");
					return 2;
				}
			}
			Directory.CreateDirectory(dataDir);

			var listener = new HttpListener();
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Start();
			Console.WriteLine($"news sites stand-in on http://127.0.0.1:{port}/ serving {dataDir}");
			while (true)
			{
				HttpListenerContext ctx = listener.GetContext();
				try { Answer(ctx, dataDir); }
				catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
				finally { ctx.Response.Close(); }
			}
		}

		private static void Answer(HttpListenerContext ctx, string dataDir)
		{
			string path = ctx.Request.Url.AbsolutePath.Trim('/');
			string name = Regex.Replace(path.Length == 0 ? "index" : path, @"[^A-Za-z0-9.\-]", "_");
			int page = 1;
			string q = ctx.Request.QueryString["page"];
			string r = ctx.Request.QueryString["r"];
			if (!string.IsNullOrEmpty(q) && int.TryParse(q, out int p)) page = Math.Max(1, p);
			else if (!string.IsNullOrEmpty(r) && int.TryParse(r, out int offset)) page = Math.Max(1, (offset - 1) / 20 + 1);

			string file = Path.Combine(dataDir, page == 1 ? name + ".html" : $"{name}.p{page}.html");
			Console.WriteLine($"{ctx.Request.HttpMethod} {ctx.Request.Url.PathAndQuery} -> {Path.GetFileName(file)}");
			if (!File.Exists(file))
			{
				ctx.Response.StatusCode = 404;
				return;
			}
			byte[] data = File.ReadAllBytes(file);
			ctx.Response.ContentType = "text/html; charset=utf-8";
			ctx.Response.ContentLength64 = data.Length;
			ctx.Response.OutputStream.Write(data, 0, data.Length);
		}
	}
}
