/*
 * Logs in to an image host over HTTP and uploads image files to it, with one cookie container
 * shared by both so the session cookie from Login goes with every upload. Login posts the
 * URL-encoded username and password from the saved settings, blocks until the reply arrives, and
 * sets IsLoggedIn from the cookies that come back. UploadImage does its work on a thread-pool
 * thread: it posts a multipart body, pulls the image link out of the returned HTML, and then hands
 * the link to the window's dispatcher, which copies it, notifies the user and saves it to the
 * history.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using System.Threading;
using HtmlAgilityPack;
using Lantavel.EpicSnapr.Properties;
using System.Windows.Threading;

namespace Lantavel.EpicSnapr.Backend
{
    internal class EpicImageHost
    {
        Encoding _encoding;
        CookieContainer _sessionCookies;

        public bool IsLoggedIn { get; private set; }

        public EpicImageHost()
        {
            // This is a process-wide switch. With it off, every HttpWebRequest sends its body
            // straight away instead of first waiting for a 100-Continue reply.
            ServicePointManager.Expect100Continue = false;

            this._encoding = Encoding.UTF8;
            // The container lives as long as this object, so cookies stored by Login are sent
            // again with each later upload.
            this._sessionCookies = new CookieContainer(64);

            this.IsLoggedIn = false;
        }

        /// <summary>
        /// Returns whether a session cookie was received. Any exception in the request or response
        /// makes it set IsLoggedIn to false and return false.
        /// </summary>
        public bool Login()
        {
            Stream requestStream = null;

            // construct HTTP POST request parameters
            byte[] postBytes =
                _encoding.GetBytes(
                    string.Format(
                        Resources.STR_LOGIN_FORMAT, 
                        HttpUtility.UrlEncode(Settings.Default.Username, this._encoding), 
                        HttpUtility.UrlEncode(Settings.Default.Password, this._encoding)));

            // get HTTP request instance
            var request = (HttpWebRequest) WebRequest.Create(Resources.STR_LOGIN);
            // The response's cookies are stored in the shared container, which is what later
            // authenticates UploadImage.
            request.CookieContainer = this._sessionCookies;
            request.Proxy = WebRequest.GetSystemWebProxy();
            request.UserAgent = "EpicSnapr";
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // This length must equal the bytes written below, or the request fails.
            request.ContentLength = postBytes.Length;

            try
            {
                // write HTTP POST data
                requestStream = request.GetRequestStream();
                requestStream.Write(postBytes, 0, postBytes.Length);
                // Closing the stream ends the body, which has to happen before GetResponse is
                // called.
                requestStream.Close();

                // read HTTP response
                using (var response = (HttpWebResponse) request.GetResponse())
                {
                    requestStream = response.GetResponseStream();
                    // Only one byte of the body is read, since the cookies come from the response
                    // headers.
                    requestStream.ReadByte(); 
                    requestStream.Close();

                    // get cookies
                    foreach (Cookie cookie in response.Cookies)
                    {
                        if (cookie.Name == "epic_cookie")
                        {
                            // A value of zero or one character does not count as a session. For
                            // example, an empty epic_cookie leaves IsLoggedIn unchanged.
                            if (cookie.Value.Length > 1)
                            {
                                this.IsLoggedIn = true;
                                break;
                            }
                        }
                    }
                }

                return this.IsLoggedIn;
            }
            catch
            {
                // The assignment both clears the flag and supplies the return value.
                return this.IsLoggedIn = false;
            }
        }

        /// <summary>
        /// Returns at once, because the upload runs on a pool thread. On success the file is
        /// deleted, and w.Owner must be the MainWindow so the history menu can be refreshed.
        /// </summary>
        public void UploadImage(string file, string ext, SnaprWindow w)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    // These are the bytes before the file data, filled with the file name, the
                    // extension and an empty string.
                    byte[] formdataA =
                        _encoding.GetBytes(
                            string.Format(Resources.STR_UPLOAD_FORMAT_A, Path.GetFileName(file), ext, string.Empty));
                    byte[] filedata = File.ReadAllBytes(file);
                    byte[] formdataB = _encoding.GetBytes(Resources.STR_UPLOAD_FORMAT_B);

                    // get HTTP request instance
                    var request = (HttpWebRequest) WebRequest.Create(Resources.STR_UPLOAD);
                    request.CookieContainer = this._sessionCookies;
                    request.Proxy = WebRequest.GetSystemWebProxy();
                    request.UserAgent = "EpicSnapr";
                    request.Method = "POST";
                    // The boundary named here must match the delimiter lines in the two resource
                    // parts around the file bytes.
                    request.ContentType = "multipart/form-data; boundary=---------------------------12433238406766";
                    // The length is the sum of the three parts. For example, 200 header bytes, a
                    // 50,000-byte file and 60 trailing bytes give 50,260.
                    request.ContentLength = formdataA.Length + filedata.Length + formdataB.Length;

                    // write HTTP POST data
                    var requestStream = request.GetRequestStream();
                    requestStream.Write(formdataA, 0, formdataA.Length);
                    requestStream.Write(filedata, 0, filedata.Length);
                    requestStream.Write(formdataB, 0, formdataB.Length);
                    requestStream.Close();

                    // read HTTP response
                    using (var response = (HttpWebResponse) request.GetResponse())
                    using (var rs = new StreamReader(response.GetResponseStream()))
                    {
                        var result = rs.ReadToEnd();

                        var doc = new HtmlAgilityPack.HtmlDocument();
                        doc.LoadHtml(result);

                        // The link is the value attribute of the input whose tabindex is 5, with
                        // HTML entities such as &amp; decoded. If no such input exists,
                        // SelectSingleNode yields null, and the resulting exception goes to the
                        // catch below.
                        var url = HttpUtility.HtmlDecode(doc.DocumentNode.SelectSingleNode("//input[@tabindex='5']").GetAttributeValue("value", ""));

                        // The clipboard, the tray balloon and the menus need the UI thread. Invoke
                        // blocks this worker until that work is done.
                        w.Dispatcher.Invoke(
                            DispatcherPriority.Normal,
                            new Action(
                                () =>
                                {
                                    System.Windows.Clipboard.SetText(url);

                                    MainWindow.Notify.ShowBalloonTip(
                                        3000, "Image Uploaded", Resources.STR_UPLOAD_COMPLETE, ToolTipIcon.Info);

                                    if (Settings.Default.PlaySoundOnUpload)
                                    {
                                        w.mp.Play();
                                    }

                                    Settings.Default.History.Insert(0, url);

                                    // Keeps only the 10 newest links. For example, an 11th insert
                                    // at the front drops the oldest entry at the end.
                                    while (Settings.Default.History.Count > 10)
                                    {
                                        Settings.Default.History.RemoveAt(Settings.Default.History.Count - 1);
                                    }
                                    // Saved at once, so a later Cancel in Options, which reloads
                                    // the saved settings, keeps this link.
                                    Settings.Default.Save();

                                    (w.Owner as MainWindow).SyncHistoryMenu();
                                }));
                    }

                    // The file is deleted only after a successful upload, so if anything fails it
                    // stays on disk.
                    File.Delete(file);
                }
                catch (Exception error)
                {
                    // Errors are shown on the UI thread, because the ExceptionWindow is a WPF
                    // window.
                    w.Dispatcher.Invoke(
                        DispatcherPriority.Normal,
                        new Action(
                            () =>
                            {
                                var ew = new ExceptionWindow(error);

                                ew.ShowDialog();
                            }));
                }
            });
        }
    }
}
