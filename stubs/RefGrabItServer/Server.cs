// A stand-in for the RefGrabIt web service: an HttpListener on 127.0.0.1 serving /refgrabit/ with only what the BHO
// and its preferences page call (display.aspx: genrgiid, prefs, error; preferences.aspx). Usage: RefGrabItServer.exe [port]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace RefGrabItServer
{
    public class Server
    {
        private static Dictionary<string, string> oPrefs = new Dictionary<string, string>();

        public static void start(int nPort)
        {
            HttpListener oListener = new HttpListener();
            oListener.Prefixes.Add("http://127.0.0.1:" + nPort + "/refgrabit/");
            oListener.Start();
            Thread oThread = new Thread(() =>
            {
                while (oListener.IsListening)
                {
                    try
                    {
                        answer(oListener.GetContext());
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            });
            oThread.IsBackground = true;
            oThread.Start();
        }

        private static void answer(HttpListenerContext oContext)
        {
            HttpListenerRequest oRequest = oContext.Request;
            string sBody = new StreamReader(oRequest.InputStream).ReadToEnd();
            Console.WriteLine(oRequest.HttpMethod + " " + oRequest.Url + (sBody != "" ? "\n" + sBody : ""));

            string sAnswer = "";
            string sPage = oRequest.Url.AbsolutePath.Substring(oRequest.Url.AbsolutePath.LastIndexOf('/') + 1);
            if (sPage == "display.aspx" && oRequest.HttpMethod == "POST")
            {
                NameValueCollection oForm = HttpUtility.ParseQueryString(sBody);
                if (oForm["ScriptType"] == "genrgiid")
                    sAnswer = "RGI" + Guid.NewGuid().ToString("N");
                else if (oForm["ScriptType"] == "prefs")
                {
                    lock (oPrefs)
                    {
                        if (!oPrefs.TryGetValue(oForm["rgiid"] ?? "", out sAnswer))
                            sAnswer = "Popin=1&Export=0";
                    }
                }
            }
            else if (sPage == "preferences.aspx")
            {
                NameValueCollection oQuery = oRequest.QueryString;
                string sPrefs = "Popin=" + oQuery["Popin"] + "&Export=" + oQuery["Export"];
                lock (oPrefs)
                {
                    oPrefs[oQuery["rgiid"] ?? ""] = sPrefs;
                }
                sAnswer = "<html><body>Preferences saved: " + HttpUtility.HtmlEncode(sPrefs) + "</body></html>";
            }
            else
                oContext.Response.StatusCode = 404;

            byte[] aAnswer = Encoding.UTF8.GetBytes(sAnswer);
            oContext.Response.ContentLength64 = aAnswer.Length;
            oContext.Response.OutputStream.Write(aAnswer, 0, aAnswer.Length);
            oContext.Response.Close();
        }

        public static void Main(string[] aArgs)
        {
            int nPort = aArgs.Length > 0 ? int.Parse(aArgs[0]) : 8080;
            start(nPort);
            Console.WriteLine("RefGrabIt server stand-in on http://127.0.0.1:" + nPort + "/refgrabit/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
