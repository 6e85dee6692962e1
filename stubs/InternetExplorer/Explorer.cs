// A stand-in for Internet Explorer, for machines that have none: it loads the RefGrabIt BHO into each tab as IE does
// and reads commands from standard input, one a line: go URL, tab, tab N, button, tools, context, quit.
// It prints each script that the BHO runs in a page, with that page's URL.
using System;
using System.Collections.Generic;
using System.Net;
using mshtml;
using SHDocVw;
using RefGrabItBHO;

namespace InternetExplorer
{
    public class Page : HTMLDocument, IHTMLWindow2
    {
        private Tab oTab;
        private string sUrl;

        public Page(Tab oTab, string sUrl)
        {
            this.oTab = oTab;
            this.sUrl = sUrl;
        }

        public IHTMLWindow2 parentWindow
        {
            get { return this; }
        }

        public bool hasFocus()
        {
            return oTab.oExplorer.oFocused == oTab;
        }

        public object execScript(string code, string language)
        {
            Console.WriteLine("execScript in " + sUrl + ": " + code);
            return null;
        }
    }

    public class Tab : WebBrowser
    {
        public Explorer oExplorer;
        public RefGrabIt oBho = new RefGrabIt();

        public object Document { get; private set; }

        public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
        public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
        public event DWebBrowserEvents2_WindowStateChangedEventHandler WindowStateChanged;

        public Tab(Explorer oExplorer)
        {
            this.oExplorer = oExplorer;
            oBho.SetSite(this);
        }

        public void navigate(string sUrl)
        {
            object oUrl = sUrl, oEmpty = null;
            bool bCancel = false;
            if (BeforeNavigate2 != null)
                BeforeNavigate2(this, ref oUrl, ref oEmpty, ref oEmpty, ref oEmpty, ref oEmpty, ref bCancel);
            if (bCancel)
                return;

            try
            {
                new WebClient().DownloadString(sUrl);
            }
            catch (Exception)
            {
                // a page that can't be had stays blank
            }

            Document = new Page(this, sUrl);
            if (DocumentComplete != null)
                DocumentComplete(this, ref oUrl);
        }

        public void focus()
        {
            oExplorer.oFocused = this;
            // OLECMDIDF_WINDOWSTATE_USERVISIBLE | OLECMDIDF_WINDOWSTATE_ENABLED
            if (WindowStateChanged != null)
                WindowStateChanged(3, 3);
        }
    }

    public class Explorer
    {
        public List<Tab> aTabs = new List<Tab>();
        public Tab oFocused;

        public Explorer()
        {
            oFocused = new Tab(this);
            aTabs.Add(oFocused);
        }

        public void command(string sLine)
        {
            string[] aWords = sLine.Trim().Split(new char[] { ' ' }, 2);
            switch (aWords[0])
            {
                case "go":
                    oFocused.navigate(aWords[1]);
                    break;
                case "tab":
                    if (aWords.Length > 1)
                        aTabs[int.Parse(aWords[1]) - 1].focus();
                    else
                    {
                        aTabs.Add(new Tab(this));
                        aTabs[aTabs.Count - 1].focus();
                    }
                    break;
                case "button":
                    click(new RefGrabItButton());
                    break;
                case "tools":
                    click(new RefGrabItToolMenu());
                    break;
                case "context":
                    // what ContextMenu.htm does
                    new RefGrabItContext();
                    break;
                case "quit":
                    foreach (Tab oTab in aTabs)
                        oTab.oBho.SetSite(null);
                    break;
                default:
                    Console.WriteLine("commands: go URL, tab, tab N, button, tools, context, quit");
                    break;
            }
        }

        private void click(IOleCommandTarget oTarget)
        {
            OLECMD oCmd = new OLECMD();
            oTarget.QueryStatus(Guid.Empty, 1, ref oCmd, IntPtr.Zero);
            if ((oCmd.cmdf & OLECMDF.OLECMDF_ENABLED) != 0)
                oTarget.Exec(Guid.Empty, 0, OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, IntPtr.Zero, IntPtr.Zero);
        }

        public static void Main()
        {
            Explorer oExplorer = new Explorer();
            string sLine;
            while ((sLine = Console.ReadLine()) != null && sLine.Trim() != "quit")
                oExplorer.command(sLine);
            oExplorer.command("quit");
        }
    }
}
