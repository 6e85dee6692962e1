using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using RefGrabItBHO;
using Xunit;

namespace RefGrabIt.Tests
{
    public class JobTests : BhoTest
    {
        private const string sMime = "RefGrabItBHO.RefGrabItMime";
        private const string sMimeClsid = "{52E3D104-6925-4258-AE1A-D36841579FBD}";

        [Fact]
        public void ButtonPutsTheScriptWithVersionAndIdIntoThePage()
        {
            File.WriteAllText(sPrefsFile, "RGI42\n");
            run("go http://example.test/a.html", "button");
            string sScript = scriptIn("http://example.test/a.html");
            Assert.Contains(sServerUrl + "/addtorw.asp?ScriptType=IE&Version=2009.6.15&rgiid=RGI42&t=", sScript);
            Assert.DoesNotContain("&nw=true", sScript);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void IdIsAskedOfTheServerOnceAndSavedInRgiPrefs(bool bEmptyFile)
        {
            if (bEmptyFile)
                File.WriteAllText(sPrefsFile, "");
            run("go http://example.test/a.html", "button");
            string sId = File.ReadAllText(sPrefsFile).Trim();
            Assert.StartsWith("RGI", sId);
            Assert.Contains("&rgiid=" + sId + "&t=", scriptIn("http://example.test/a.html"));

            RefGrabItBHO.RefGrabIt.sRgiId = "";
            run("button");
            Assert.Single(Regex.Matches(run(), "ScriptType=genrgiid"));
            Assert.Equal(sId, RefGrabItBHO.RefGrabIt.sRgiId);
        }

        [Fact]
        public void StoredPreferencesSetTheNewWindowFlagAndTheExportAssociations()
        {
            File.WriteAllText(sPrefsFile, "RGIprefs\n");
            new WebClient().DownloadString(sServerUrl + "/preferences.aspx?rgiid=RGIprefs&Popin=0&Export=1");
            run("go http://example.test/a.html", "button");
            Assert.Contains("&rgiid=RGIprefs&nw=true&t=", scriptIn("http://example.test/a.html"));
            foreach (string sExtension in new string[] { ".enw", ".ris" })
                Assert.Equal(sMime, Registry.ClassesRoot.OpenSubKey(sExtension).GetValue(""));
            Assert.Equal(sMimeClsid, mimeClsid("application/x-endnote-refer"));
            Assert.Equal(sMimeClsid, mimeClsid("application/x-Research-Info-Systems"));

            new WebClient().DownloadString(sServerUrl + "/preferences.aspx?rgiid=RGIprefs&Popin=1&Export=0");
            RefGrabItBHO.RefGrabIt.sRgiId = "";
            run("button");
            Assert.DoesNotContain("&nw=true", scriptIn("http://example.test/a.html"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(".enw"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(".ris"));
            Assert.Equal("", mimeClsid("application/x-endnote-refer"));
            Assert.Equal("", mimeClsid("application/x-Research-Info-Systems"));
        }

        private static object mimeClsid(string sContentType)
        {
            return Registry.ClassesRoot.OpenSubKey(@"Mime\Database\Content Type\" + sContentType).GetValue("CLSID");
        }

        [Fact]
        public void ErrorReportsInARowAllReachTheServerAndLaterRequestsStillGetThrough()
        {
            run("go http://example.test/a.html", "button");
            for (int i = 1; i <= 4; i++)
                RefGrabItBHO.RefGrabIt.handleException(new Exception("report " + i), "caller" + i, 1);
            for (int i = 1; i <= 4; i++)
                waitFor("Caller=caller" + i + "&Plugin=Internet Explorer");

            RefGrabItBHO.RefGrabIt.sRgiId = "";
            run("button");
            Assert.Equal(2, Regex.Matches(run(), "ScriptType=prefs").Count);
        }

        [Fact]
        public void ToolsMenuPutsThePreferencesScriptIntoThePage()
        {
            File.WriteAllText(sPrefsFile, "RGItools\n");
            run("go http://example.test/a.html", "tools");
            Assert.Contains("/addtorw.asp?ScriptType=IE&Version=2009.6.15&Mode=P&rgiid=RGItools&t=", scriptIn("http://example.test/a.html"));
        }

        [Fact]
        public void ContextMenuPutsTheButtonsScriptIntoThePage()
        {
            File.WriteAllText(sPrefsFile, "RGIcontext\n");
            run("go http://example.test/a.html", "context");
            Assert.Contains("RWAddToRW1();", scriptIn("http://example.test/a.html"));
            Assert.Contains("&rgiid=RGIcontext&t=", scriptIn("http://example.test/a.html"));
        }

        [Fact]
        public void ButtonFollowsTheTabThatGainsFocus()
        {
            File.WriteAllText(sPrefsFile, "RGItabs\n");
            run("go http://example.test/first.html", "tab", "go http://example.test/second.html", "tab 1", "button");
            scriptIn("http://example.test/first.html");
            Assert.DoesNotContain("execScript in http://example.test/second.html", run());
        }

        [Fact]
        public void LeavingThePreferencesPageReadsThePreferencesAgain()
        {
            File.WriteAllText(sPrefsFile, "RGIleave\n");
            run("go http://example.test/a.html", "button");
            Assert.DoesNotContain("&nw=true", scriptIn("http://example.test/a.html"));
            run("go " + sServerUrl + "/preferences.aspx?rgiid=RGIleave&Popin=0&Export=0", "go http://example.test/b.html", "button");
            Assert.Contains("&rgiid=RGIleave&nw=true&t=", scriptIn("http://example.test/b.html"));
        }

        [Fact]
        public void CreationPointsTheInstallersKeysAtTheInstallFolder()
        {
            RegistryKey[] aRoots = { Registry.CurrentUser, Registry.ClassesRoot, Registry.LocalMachine };
            string[] aKeys = { @"SOFTWARE\Microsoft\Internet Explorer\MenuExt\RefGrab-It", @"RefGrabItBHO.RefGrabItMime\Shell\Open\Command",
                @"SOFTWARE\Microsoft\Internet Explorer\Extensions\{8B44F824-7A95-4ccf-9B65-56FC12408E2C}" };
            for (int i = 0; i < 3; i++)
                aRoots[i].DeleteSubKeyTree(aKeys[i], false);
            new RefGrabItBHO.RefGrabIt();
            for (int i = 0; i < 3; i++)
                Assert.Null(aRoots[i].OpenSubKey(aKeys[i]));

            for (int i = 0; i < 3; i++)
                aRoots[i].CreateSubKey(aKeys[i]);
            new RefGrabItBHO.RefGrabIt();
            Assert.Equal(Path.Combine(sDir, "ContextMenu.htm"), aRoots[0].OpenSubKey(aKeys[0]).GetValue(null));
            Assert.Equal(Path.Combine(sDir, "ExportHandler.exe") + " %1", aRoots[1].OpenSubKey(aKeys[1]).GetValue(null));
            Assert.Equal(Path.Combine(sDir, "gallarix.ico"), aRoots[2].OpenSubKey(aKeys[2]).GetValue("Icon"));
            Assert.Equal(Path.Combine(sDir, "gallarix.ico"), aRoots[2].OpenSubKey(aKeys[2]).GetValue("HotIcon"));
            for (int i = 0; i < 3; i++)
                aRoots[i].DeleteSubKeyTree(aKeys[i]);
        }
    }
}
