using System;
using System.Text;
using mshtml;
using System.Runtime.InteropServices;
using SHDocVw;
using System.Reflection;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;
using WebBrowser = SHDocVw.WebBrowser;

namespace RefGrabItBHO
{
    #region interface declarations

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("b722bccb-4e68-101b-a2bc-00aa00404770")]
    public interface IOleCommandTarget
    {
        void QueryStatus([In, MarshalAs(UnmanagedType.LPStruct)] Guid pguidCmdGroup, [In] uint cCmds, [In, Out] ref OLECMD prgCmds, [In, Out] IntPtr pCmdText);

        void Exec([In, MarshalAs(UnmanagedType.LPStruct)] Guid pguidCmdGroup, [In] uint nCmdID, [In] OLECMDEXECOPT nCmdexecopt, [In] IntPtr pvaIn, [In, Out] IntPtr pvaOut);
    }

    public enum OLECMDF : uint
    {
        OLECMDF_SUPPORTED = 1,
        OLECMDF_ENABLED = 2,
        OLECMDF_LATCHED = 4,
        OLECMDF_NINCHED = 8
    }

    public enum OLECMDEXECOPT : uint
    {
        OLECMDEXECOPT_DODEFAULT = 0,
        OLECMDEXECOPT_PROMPTUSER = 1,
        OLECMDEXECOPT_DONTPROMPTUSER = 2,
        OLECMDEXECOPT_SHOWHELP = 3
    }

    public enum OLECMDTEXTF : uint
    {
        OLECMDTEXTF_NONE = 0,
        OLECMDTEXTF_NAME = 1,
        OLECMDTEXTF_STATUS = 2
    }

    #endregion interface declarations

    #region structure declarations
    public struct OLECMD
    {
        public uint cmdID;
        public OLECMDF cmdf;
    }

    public struct OLECMDTEXT
    {
        public OLECMDTEXTF cmdtextf;
        public uint cwActual;
        public uint cwBuf;
        public char[] rgwz;
    }
    #endregion structure declarations

    #region Classes

    [ComVisible(true), Guid(sGuid),
    ClassInterface(ClassInterfaceType.None)]
    public class RefGrabItContext
    {
        public const string sGuid = "AA7F3FE2-93C5-441e-A89B-573EBCEDDB3F";

        public RefGrabItContext()
        {
            RefGrabItButton oButton = new RefGrabItButton();
            oButton.getRefs();
        }
    }

    [ComVisible(true), Guid(sGuid),
    ClassInterface(ClassInterfaceType.None)]
    public class RefGrabItButton : IOleCommandTarget
    {
        #region Constructor

        public const string sGuid = "8B44F824-7A95-4ccf-9B65-56FC12408E2C";
        private string sRequestGuid = "";

        #endregion Constructor

        #region COM Interface Implementations

        public void QueryStatus(Guid pguidCmdGroup, uint cCmds, ref OLECMD prgCmds, IntPtr pCmdText)
        {
            try
            {
                prgCmds.cmdf = OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED;
            }
            catch (Exception ex)
            {
                RefGrabIt.handleException(ex, "QueryStatus", 2);
            }
        }

        public void Exec(Guid pguidCmdGroup, uint nCmdID, OLECMDEXECOPT nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            try
            {
                if (nCmdID == 0 && nCmdexecopt != OLECMDEXECOPT.OLECMDEXECOPT_SHOWHELP)
                {
                    // get the references from the page
                    getRefs();
                }
            }
            catch (Exception ex)
            {
                RefGrabIt.handleException(ex, "Exec", 2);
            }
        }

        #endregion COM Interface Implementations

        #region Utility Methods

        public static HTMLDocument oCurrentDocument;
        public static WebBrowser oBrowser;

        public void getRefs()
        {
            try
            {
                RefGrabIt.setRgiId();

                if (oCurrentDocument != null)
                {
                    string sNewWin = RefGrabIt.bNewWindow ? "&nw=true" : "";

                    string sScript = "try{if(document.getElementById('AddToRWScript')){RWAddToRW1();}else{var oScript = document.createElement('SCRIPT');" +
                        "oScript.id='AddToRWScript';" +
                        "oScript.src='" + RefGrabIt.sScriptUrl + "?ScriptType=IE&Version=" + RefGrabIt.sVersion + "&rgiid=" + RefGrabIt.sRgiId + sNewWin + "&t=" + DateTime.Now.ToFileTime() + "';" +
                        "oScript.type='text/javascript';" +
                        "document.getElementsByTagName('head')[0].appendChild(oScript);}}catch(e){}";

                    oCurrentDocument.parentWindow.execScript(sScript, "javascript");
                }

            }
            catch (Exception ex)
            {
                RefGrabIt.handleException(ex, "getRefs", 2);
            }
        }

        private void evaluateJScript(string sJavaScript)
        {
            try
            {
                oCurrentDocument.parentWindow.execScript(sJavaScript, "javascript");
            }
            catch (Exception ex)
            {
                RefGrabIt.handleException(ex, "evaluateJScript\n\n" + sJavaScript, 1);
            }
        }

        private void httpRequest(string sHttp, string sUrl, string[] aPostData, bool bAsync)
        {
            try
            {
                // Create the request
                HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(sUrl);
                request.Method = sHttp;

                // Create the POST string and only if there is any form data passed. 
                if (sHttp == "POST")
                {
                    byte[] postData = getPostData(aPostData);

                    // encode and add form data to be POSTED.
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = postData.Length;

                    Stream stream = request.GetRequestStream();
                    stream.Write(postData, 0, postData.Length);

                    // close request stream when done.
                    stream.Close();
                }

                // Grabbing response stream is an asynchronus process			
                request.BeginGetResponse(new AsyncCallback(processRequest), request);
            }
            catch (Exception ex)
            {
                RefGrabIt.handleException(ex, "httpRequest", 0);
            }
        }

        
        private byte[] getPostData(string[] aValues)
        {
            try
            {
                //Prepare form data to POST
                UTF8Encoding encoding = new UTF8Encoding();
                string sData = "";

                foreach (string sValue in aValues)
                {
                    sData += sValue + "&";
                }

                //Build the post string    
                sData = sData.Substring(0, sData.Length - 1);

                //Convert string to byte-array
                return encoding.GetBytes(sData);
            }
            catch (Exception ex)
            {
                RefGrabIt.handleException(ex, "getPostData", 0);
                return null;
            }
        }

        private void processRequest(IAsyncResult oAsync)
        {
            // Create a WebRequest instance passed from the asynchronus call
            try
            {
                HttpWebRequest oRequest = (HttpWebRequest)oAsync.AsyncState;

                // Grab the response from the server for the simple POST 
                HttpWebResponse response = (HttpWebResponse)oRequest.EndGetResponse(oAsync);

                // Get the response in a StreamReader instance
                System.IO.StreamReader srResponse = new System.IO.StreamReader(response.GetResponseStream());

                // Read the response content
                string sHtml = srResponse.ReadToEnd();

                // Just submitted URL to RefGrabIt
                if (oRequest.Address.ToString() != RefGrabIt.sRefGrabItUrl)
                {
                    string[] aPost = { "ScriptType=LNK", "PageUrl=" + oRequest.Address.ToString(), "PageHtml=" + System.Web.HttpUtility.UrlEncode(System.Web.HttpUtility.UrlEncode(sHtml)), "GUID=" + sRequestGuid };
                    httpRequest("POST", RefGrabIt.sRefGrabItUrl, aPost, true);
                }

                // Submitted page to RefGrabIt, recived response for linked PDF, then executes script.
                else
                {
                    evaluateJScript(sHtml);
                }
            }
            catch (Exception ex)
            {
                RefGrabIt.handleException(ex, "processRequest", 1);
            }
        }

        #endregion Utility Methods
    }

    [ComVisible(true), Guid(sGuid),
    ClassInterface(ClassInterfaceType.None)]
    public class RefGrabItToolMenu : IOleCommandTarget
    {
        #region Constructor

        public const string sGuid = "F6C144AC-EA6A-446d-90D7-68D71B60750F";

        #endregion Constructor

        #region COM Interface Implementations

        public void QueryStatus(Guid pguidCmdGroup, uint cCmds, ref OLECMD prgCmds, IntPtr pCmdText)
        {
            try
            {
                prgCmds.cmdf = OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED;
            }
            catch (Exception)
            {
            }
        }

        public void Exec(Guid pguidCmdGroup, uint nCmdID, OLECMDEXECOPT nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            try
            {
                if (nCmdID == 0 && nCmdexecopt != OLECMDEXECOPT.OLECMDEXECOPT_SHOWHELP)
                {
                    // open the preferences
                    getPreferences();
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion COM Interface Implementations

        #region Utility Methods

        private void getPreferences()
        {
            try
            {
                RefGrabIt.setRgiId();
                string sNewWin = RefGrabIt.bNewWindow ? "&nw=true" : "";
                string sScript = "try{if(document.getElementById('AddToRWScript')){openPrefs();}else{var oScript = document.createElement('SCRIPT');" +
                        "oScript.id='AddToRWScript';" +
                        "oScript.src='" + RefGrabIt.sScriptUrl + "?ScriptType=IE&Version=" + RefGrabIt.sVersion + "&Mode=P&rgiid=" + RefGrabIt.sRgiId + sNewWin + "&t='+(new Date()).getTime();" +
                        "oScript.type='text/javascript';" +
                        "document.getElementsByTagName('head')[0].appendChild(oScript);}}catch(e){}";
                
                if (RefGrabItButton.oCurrentDocument != null)
                    RefGrabItButton.oCurrentDocument.parentWindow.execScript(sScript, "javascript");
            }
            catch (Exception ex)
            {
                RefGrabIt.handleException(ex, "getRefs", 2);
            }
        }

        #endregion Utility Methods
    }

    [ComVisible(true), Guid(sGuid), ClassInterface(ClassInterfaceType.None)]
    public partial class RefGrabIt : IObjectWithSite
    {
        #region Constructor
        public const string sGuid = "07E561F6-B19A-4400-8247-1FB2CBCB6E6E";
        public const string sVersion = "2009.6.15";
        public static string sRefGrabItUrl = "http://www.refgrabit.example/refgrabit/display.aspx";
        private static string sPrefUrl = sRefGrabItUrl.Substring(0, sRefGrabItUrl.LastIndexOf("/")) + "/preferences.aspx";
        public static string sScriptUrl = sRefGrabItUrl.Substring(0, sRefGrabItUrl.LastIndexOf("/")) + "/addtorw.asp";

        private WebBrowser oBrowser;
        private string sCurrentUrl = "";
        public static string sRgiId = "";
        public static bool bNewWindow = false;

        public RefGrabIt()
        {
            try
            {
                //Set context menu to the folder on the harddrive
                string sPath = System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);

                //Check if path returned starts with the word f-i-l-e?: and remove it
                if (sPath.Contains("file:\\"))
                    sPath = sPath.Substring(6, sPath.Length - 6);

                // Set the context menu
                RegistryKey oKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\MenuExt\\RefGrab-It", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (oKey != null)
                {
                    oKey.SetValue(null, Path.Combine(sPath, "ContextMenu.htm"));
                    oKey.Close();
                }

                // set the export application
                oKey = Registry.ClassesRoot.OpenSubKey("RefGrabItBHO.RefGrabItMime\\Shell\\Open\\Command", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (oKey != null)
                {
                    oKey.SetValue(null, Path.Combine(sPath, "ExportHandler.exe") + " %1");
                    oKey.Close();
                }

                // set the toolbar buttons
                oKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Extensions\\{" + RefGrabItButton.sGuid + "}", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (oKey != null)
                {
                    oKey.SetValue("HotIcon", Path.Combine(sPath, "gallarix.ico"));
                    oKey.SetValue("Icon", Path.Combine(sPath, "gallarix.ico"));
                    oKey.Close();
                }

            }
            catch (Exception ex)
            {
                handleException(ex, "RefGrabIt", 1);
            }
        }

        #endregion Constructor

        #region COM Interface Implementations

        public int SetSite(object site)
        {
            if (site != null)
            {
                oBrowser = (WebBrowser)site;
                oBrowser.DocumentComplete += new DWebBrowserEvents2_DocumentCompleteEventHandler(OnDocumentComplete);
                oBrowser.BeforeNavigate2 += new DWebBrowserEvents2_BeforeNavigate2EventHandler(OnBeforeNavigate);
                oBrowser.WindowStateChanged += new DWebBrowserEvents2_WindowStateChangedEventHandler(OnStateChange);
            }
            else if (oBrowser != null)
            {
                oBrowser.DocumentComplete -= new DWebBrowserEvents2_DocumentCompleteEventHandler(OnDocumentComplete);
                oBrowser.BeforeNavigate2 -= new DWebBrowserEvents2_BeforeNavigate2EventHandler(OnBeforeNavigate);
                oBrowser.WindowStateChanged -= new DWebBrowserEvents2_WindowStateChangedEventHandler(OnStateChange);
                oBrowser = null;
            }
            return 0;
        }

        public int GetSite(ref Guid oGuid, out IntPtr pSite)
        {
            IntPtr punk = Marshal.GetIUnknownForObject(oBrowser);
            int hr = Marshal.QueryInterface(punk, ref oGuid, out pSite);
            Marshal.Release(punk);
            return hr;
        }

        public void OnDocumentComplete(object pDisp, ref object URL)
        {
            try
            {
                if (oBrowser != null)
                {
                    HTMLDocument oDoc = (HTMLDocument)oBrowser.Document;
                    if (oDoc != null)
                    {
                        if (oDoc.hasFocus())
                        {
                            RefGrabItButton.oCurrentDocument = oDoc;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                handleException(ex, "OnDocumentComplete", 1);
            }
        }

        public void OnStateChange(uint nWindowStateFlags, uint nValidFlagsMask)
        {
            try
            {
                if (oBrowser != null)
                {
                    HTMLDocument oDoc = null;
                    try
                    {
                        oDoc = (HTMLDocument)oBrowser.Document;
                    }
                    catch (Exception)
                    {
                    }
                    
                    if (oDoc != null)
                    {
                        if (oDoc.hasFocus())
                        {
                            RefGrabItButton.oCurrentDocument = oDoc;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                handleException(ex, "OnStateChange", 1);
            }
        }

        public void OnBeforeNavigate(object pDisp, ref object URL, ref object Flags, ref object Name, ref object PostData, ref object Headers, ref bool Cancel)
        {
            try
            {
                // check to see if the preferences were changed
                if (sCurrentUrl.Contains(sPrefUrl))
                    setPrefs();

                // set the current URL for next time
                sCurrentUrl = URL.ToString();
            }
            catch (Exception ex)
            {
                handleException(ex, "OnBeforeNavigate", 1);
            }

            Cancel = false;
        }

        #endregion COM Interface Implementations

        #region Utility Methods

        public static void setRgiId()
        {
            if (sRgiId == "")
            {
                // load the current id from the file
                string sPath = System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);

                //Check if path returned starts with the word f-i-l-e?: and remove it
                if (sPath.Contains("file:\\"))
                    sPath = sPath.Substring(6, sPath.Length - 6);

                try
                {
                    FileStream oFile;

                    // Get the request URL
                    try
                    {
                        oFile = new FileStream(Path.Combine(sPath, "RequestUrl.txt"), FileMode.Open, FileAccess.Read);
                        if (oFile.CanRead)
                        {
                            TextReader oReader = new StreamReader(oFile);
                            string sUrl = oReader.ReadToEnd().Trim(new char[] { '\n', '\r' });
                            if (sUrl != null)
                            {
                                if (sUrl.StartsWith("http://"))
                                {
                                    sRefGrabItUrl = sUrl + "/display.aspx";
                                    sPrefUrl = sUrl + "/preferences.aspx";
                                    sScriptUrl = sUrl + "/addtorw.asp";
                                }
                            }
                            oReader.Close();
                        }
                        oFile.Close();
                    }
                    catch (Exception)
                    {
                    }

                    // Get the ID
                    oFile = new FileStream(Path.Combine(sPath, "rgi.prefs"), FileMode.Open, FileAccess.Read);
                    TextReader oReader2 = new StreamReader(oFile);
                    string sId = oReader2.ReadToEnd().Trim(new char[] { '\n', '\r' });
                    oReader2.Close();
                    oFile.Close();

                    if (sId != "")
                        sRgiId = sId;
                    else
                        throw new Exception();
                }
                catch (Exception)
                {
                    // Generate a new id
                    try
                    {
                        // generate id
                        HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(sRefGrabItUrl);
                        // encode and add form data to be POSTED.
                        request.Method = "POST";
                        UTF8Encoding encoding = new UTF8Encoding();
                        byte[] postData = encoding.GetBytes("ScriptType=genrgiid");
                        request.ContentType = "application/x-www-form-urlencoded";
                        request.ContentLength = postData.Length;

                        Stream stream = request.GetRequestStream();
                        stream.Write(postData, 0, postData.Length);
                        // close request stream when done.
                        stream.Close();

                        stream = request.GetResponse().GetResponseStream();
                        System.IO.StreamReader srResponse = new System.IO.StreamReader(stream);

                        // Read the response content
                        String sResult = srResponse.ReadToEnd();

                        // Close the stream readers
                        srResponse.Close();
                        stream.Close();

                        sRgiId = sResult;

                        // save id
                        stream = new FileStream(Path.Combine(sPath, "rgi.prefs"), FileMode.Create, FileAccess.ReadWrite);
                        StreamWriter oWriter = new StreamWriter(stream);
                        oWriter.WriteLine(sResult);
                        oWriter.Close();
                        stream.Close();
                    }
                    catch (Exception newEx)
                    {
                        handleException(newEx, "setRgiId", 2);
                    }
                }

                setPrefs();
            }
        }

        public static void setPrefs()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(sRefGrabItUrl);
                // encode and add form data to be POSTED.
                request.Method = "POST";
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] postData = encoding.GetBytes("ScriptType=prefs&rgiid=" + sRgiId);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postData.Length;

                Stream stream = request.GetRequestStream();
                stream.Write(postData, 0, postData.Length);
                // close request stream when done.
                stream.Close();

                stream = request.GetResponse().GetResponseStream();
                System.IO.StreamReader srResponse = new System.IO.StreamReader(stream);

                // Read the response content
                String sResult = srResponse.ReadToEnd();

                // Close the stream readers
                srResponse.Close();
                stream.Close();

                string[] vals = sResult.Split(new char[] { '&' });
                foreach (string val in vals)
                {
                    string[] keys = val.Split(new char[] { '=' });
                    switch (keys[0])
                    {
                        case "Popin":
                            bNewWindow = keys[1] == "0" ? true : false;
                            break;
                        case "Export":
                            setExportStatus(keys[1] == "1" ? true : false);
                            break;
                    }
                }    
            }
            catch (Exception ex)
            {
                handleException(ex, "setRgiId", 1);
            }
        }

        private static void setExportStatus(bool bExport)
        {
            try
            {
                if (bExport)
                {
                    // check/create .enw extension key
                    RegistryKey oKey = Registry.ClassesRoot.OpenSubKey(".enw", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (oKey == null)
                        oKey = Registry.ClassesRoot.CreateSubKey(".enw", RegistryKeyPermissionCheck.ReadWriteSubTree);

                    // set/create "" reg value for .enw
                    oKey.SetValue("", "RefGrabItBHO.RefGrabItMime");
                    oKey.Close();

                    // check/create .ris extension key
                    oKey = Registry.ClassesRoot.OpenSubKey(".ris", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (oKey == null)
                        oKey = Registry.ClassesRoot.CreateSubKey(".ris", RegistryKeyPermissionCheck.ReadWriteSubTree);

                    // set/create "" reg value for .ris
                    oKey.SetValue("", "RefGrabItBHO.RefGrabItMime");
                    oKey.Close();

                    // check/create application/x-endnote-refer mime db
                    oKey = Registry.ClassesRoot.OpenSubKey(@"Mime\Database\Content Type\application/x-endnote-refer", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (oKey == null)
                        oKey = Registry.ClassesRoot.CreateSubKey(@"Mime\Database\Content Type\application/x-endnote-refer", RegistryKeyPermissionCheck.ReadWriteSubTree);

                    // set/create ext and clsid values for .enw
                    oKey.SetValue("CLSID", "{" + RefGrabItMime.sGuid + "}");
                    oKey.SetValue("Extension", ".enw");
                    oKey.Close();

                    // check/create application/x-Research-Info-Systems mime db
                    oKey = Registry.ClassesRoot.OpenSubKey(@"Mime\Database\Content Type\application/x-Research-Info-Systems", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (oKey == null)
                        oKey = Registry.ClassesRoot.CreateSubKey(@"Mime\Database\Content Type\application/x-Research-Info-Systems", RegistryKeyPermissionCheck.ReadWriteSubTree);

                    // set/create ext and clsid values for .ris
                    oKey.SetValue("CLSID", "{" + RefGrabItMime.sGuid + "}");
                    oKey.SetValue("Extension", ".ris");
                    oKey.Close();
                }
                else
                {
                    // check SubKey and delete if exists
                    RegistryKey oKey = Registry.ClassesRoot.OpenSubKey(".enw");
                    if (oKey != null)
                    {
                        oKey.Close();
                        Registry.ClassesRoot.DeleteSubKeyTree(".enw");
                    }

                    // check SubKey and delete if exists
                    oKey = Registry.ClassesRoot.OpenSubKey(".ris");
                    if (oKey != null)
                    {
                        oKey.Close();
                        Registry.ClassesRoot.DeleteSubKeyTree(".ris");
                    }

                    // check mime db for endnote and set null values
                    oKey = Registry.ClassesRoot.OpenSubKey(@"Mime\Database\Content Type\application/x-endnote-refer", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (oKey != null && oKey.GetValue("CLSID") != null)
                        oKey.SetValue("CLSID", "");
                    if (oKey != null)
                        oKey.Close();

                    // check mime db for ris and set null values
                    oKey = Registry.ClassesRoot.OpenSubKey(@"Mime\Database\Content Type\application/x-Research-Info-Systems", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (oKey != null && oKey.GetValue("CLSID") != null)
                        oKey.SetValue("CLSID", "");
                    if (oKey != null)
                        oKey.Close();
                }
            }
            catch (Exception ex)
            {
                handleException(ex, "setExportStatus", 1);
            }
        }

        public static void handleException(Exception ex, string sCaller, int nUrgency)
        {
            if (nUrgency == 2 || nUrgency == 3)
                MessageBox.Show("An error occured, please try your request again." +
                                " It may also help to try closing the reopening the browser.\nPlease report this error to GallaRix Support.");

            if (nUrgency >= 1 && nUrgency != 3)
            {
                string [] aPostData = {"ScriptType=error", "Error=" + ex.ToString(), "Caller=" + sCaller, "Plugin=Internet Explorer"};
                httpRequest(aPostData);
            }
        }

        private static void httpRequest(string[] aPostData)
        {
            try
            {
                // Create the request
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sRefGrabItUrl);

                request.Method = "POST";
                byte[] postData = getPostData(aPostData);

                // encode and add form data to be POSTED.
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postData.Length;

                Stream stream = request.GetRequestStream();
                stream.Write(postData, 0, postData.Length);

                // close request stream when done.
                stream.Close();

                // Grabbing response stream is an asynchronus process			
               request.BeginGetResponse(new AsyncCallback(processRequest), request);
            }
            catch (Exception)
            {
            }
        }

        
        private static byte[] getPostData(string[] aValues)
        {
            try
            {
                //Prepare form data to POST
                UTF8Encoding encoding = new UTF8Encoding();
                string sData = "";

                foreach (string sValue in aValues)
                {
                    sData += sValue + "&";
                }

                //Build the post string    
                sData = sData.Substring(0, sData.Length - 1);

                //Convert string to byte-array
                return encoding.GetBytes(sData);
            }
            catch (Exception ex)
            {
                handleException(ex, "getPostData", 0);
                return null;
            }
        }

        private static void processRequest(IAsyncResult oAsync)
        {
            try
            {
                HttpWebRequest oRequest = (HttpWebRequest)oAsync.AsyncState;
                oRequest.EndGetResponse(oAsync).Close();
            }
            catch (Exception)
            {
            }
        }

        #endregion Utility Methods
    }

    [ComVisible(true), Guid(sGuid),
    ClassInterface(ClassInterfaceType.None)]
    public class RefGrabItMime
    {
        public const string sGuid = "52E3D104-6925-4258-AE1A-D36841579FBD";
    }

    #endregion Classes
}
