/*
 * Runs the search engine against the stub forum loaded from sample.json, which it reaches by
 * making the stub the default proxy, and checks both the reported finds and the failure messages.
 * xUnit builds a new class instance for each test, so each test gets its own forum with fresh
 * sessions, thanks and failure counts.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Sites.Search;
using UfsForum;
using Xunit;

namespace Ralrovan.Tests
{
    public class UfsSearchEngineTests
    {
        private UfsSearchEngine m_engine = new UfsSearchEngine();

        //-- A stand-in forum of the test's own, as the proxy
        public UfsSearchEngineTests()
        {
            // Binding to port 0 lets the system pick a free port, which is then released so the
            // forum can listen on it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            new Forum("sample.json").Start(port);
            // Requests that go through the default proxy, such as those to ufs.pl, reach the stub,
            // which answers according to the request path.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        [Fact]
        public void SearchReportsEveryLinkOfTheMatchingThreads()
        {
            List<string> found = new List<string>();
            List<int> progress = new List<int>();
            m_engine.SearchProgressEvent += (sender, e) => progress.Add(e.Progress);
            m_engine.SearchFoundEvent += (sender, e) => found.Add(e.Link + " " + e.Url + " " + e.Path);

            m_engine.Search("MATRIX", "ralrovan", "tajne");

            string thread = "http://ufs.pl/forum/showthread.php?t=";
            Assert.Equal(new string[]
            {
                "<<http://rs.pl/matrix1.rar>> " + thread + "101 Pełnometrażowe > Jakość DVD",
                "<<http://rs.pl/matrix2.rar>> " + thread + "101 Pełnometrażowe > Jakość DVD",
                "Ralrovan://|matrix2.avi|7340|/ " + thread + "102 Krótkometrażowe",
                "<<http://rs.pl/ost.zip>> " + thread + "103 Ścieżki dźwiękowe",
                "Ralrovan://|ost.zip|1024|/ " + thread + "103 Ścieżki dźwiękowe"
            }, found);
            Assert.All(progress, p => Assert.InRange(p, 0, 100));
        }

        [Fact]
        public void SearchThrowsTheLanguageFileTextOnEachFailure()
        {
            Assert.Equal("Nothing found.", Assert.Throws<Exception>(() => m_engine.Search("shrek 2", "ralrovan", "tajne")).Message);
            // Order matters here. Each of the five wrong passwords adds one failure, so the sixth
            // login fails even with the right password, because the stub checks the count (now 5)
            // before it checks the password.
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal("Bad username or password.", Assert.Throws<Exception>(() => m_engine.Search("matrix", "ralrovan", "wrong")).Message);
            }
            Assert.Equal("Too many failed logins; wait 15 minutes.", Assert.Throws<Exception>(() => m_engine.Search("matrix", "ralrovan", "tajne")).Message);
        }
    }
}
