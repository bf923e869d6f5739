/*
 * Checks MYSQL's web calls: an image lookup by AttrID, two ways of sending an SMS, and opening a
 * URL in the browser that the registry names. Sent messages are read back from the outbox file,
 * where each line holds a number, a tab and the text. The constructor sets Conn02 to 1 before
 * every test, because one test sets it to 0.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace brivatro.Tests
{
    /// <summary>
    /// Helpers that run through the web service stand-in (stubs/smsapi.py, reached through
    /// http_proxy, with its outbox in BRIVATRO_OUTBOX) and the browser stand-in (stubs/browser.exe,
    /// logging to BROWSER_LOG).
    /// </summary>
    public class WebServiceTests
    {
        /// <summary>
        /// Read once per process. Sent treats a missing file as meaning that no messages have been
        /// sent yet.
        /// </summary>
        static readonly string Outbox = Environment.GetEnvironmentVariable("BRIVATRO_OUTBOX");

        public WebServiceTests()
        {
            // xUnit builds a new instance for each test, so this resets the static Conn02 that the
            // GETimage test sets to 0.
            MYSQL.Conn02 = 1;
        }

        static string Sent()
        {
            return File.Exists(Outbox) ? File.ReadAllText(Outbox) : "";
        }

        [Fact]
        public void GETimage_GivesTheUrlForAKnownAttrID_AndNullOtherwise()
        {
            // A known AttrID gives its URL and an unknown one gives null. With Conn02 at 0, even
            // the known ID gives null.
            Assert.Equal("http://images.example/attr/1001.jpg", MYSQL.GETimage("1001"));
            Assert.Null(MYSQL.GETimage("9999"));
            MYSQL.Conn02 = 0;
            Assert.Null(MYSQL.GETimage("1001"));
        }

        [Fact]
        public void RTXXTZ_SendsTheMessage_AndReturnsTheResult()
        {
            string result = null;
            // Success must leave no box open, so ClosedAfter returns null. The result text and the
            // outbox are both checked.
            Assert.Null(Boxes.ClosedAfter(10000, () => result = MYSQL.RTXXTZ("13800000001", "验证码 1234")));
            Assert.StartsWith("发送成功,", result);
            Assert.Contains("13800000001\t验证码 1234", Sent());
            // &, # and + in the text reach the service as they are.
            Assert.Null(Boxes.ClosedAfter(10000, () => result = MYSQL.RTXXTZ("13800000001", "A&B=1 #2 +3")));
            // The trailing \n shows that the whole text arrived as one line. It was not cut at &
            // or #, and + was not turned into a space.
            Assert.Contains("13800000001\tA&B=1 #2 +3\n", Sent());
        }

        [Fact]
        public void RTXXTZ_ReturnsTheRefusal_AndItsBoxStaysOpen()
        {
            string result = null;
            // The refusal box is not captioned 提示, so StartKiller leaves it; closing it after the
            // killer's tick keeps that timer from reaching a later test's box.
            Assert.Equal("信息发送提示", Boxes.ClosedAfter(3500, () => result = MYSQL.RTXXTZ("123", "hello")));
            // The number 123 is refused, so nothing for it reaches the outbox.
            Assert.StartsWith("发送失败,", result);
            Assert.DoesNotContain("123\thello", Sent());
        }

        [Fact]
        public void XXTZ_DeliversTheMessageToTheOutbox()
        {
            Assert.Null(Boxes.ClosedAfter(10000, () => MYSQL.XXTZ("13900000002", "会议通知")));
            Assert.Contains("13900000002\t会议通知", Sent());
            Assert.Null(Boxes.ClosedAfter(10000, () => MYSQL.XXTZ("13900000002", "A&B=1 #2 +3")));
            Assert.Contains("13900000002\tA&B=1 #2 +3\n", Sent());
        }

        [Fact]
        public void OpenDefaultBrowserUrl_HandsTheUrlToTheDefaultBrowser()
        {
            string log = Environment.GetEnvironmentVariable("BROWSER_LOG");
            // Goes four levels up from the test output directory to reach the stubs folder.
            string browser = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/browser.exe"));
            // Points the http open command at the browser program. %1 is where the URL is put.
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"http\shell\open\command"))
            {
                key.SetValue("", "\"" + browser + "\" %1");
            }
            try
            {
                Assert.Null(Boxes.ClosedAfter(5000, () => MYSQL.OpenDefaultBrowserUrl("http://update.example/setup.exe")));
                // The browser runs as a separate process, so the log is polled for up to 5 s (50
                // times 100 ms) before the final assert.
                for (int i = 0; i < 50 && !(File.Exists(log) && File.ReadAllText(log).Contains("http://update.example/setup.exe")); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Contains("http://update.example/setup.exe", File.ReadAllText(log));
            }
            finally
            {
                // Removes the key even when an assert throws, so that later http opens do not
                // launch this browser.
                Registry.ClassesRoot.DeleteSubKeyTree(@"http\shell\open\command");
            }
        }
    }
}
