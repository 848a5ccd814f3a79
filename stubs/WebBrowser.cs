/*
 * Stand-in for the browser engine behind WinForms' WebBrowser, which does nothing under Mono here
 * (it needs a Gecko engine that Debian doesn't ship). DataBaseObject's WebBrowser resolves to this
 * class, which sits in its namespace; the build compiles it only when not on Windows. It holds
 * only what DataBaseObject uses: Navigate fetches the address over HTTP, and when the answer is in
 * it sets the document to its body and raises Navigated, then ProgressChanged, through the
 * SynchronizationContext of the thread that called Navigate, as a browser raises its events on the
 * UI thread. A newer Navigate supersedes one still running, whose answer then raises nothing; a
 * failed request gives its error text as the document, as a browser shows an error page.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Ant_HR_App
{
    public class WebBrowser : IDisposable
    {
        public class Element
        {
            public string InnerText { get; internal set; }
        }

        public class BrowserDocument
        {
            public Element ActiveElement { get; internal set; }
        }

        public event WebBrowserNavigatedEventHandler Navigated;
        public event WebBrowserProgressChangedEventHandler ProgressChanged;

        // Number of the newest navigation; only its answer is shown.
        private int navigation;

        public string DocumentText { get; set; }
        public bool IsBusy { get; private set; }
        public BrowserDocument Document { get; private set; }

        public void Navigate(string urlString)
        {
            int number = ++navigation;
            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            IsBusy = true;
            ThreadPool.QueueUserWorkItem(state =>
            {
                string body;
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        body = client.DownloadString(urlString);
                    }
                }
                catch (Exception e)
                {
                    body = e.Message;
                }
                context.Post(answer => Loaded(number, urlString, (string)answer), body);
            });
        }

        private void Loaded(int number, string urlString, string body)
        {
            if (number != navigation) return;
            DocumentText = body;
            Document = new BrowserDocument { ActiveElement = new Element { InnerText = body } };
            IsBusy = false;
            Uri url;
            Uri.TryCreate(urlString, UriKind.RelativeOrAbsolute, out url);
            if (Navigated != null) Navigated(this, new WebBrowserNavigatedEventArgs(url));
            if (ProgressChanged != null) ProgressChanged(this, new WebBrowserProgressChangedEventArgs(body.Length, body.Length));
        }

        public void Dispose()
        {
            navigation++;
        }
    }
}
