using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using InternetExplorer;
using RefGrabItBHO;
using RefGrabItServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RefGrabIt.Tests
{
    // Each test: the RefGrabIt server stand-in, RequestUrl.txt beside RefGrabIt.dll pointing at it, and the IE stand-in with one tab.
    public abstract class BhoTest : IDisposable
    {
        protected static readonly string sDir = Path.GetDirectoryName(new Uri(typeof(RefGrabItButton).Assembly.CodeBase).LocalPath);
        protected static readonly string sPrefsFile = Path.Combine(sDir, "rgi.prefs");
        protected static readonly string sServerUrl;
        private readonly StringWriter oOut = new StringWriter();
        private readonly TextWriter oConsole = Console.Out;
        protected readonly Explorer oExplorer;

        static BhoTest()
        {
            TcpListener oFree = new TcpListener(IPAddress.Loopback, 0);
            oFree.Start();
            int nPort = ((IPEndPoint)oFree.LocalEndpoint).Port;
            oFree.Stop();
            Server.start(nPort);
            sServerUrl = "http://127.0.0.1:" + nPort + "/refgrabit";
        }

        protected BhoTest()
        {
            File.WriteAllText(Path.Combine(sDir, "RequestUrl.txt"), sServerUrl);
            File.Delete(sPrefsFile);
            RefGrabItBHO.RefGrabIt.sRgiId = "";
            RefGrabItBHO.RefGrabIt.bNewWindow = false;
            RefGrabItButton.oCurrentDocument = null;
            Console.SetOut(TextWriter.Synchronized(oOut));
            oExplorer = new Explorer();
        }

        public void Dispose()
        {
            oExplorer.command("quit");
            Console.SetOut(oConsole);
        }

        // runs the IE stand-in's commands and answers all that was printed so far
        protected string run(params string[] aCommands)
        {
            foreach (string sCommand in aCommands)
                oExplorer.command(sCommand);
            return oOut.ToString();
        }

        // the last script that the BHO ran in the page at sUrl
        protected string scriptIn(string sUrl)
        {
            MatchCollection aScripts = Regex.Matches(run(), "^execScript in " + Regex.Escape(sUrl) + ": (.*)$", RegexOptions.Multiline);
            Assert.NotEmpty(aScripts);
            return aScripts[aScripts.Count - 1].Groups[1].Value;
        }

        protected void waitFor(string sText)
        {
            for (int i = 0; i < 100 && !run().Contains(sText); i++)
                Thread.Sleep(100);
            Assert.Contains(sText, run());
        }
    }
}
