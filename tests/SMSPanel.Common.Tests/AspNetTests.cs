/*
 * Runs the library's ASP.NET helpers inside a real ASP.NET pipeline. AspNetHost copies the test
 * assemblies into a temporary site, starts ASP.NET's host in its own application domain and passes
 * each request to HttpRuntime. LibraryHandler serves every *.test page by calling the helper that
 * the page name and query choose. RecordingRequest collects the status, headers and body for the
 * tests to check. The host is built once, on first use, and shared by every test in the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using SMSPanel.Common.Extensions;
using Xunit;

namespace SMSPanel.Common.Tests
{
    public class AspNetTests
    {
        /// <summary>
        /// Lazy builds the site and host only when the first test reads Host.Value, and every later
        /// test reuses them.
        /// </summary>
        private static readonly Lazy<AspNetHost> Host = new Lazy<AspNetHost>(AspNetHost.Create);

        [Fact]
        public void RedirectToUrl_AnswersWithTheCodeAndLocation()
        {
            // The query string is the whole status code, because LibraryHandler passes it straight
            // to int.Parse.
            var response = Host.Value.Get("redirect.test", "301");
            Assert.Equal(301, response.Status);
            Assert.Equal("https://example.com/sms?id=1", response.Headers["Location"]);
            Assert.Equal(302, Host.Value.Get("redirect.test", "302").Status);
        }

        [Fact]
        public void DisableBrowserCache_NoStoreAndExpired()
        {
            var response = Host.Value.Get("nocache.test");
            Assert.Contains("no-store", response.Headers["Cache-Control"]);
            Assert.Contains("no-cache", response.Headers["Cache-Control"]);
            // an Expires that is not a date, such as ASP.NET's "-1", means already expired (RFC 7234 5.3)
            Assert.True(!DateTime.TryParse(response.Headers["Expires"], out var expires) || expires < DateTime.Now);
        }

        [Fact]
        public void IsImageFile_OnlyForImages()
        {
            // The "png" query makes the handler send the decoded Png bytes; any other query sends
            // plain text bytes.
            Assert.Equal("True", Host.Value.Get("image.test", "png").Body);
            Assert.Equal("False", Host.Value.Get("image.test", "text").Body);
        }
    }

    /// <summary>
    /// The pages of the test site: each calls the library as the site does.
    /// </summary>
    public class LibraryHandler : IHttpHandler
    {
        /// <summary>
        /// Base64 bytes used as the uploaded file for the png query; the test expects IsImageFile
        /// to answer True for them.
        /// </summary>
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC";

        /// <summary>
        /// False makes ASP.NET create a fresh handler for each request.
        /// </summary>
        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            // The file name without extension picks the helper: redirect.test gives "redirect",
            // nocache.test gives "nocache", and any other name, such as image.test, falls to
            // default.
            switch (Path.GetFileNameWithoutExtension(context.Request.Path))
            {
                case "redirect":
                    // A non-numeric query makes int.Parse throw, and the request ends with
                    // ASP.NET's error response instead of a redirect.
                    CommonHelper.RedirectToUrl("https://example.com/sms?id=1", int.Parse(context.Request.QueryString.ToString()));
                    break;
                case "nocache":
                    new HttpContextWrapper(context).DisableBrowserCache();
                    break;
                default:
                    var bytes = context.Request.QueryString.ToString() == "png" ? Convert.FromBase64String(Png) : Encoding.UTF8.GetBytes("not an image");
                    // Response.Write of a bool writes "True" or "False", the exact text the test
                    // compares.
                    context.Response.Write(CommonHelper.IsImageFile(new PostedFile(bytes)));
                    break;
            }
        }
    }

    /// <summary>
    /// Only InputStream is overridden; any other HttpPostedFileBase member keeps the base behaviour
    /// of throwing NotImplementedException.
    /// </summary>
    public class PostedFile : HttpPostedFileBase
    {
        private readonly Stream _stream;

        public PostedFile(byte[] bytes)
        {
            _stream = new MemoryStream(bytes);
        }

        public override Stream InputStream => _stream;
    }

    /// <summary>
    /// Serializable so that the recorded response is copied back across the application domain
    /// boundary to the calling test.
    /// </summary>
    [Serializable]
    public class HostedResponse
    {
        public int Status;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public string Body = "";
    }

    /// <summary>
    /// ASP.NET's own in-process host over a temporary site whose bin holds the test's assemblies.
    /// </summary>
    public class AspNetHost : MarshalByRefObject
    {
        public static AspNetHost Create()
        {
            // A GUID in the directory name keeps each run's site apart from earlier ones.
            var site = Path.Combine(Path.GetTempPath(), "smspanel-site-" + Guid.NewGuid().ToString("N"));
            var bin = Directory.CreateDirectory(Path.Combine(site, "bin")).FullName;
            // System.Web.Mvc is left out: its start code needs the rest of ASP.NET MVC, and no page here uses it
            foreach (var dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").Where(f => !f.EndsWith("System.Web.Mvc.dll")))
                File.Copy(dll, Path.Combine(bin, Path.GetFileName(dll)));
            // The connection string points at port 14330, where SqlServerStubFixture listens, and
            // the handler entry sends every *.test path to LibraryHandler in the test assembly.
            File.WriteAllText(Path.Combine(site, "Web.config"), @"<configuration>
  <connectionStrings>
    <add name=""SmsPanelContext"" connectionString=""Data Source=127.0.0.1,14330;Initial Catalog=smspanel;User ID=smspanel;Password=smspanel"" />
  </connectionStrings>
  <system.web>
    <httpHandlers><add verb=""*"" path=""*.test"" type=""SMSPanel.Common.Tests.LibraryHandler, SMSPanel.Common.Tests"" /></httpHandlers>
  </system.web>
</configuration>");
            // The host object is created inside the new application domain; the cast gives a
            // proxy, so Get and the request handling run there.
            return (AspNetHost)ApplicationHost.CreateApplicationHost(typeof(AspNetHost), "/", site);
        }

        public HostedResponse Get(string page, string query = "")
        {
            var request = new RecordingRequest(page, query);
            // ProcessRequest can finish asynchronously, so Get waits for EndOfRequest; after 30
            // seconds it returns whatever has been recorded so far.
            HttpRuntime.ProcessRequest(request);
            request.Ended.WaitOne(TimeSpan.FromSeconds(30));
            return request.Response;
        }

        private class RecordingRequest : SimpleWorkerRequest
        {
            public readonly HostedResponse Response = new HostedResponse();
            public readonly System.Threading.ManualResetEvent Ended = new System.Threading.ManualResetEvent(false);

            /// <summary>
            /// TextWriter.Null discards the base class's output, since every Send method whose data
            /// the tests need is overridden here.
            /// </summary>
            public RecordingRequest(string page, string query) : base(page, query, TextWriter.Null) { }

            public override void SendStatus(int statusCode, string statusDescription) => Response.Status = statusCode;

            /// <summary>
            /// Known headers arrive as an index, and GetKnownResponseHeaderName turns it into the
            /// name, such as Location, that the tests look up.
            /// </summary>
            public override void SendKnownResponseHeader(int index, string value) => Response.Headers[GetKnownResponseHeaderName(index)] = value;

            public override void SendUnknownResponseHeader(string name, string value) => Response.Headers[name] = value;

            /// <summary>
            /// The body can arrive in several chunks, so each chunk is appended rather than
            /// replacing the last.
            /// </summary>
            public override void SendResponseFromMemory(byte[] data, int length) => Response.Body += Encoding.UTF8.GetString(data, 0, length);

            public override void EndOfRequest() => Ended.Set();
        }
    }
}
