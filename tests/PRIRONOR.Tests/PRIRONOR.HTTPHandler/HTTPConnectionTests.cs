/*
 * Drives HTTPConnection against a local server that answers each request with its method, path and
 * query, content type and body, so each test checks exactly what was sent. The requests cover GET,
 * form POST, PUT and multipart POST. The failures cover a 404 response, a refused connection and
 * malformed URLs. A last test loads cookies from JSON.
 */
using System;
using System.Net;
using System.Text;
using PRIRONOR.HTTPHandler;
using Xunit;

namespace PRIRONOR.Tests.HTTPHandler
{
    public class HTTPConnectionTests
    {
        /// <summary>
        /// Unwraps AggregateException and PropagationException layers until it reaches the first
        /// other exception, so tests assert the root cause whatever wrapping the connection adds;
        /// the test fails if nothing was thrown.
        /// </summary>
        static Exception Failure(Action a)
        {
            var ex = Record.Exception(a);
            while (ex is AggregateException || ex is PropagationException) ex = ex.InnerException;
            Assert.NotNull(ex);
            return ex;
        }

        [Theory]
        [InlineData("quote?sym=IBM")]
        [InlineData("a/b")]
        public void GetReturnsTheServersTextResponse(string path)
        {
            using (var server = new HttpServer())
            {
                string text = new HTTPConnection().GET(server.Url + path);
                // Only the first echoed line is checked, so whatever content type and body the GET
                // carries are not part of the test.
                Assert.StartsWith($"GET /{path}\n", text);
            }
        }

        [Fact]
        public void PostWithoutContentTypeIsSentAsAForm()
        {
            using (var server = new HttpServer())
            {
                string text = new HTTPConnection().POST(server.Url + "p", "a=1&b=2");
                Assert.Equal("POST /p\napplication/x-www-form-urlencoded\na=1&b=2", text);
            }
        }

        [Fact]
        public void PutCarriesItsBody()
        {
            using (var server = new HttpServer())
            {
                string text = new HTTPConnection().REQ(server.Url + "p", "a=1&b=2", HTTPConnection.RequestMethod.PUT);
                Assert.Equal("PUT /p\napplication/x-www-form-urlencoded\na=1&b=2", text);
            }
        }

        [Fact]
        public void MultipartPostCarriesEachPart()
        {
            using (var server = new HttpServer())
            {
                // A fixed boundary makes the encoded body predictable, so it can be compared
                // character for character below.
                var form = new MultipartFormDataContent { Boundary = "XyZ" };
                form.Add(new MultipartContentText { Name = "note", ContentText = "héllo" });
                form.Add(new MultipartContentBinary { Name = "file", FileName = "d.bin", ContentBin = Encoding.ASCII.GetBytes("BIN") });
                // The content type carries the boundary, so it is copied from the form onto the
                // connection before posting.
                var conn = new HTTPConnection { ContentType = form.ContentType };

                string text = conn.POST(server.Url + "upload", form.ToBinary());

                Assert.Equal("POST /upload\nmultipart/form-data; boundary=XyZ\n"
                    + "--XyZ\r\nContent-Disposition: form-data; name=\"note\"\r\n\r\nhéllo\r\n"
                    + "--XyZ\r\nContent-Disposition: form-data; name=\"file\"; filename=\"d.bin\"\r\nContent-Type: application/octet-stream\r\n\r\nBIN\r\n"
                    + "--XyZ--\r\n", text);
            }
        }

        [Fact]
        public void ServerErrorStatusIsThrownAsWebException()
        {
            using (var server = new HttpServer())
            {
                var ex = Assert.IsType<WebException>(Failure(() => new HTTPConnection().GET(server.Url + "missing")));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)ex.Response).StatusCode);
                // Asked to eat errors, GetTaskResult logs the failure and gives the default result.
                var conn = new HTTPConnection();
                Assert.Null(conn.GetTaskResult(conn.GETAsync(server.Url + "missing"), true));
            }
        }

        [Fact]
        public void RefusedConnectionAndBadUrlsFail()
        {
            var conn = new HTTPConnection();
            // FreePort returns a port whose listener has already stopped, so the connect is
            // expected to be refused.
            var refused = Assert.IsType<WebException>(Failure(() => conn.GET($"http://127.0.0.1:{Loopback.FreePort()}/")));
            Assert.Equal(WebExceptionStatus.ConnectFailure, refused.Status);
            // A blank URL fails with ArgumentNullException rather than a format error, while text
            // that is not a URL fails with UriFormatException.
            Assert.IsType<ArgumentNullException>(Failure(() => conn.GET(" ")));
            Assert.IsType<UriFormatException>(Failure(() => conn.GET("not a url")));
        }
   
        [Fact]
        public void CookiesLoadFromJsonAndBadJsonKeepsThem()
        {
            var conn = new HTTPConnection();
            conn.SetAllCookies("[{\"Name\":\"a\",\"Value\":\"1\",\"Domain\":\"example.com\",\"Path\":\"/\"},"
                + "{\"name\":\"b\",\"value\":\"2\",\"domain\":\"example.com\",\"path\":\"/x\"}]");
            Assert.Equal("b=2; a=1", conn.GetCookies("http://example.com/x/y"));
            Assert.Equal("a=1", conn.GetCookies("http://example.com/"));

            // Malformed JSON must leave the existing cookies in place rather than clearing them.
            conn.SetAllCookies("{not json");
            Assert.Equal("a=1", conn.GetCookies("http://example.com/"));
        }
    }
}
