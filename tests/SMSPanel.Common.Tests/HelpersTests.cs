/*
 * Exercises the shared helper classes one behaviour per test: encryption and hashing, text and
 * exception formatting, XML and JSON parsing, the in-memory cache, named locks, random tokens,
 * predicate composition and two outgoing HTTP calls. The HTTP tests start a local HttpListener on
 * a port from FreePort, so no outside server is needed. InMemoryCache and NamedLocker are used
 * through static calls, so state persists across tests and each test uses its own keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SMSPanel.Common.Enums;
using SMSPanel.Common.Extensions;
using Xunit;

namespace SMSPanel.Common.Tests
{
    /// <summary>
    /// Target type for the XML and JSON parsing test; the property names match the element and key
    /// names in its input.
    /// </summary>
    public class Person
    {
        public string Name { get; set; }
        public int Age { get; set; }
    }

    public class HelpersTests
    {
        [Fact]
        public void Rijndael_RoundTripsOnlyWithTheSameKey()
        {
            const string text = "سلام SMS panel";
            Assert.Equal(text, CommonHelper.DecryptRijndael(CommonHelper.EncryptRijndael(text)));
            var withSalt = CommonHelper.EncryptRijndael(text, "another-salt");
            Assert.Equal(text, CommonHelper.DecryptRijndael(withSalt, "another-salt"));

            string otherKey;
            // Decrypting with the default key instead of the salt may throw or may return
            // different text; both outcomes count as failing to recover the plaintext.
            try { otherKey = CommonHelper.DecryptRijndael(withSalt); }
            catch (CryptographicException) { otherKey = null; }
            Assert.NotEqual(text, otherKey);
        }

        [Fact]
        public void Hashes_MatchIndependentValues()
        {
            // The expected digest and encoded password were computed outside this code, so the
            // assertions catch any change in the hashing.
            Assert.Equal("bda1fa48345336618741fd2c4bc02809eb099c49a9b02fb5056401ab6d4dc3e6", CommonHelper.Sha256("سلام"));
            Assert.Equal("AlD8lBRTTTnm/Yql2i9MCaGTHFU=", CommonHelper.EncodePassword("password", "AAECAwQFBgcICQoLDA0ODw=="));
        }

        [Fact]
        public void TextHelpers()
        {
            Assert.Equal("سلام x", CommonHelper.DecodeEncodedNonAsciiCharacters(@"\u0633\u0644\u0627\u0645 x"));
            // Uri lowercases the host, while the path and query keep their case; the helper only
            // replaces the scheme.
            Assert.Equal("https://example.com/A?b=Token", CommonHelper.MakeUrlAsHttps(new Uri("http://Example.com/A?b=Token")));

            var exception = new InvalidOperationException("outer", new ArgumentException("inner cause"));
            // Both the inner message and the outer type name must appear, so the helper walks the
            // inner-exception chain.
            Assert.Contains("inner cause", CommonHelper.GetExceptionErrorMessage(exception));
            Assert.Contains("InvalidOperationException", CommonHelper.GetExceptionErrorMessage(exception));
            Assert.Contains("inner cause", QuickLog.GetExceptionErrorMessage(exception));
        }

        [Fact]
        public void Parsers_ReadXmlAndJson()
        {
            const string xml = "  <?xml version=\"1.0\"?><Person><Name>Ali</Name><Age>30</Age></Person>";
            // DeserializeXml is given trimmed input, while the ParseXML extension on the next line
            // is expected to cope with the leading spaces itself.
            Assert.Equal("Ali", CommonHelper.DeserializeXml<Person>(xml.Trim()).Name);
            Assert.Equal(30, xml.ParseXML<Person>().Age);
            var person = " {\"Name\":\"Sara\",\"Age\":25} ".ParseJSON<Person>();
            Assert.Equal(("Sara", 25), (person.Name, person.Age));
        }

        [Fact]
        public void InMemoryCache_CallsBackOnceAndKeepsNoNull()
        {
            var calls = 0;
            Func<string> callback = () => { calls++; return "value"; };
            // The second call with the same key must return the cached value without running the
            // callback, so calls stays 1 until Remove.
            Assert.Equal("value", InMemoryCache.GetOrSet("cache-test", 5, callback));
            Assert.Equal("value", InMemoryCache.GetOrSet("cache-test", 5, callback));
            Assert.Equal(1, calls);
            InMemoryCache.Remove("cache-test");
            InMemoryCache.GetOrSet("cache-test", 5, callback);
            Assert.Equal(2, calls);

            // A null result is not stored: the next call for the same key runs its new callback
            // and caches "later".
            Assert.Null(InMemoryCache.GetOrSet<string>("cache-null", 5, () => null));
            Assert.Equal("later", InMemoryCache.GetOrSet("cache-null", 5, () => "later"));

            Assert.Equal(SMSLang.FA, InMemoryCache.GetOrSetEum("cache-enum", 5, () => SMSLang.FA));
            // The key already holds FA, so the EN callback is ignored.
            Assert.Equal(SMSLang.FA, InMemoryCache.GetOrSetEum("cache-enum", 5, () => SMSLang.EN));
        }

        [Fact]
        public void NamedLocker_OneLockPerNameUntilDisposed()
        {
            var first = NamedLocker.GetLock("job");
            // GetLock returns the same object for a name until that object is disposed; after that
            // the name gets a new lock.
            Assert.Same(first, NamedLocker.GetLock("job"));
            Assert.NotSame(first, NamedLocker.GetLock("other"));
            first.Dispose();
            Assert.NotSame(first, NamedLocker.GetLock("job"));
        }

        [Fact]
        public void RandomToken_IsSixDigits()
        {
            Assert.Matches("^[0-9]{6}$", RandomToken.GetRandomNumber());
        }

        [Fact]
        public void PredicateBuilder_AndOr()
        {
            Expression<Func<int, bool>> moreThanTwo = x => x > 2;
            var numbers = Enumerable.Range(1, 6).AsQueryable();
            // On 1..6, x > 2 AND y < 5 leaves 3 and 4, while x > 2 OR y == 1 leaves 1, 3, 4, 5, 6.
            Assert.Equal(new[] { 3, 4 }, numbers.Where(moreThanTwo.And(y => y < 5)).ToArray());
            Assert.Equal(new[] { 1, 3, 4, 5, 6 }, numbers.Where(moreThanTwo.Or(y => y == 1)).ToArray());
        }

        [Fact]
        public void InvokeUrl_TrueWhenAnswered_FalseWhenNothingListens()
        {
            var port = FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // Answers exactly one request with 200, which is enough for the single InvokeUrl
                // call.
                listener.BeginGetContext(result =>
                {
                    var context = listener.EndGetContext(result);
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                }, null);
                Assert.True(WebClientWithTimeout.InvokeUrl($"http://127.0.0.1:{port}/"));
            }
            // The listener is disposed and a new free port is used, so the connection fails and
            // InvokeUrl returns false instead of throwing.
            Assert.False(WebClientWithTimeout.InvokeUrl($"http://127.0.0.1:{FreePort()}/", 2));
        }

        [Fact]
        public void TeamsAlert_IsValidJsonWithQuotesAndBackslashes()
        {
            var port = FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // The continuation reads the posted body and closes the response, which lets the
                // send task complete.
                var body = listener.GetContextAsync().ContinueWith(task =>
                {
                    var text = new StreamReader(task.Result.Request.InputStream).ReadToEnd();
                    task.Result.Response.Close();
                    return text;
                });
                // ZoomSendMessage is private, so it is reached through reflection and its returned
                // Task is waited on.
                var send = typeof(TeamsHelper).GetMethod("ZoomSendMessage", BindingFlags.NonPublic | BindingFlags.Static);
                ((Task)send.Invoke(null, new object[] { $"http://127.0.0.1:{port}/", "token", "Error \"send\"", @"at C:\sms\send.cs", "" })).Wait();
                var alert = body.Result.ParseJSON<Dictionary<string, string>>();
                // Quotes and backslashes must come back unchanged after parsing, which proves the
                // JSON body escapes them.
                Assert.Equal(("Error \"send\"", @"at C:\sms\send.cs"), (alert["Title"], alert["Description"]));
            }
        }

        private static int FreePort()
        {
            // Port 0 makes the OS choose a free port; after Stop, another process could take it
            // before the test binds it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
