/*
 * Checks a web update service for a newer version and downloads the update file with progress
 * reporting. CheckForUpdate posts product, locale and developer settings as a form, synchronously
 * with a short timeout, and parses the XML reply into an UpdateCheckVersionInfo, returning null on
 * failure. StartDownload begins an asynchronous GET. RespCallback skips the transfer when an
 * existing file already matches the expected CRC; otherwise it deletes that file and starts a read
 * chain. Each ReadCallBack writes one buffer and issues the next read. The download fields are
 * instance state read and reset by these callbacks in turn.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Xml;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Products;

namespace TaldaVo.ConnectLink.Common.Registration
{
	public class UpdateCheck
	{
		/// <summary>
		/// These two counts go into every OnProgress call. TotalBytes starts at 1 and is replaced
		/// by the response Content-Length, which HttpWebResponse reports as -1 when the server
		/// sends none.
		/// </summary>
		private long BytesDownloaded;
		private long TotalBytes = 1;
	    private Product ProductToUpdate;
        private HttpWebRequest DownloadWebRequest;
        private HttpWebResponse DownloadWebResponse;
        private Stream DownloadStream;
        /// <summary>
        /// One buffer is reused for every read. The next read starts only after the chunk is
        /// written, so a chunk is never overwritten before it is saved.
        /// </summary>
        public byte[] Buffer = new byte[BUFFER_SIZE];
        private const int BUFFER_SIZE = 4096;
        private string DestFile;
        /// <summary>
        /// Expected CRC text, set only by the three-argument StartDownload and kept across calls on
        /// this instance; it is compared with HashGenerator.FileCRC32 of an existing destination
        /// file.
        /// </summary>
        private string FileCRC;
        private Stream DestFileStream;
        /// <summary>
        /// Polled at the start of each ReadCallBack; setting it stops the chain when the current
        /// read completes, before that read's bytes are used.
        /// </summary>
        public bool Cancelled;

        public event UpdateCheckProgressEvent OnProgress;

        /// <summary>
        /// isDone is true for completion, cancellation and errors alike. ex is null on success, an
        /// OperationCanceledException on cancel, and the caught exception otherwise.
        /// </summary>
        public delegate void UpdateCheckProgressEvent(object sender, long bytesDownloaded, long totalBytes, bool isDone, Exception ex);

        public UpdateCheck(Product productToUpdate)
        {
            ProductToUpdate = productToUpdate;
        }

        public UpdateCheckVersionInfo CheckForUpdate(string user = null, string password = null)
        {
            try
            {
                string urlFields;
                // A non-empty password both adds the pass field and switches to the secure updater
                // address; without one the default address is used.
                bool useSecure = !string.IsNullOrEmpty(password);
                
                if (!useSecure)
                {
                    // The user is escaped with Uri.EscapeDataString, so a b@c becomes a%20b%40c;
                    // the other fields are inserted as they are.
                    urlFields = String.Format("language={0}&locale={1}&version={2}&devmode={3}&devrole={4}&sn={5}&product={6}&user={7}",
                                              LocaleSelector.Instance.Locale.Language,
                                              Utilities.SystemData.Preferences.SelectedLocale,
                                              ProductToUpdate.SoftwareVersion, Utilities.IsAllowedDevelopmentBuilds(),
                                              Utilities.GetDevelopmentBuildDeveloperRole(),
                                              ProductToUpdate.Serial,
                                              ProductToUpdate.ProductType.Model,
                                              string.IsNullOrEmpty(user) ? string.Empty : Uri.EscapeDataString(user));
                }
                else
                {
                    urlFields = String.Format("language={0}&locale={1}&version={2}&devmode={3}&devrole={4}&sn={5}&product={6}&user={7}&pass={8}",
                                              LocaleSelector.Instance.Locale.Language,
                                              Utilities.SystemData.Preferences.SelectedLocale,
                                              ProductToUpdate.SoftwareVersion, Utilities.IsAllowedDevelopmentBuilds(),
                                              Utilities.GetDevelopmentBuildDeveloperRole(),
                                              ProductToUpdate.Serial,
                                              ProductToUpdate.ProductType.Model,
                                              string.IsNullOrEmpty(user) ? string.Empty : Uri.EscapeDataString(user), Uri.EscapeDataString(password));
                }
                string outString = string.Empty;
                var urlEncoder = new ASCIIEncoding();
                // ASCII encoding replaces any character outside ASCII with '?'. The escaped fields
                // are already ASCII; the unescaped ones are sent through this encoding as they
                // are.
                byte[] bytes = urlEncoder.GetBytes(urlFields);

                var webRequest = (HttpWebRequest)WebRequest.Create(useSecure ? Utilities.SoftwareUpdaterSecureAddress : Utilities.SoftwareUpdaterDefaultAddress);
                // NoCacheNoStore makes every check fetch a fresh reply from the server.
                webRequest.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                
                // set the timeout - we don't want to hang forever
                webRequest.Timeout = 2000;

                webRequest.Method = "POST";
                webRequest.ContentLength = bytes.Length;
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // With KeepAlive off the connection is closed after the reply, and the lease
                // timeout limits how long the service point keeps a connection.
                webRequest.ServicePoint.ConnectionLeaseTimeout = 2000;
                webRequest.KeepAlive = false;

                using (Stream reqStream = webRequest.GetRequestStream())
                {
                    reqStream.Write(bytes, 0, bytes.Length);
                    reqStream.Flush();
                    reqStream.Close();
                }

                using (WebResponse webResponse = webRequest.GetResponse())
                {
                    Encoding enc = Encoding.GetEncoding(1252); // Windows codepage 1252 standard ANSI: Western European (Windows)
                    using(Stream sr = webResponse.GetResponseStream())
                    {
                        if (sr != null)
                        {
                            using (var sReader = new StreamReader(sr, enc))
                            {
                                outString = sReader.ReadToEnd();
                                sReader.Close();
                            }
                            sr.Flush();
                            sr.Close();
                        }
                    }
                    webResponse.Close();
                }
                webRequest = null;
                GC.Collect();
                // The reply text is parsed by GetVersionInfo; any failure above, including a
                // timeout, is logged and gives null.
                return GetVersionInfo(outString);
            }
            catch (Exception ex)
            {
                var log = new ClassLogger(LoggingLibrary.Updater, "UpdateCheck.CheckForUpdate");
                log.CreateLogEntry(ex, System.Reflection.MethodBase.GetCurrentMethod().Name, "An exception occurred checking for updates", string.Empty);
            }
            return null;
        }

        /// <summary>
        /// Stores the CRC first so RespCallback can compare an existing file against it; the
        /// two-argument overload leaves any earlier CRC in place.
        /// </summary>
        public void StartDownload(string url, string destinationFile, string fileCRC)
        {
            FileCRC = fileCRC;
            StartDownload(url, destinationFile);
        }

        /// <summary>
        /// Creates the request, starts the async response wait and reports an initial progress of 0
        /// of 1; the rest happens in RespCallback. TCP keep-alive probes start after 10 s idle and
        /// repeat every 1 s.
        /// </summary>
        public void StartDownload(string url, string destinationFile)
        {
            try
            {
                DestFile = destinationFile;
                DownloadWebRequest = (HttpWebRequest)WebRequest.Create(url);
                DownloadWebRequest.ServicePoint.SetTcpKeepAlive(true, 10000, 1000);
                DownloadWebRequest.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

                // set the timeout - we don't want to hang forever
                DownloadWebRequest.Timeout = 5000;
                DownloadWebRequest.Method = "GET";
                
                DownloadWebRequest.BeginGetResponse(RespCallback, null);
                BytesDownloaded = 0;
                TotalBytes = 1;
                if (OnProgress != null)
                {
                    OnProgress.Invoke(this, BytesDownloaded, TotalBytes, false, null);
                }
            }
            catch (Exception ex)
            {
                OnProgress.Invoke(this, BytesDownloaded, TotalBytes, true, ex);
            }
        }

        private void RespCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                DownloadWebResponse = (HttpWebResponse)DownloadWebRequest.EndGetResponse(asynchronousResult);
                DownloadStream = DownloadWebResponse.GetResponseStream();
                TotalBytes = DownloadWebResponse.ContentLength;
                BytesDownloaded = 0;
                // An existing file whose CRC matches is reported as complete with BytesDownloaded
                // set to TotalBytes, and the response stream is disposed unread. A file that does
                // not match is deleted before the download starts.
                if (File.Exists(DestFile))
                {
                    if (HashGenerator.FileCRC32(DestFile) == FileCRC)
                    {
                        BytesDownloaded = TotalBytes;
                        if (OnProgress != null)
                        {
                            OnProgress.BeginInvoke(this, BytesDownloaded, TotalBytes, true, null, null, null);
                        }
                        DownloadWebRequest = null;
                        if (DownloadStream != null)
                        {
                            DownloadStream.Dispose();
                        }
                        DownloadWebResponse = null;
                        GC.Collect();
                        
                        return;
                    }
                    File.Delete(DestFile);
                }
                // Starts the read chain; ReadCallBack runs once per chunk of up to BUFFER_SIZE
                // bytes.
                if (DownloadStream != null) DownloadStream.BeginRead(Buffer, 0, BUFFER_SIZE, ReadCallBack, null);
            }
            catch (Exception ex)
            {
                if (OnProgress != null)
                {
                    OnProgress.Invoke(this, BytesDownloaded, TotalBytes, true, ex);
                }
            }
        }

        private void ReadCallBack(IAsyncResult asyncResult)
        {
	        // Cancellation is checked before EndRead, so the bytes of the completed read are
	        // dropped and the partly written file is closed and left on disk.
	        if(Cancelled)
	        {
				if(DestFileStream != null)
				{
					DestFileStream.Flush();
					DestFileStream.Dispose();
				}
				DestFileStream = null;
				DownloadStream.Dispose();
				DownloadStream = null;
				DownloadWebResponse = null;
				DownloadWebRequest = null;
				if(OnProgress != null)
				{
					OnProgress.Invoke(this, BytesDownloaded, TotalBytes, true, new OperationCanceledException("User cancelled download"));
				}
				return;
	        }
            try
            {
                int read = DownloadStream.EndRead(asyncResult);
                // The count grows with every read, so when Content-Length was missing it rises
                // while TotalBytes stays -1.
                BytesDownloaded += read;
                if (read > 0)
                {
                    // The file is opened on the first non-empty chunk with FileMode.Create, which
                    // truncates any file of that name, and it stays locked against other access
                    // until the last chunk.
                    if (DestFileStream == null)
                    {
                        // open the file
                        DestFileStream = new FileStream(DestFile, FileMode.Create, FileAccess.Write, FileShare.None);
                    }
                    // write to stream.
                    DestFileStream.Write(Buffer, 0, read);
                    if (OnProgress != null)
                    {
                        OnProgress.BeginInvoke(this, BytesDownloaded, TotalBytes, false, null, null, null);
                    }
                    // Starting the next read only after the write keeps exactly one read in flight
                    // on the shared Buffer.
                    DownloadStream.BeginRead(Buffer, 0, BUFFER_SIZE, ReadCallBack, null);
                }
                else
                {
                    // A zero-byte read marks the end of the body: the file is flushed and closed,
                    // and all download fields are cleared before the final done event.
                    DestFileStream.Flush();
                    DestFileStream.Dispose();
                    DestFileStream = null;
                    DownloadStream.Dispose();
                    DownloadStream = null;
                    DownloadWebResponse = null;
                    DownloadWebRequest = null;
                    if (OnProgress != null)
                    {
                        OnProgress.BeginInvoke(this, BytesDownloaded, TotalBytes, true, null, null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                if (OnProgress != null)
                {
                    OnProgress.Invoke(this, BytesDownloaded, TotalBytes, true, ex);
                }
            }
        }

        /// <summary>
        /// Reads every service element in the reply. Each one overwrites the same fields, so the
        /// last one wins. A missing required attribute throws, which is logged, and the partly
        /// filled object is still returned; invalid XML returns null.
        /// </summary>
        private UpdateCheckVersionInfo GetVersionInfo(string xml)
        {
            UpdateCheckVersionInfo versionInfo = null;
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(xml);
                XmlNodeList nodes = xmlDocument.SelectNodes("//service");
                versionInfo = new UpdateCheckVersionInfo();
                if (nodes != null)
                {
                    foreach (XmlElement node in nodes)
                    {
                        versionInfo.version = node.Attributes["version"].Value;
                        versionInfo.updateCRC = node.Attributes["update_crc"].Value;
                        // basesite and update are joined with one slash, so basesite x and update
                        // y.exe give x/y.exe.
                        versionInfo.url = node.Attributes["basesite"].Value + "/" + node.Attributes["update"].Value;
                        versionInfo.rename_filename = node.Attributes["update_renameto"].Value;
                        // next_update is optional and becomes an empty string when absent; the
                        // other attributes are required.
                        versionInfo.intermediateVersion = node.Attributes["next_update"] == null ? string.Empty : node.Attributes["next_update"].Value;
                        versionInfo.command = node.Attributes["update_cmd"].Value;

						versionInfo.releaseNotes = string.Empty;
						// A path starting with // searches the whole document, not just this
						// service element, so the first changes element anywhere in the reply
						// supplies the notes. Instructions is found the same way and kept as its
						// full outer XML.
						XmlNodeList ndlChanges = node.SelectNodes("//changes");
		                if (ndlChanges != null && ndlChanges.Count > 0)
		                {
			                versionInfo.releaseNotes += ndlChanges[0].InnerText;
		                }

                        XmlNode instructions = node.SelectSingleNode("//Instructions");
                        if (instructions != null)
                        {
                            versionInfo.instructions = instructions.OuterXml;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var log = new ClassLogger(LoggingLibrary.Updater, "UpdateChanges");
                log.CreateLogEntry(ex, System.Reflection.MethodBase.GetCurrentMethod().Name, "An exception occurred in Updater Program", string.Empty);
            }
            return versionInfo;
        }

    }
}
