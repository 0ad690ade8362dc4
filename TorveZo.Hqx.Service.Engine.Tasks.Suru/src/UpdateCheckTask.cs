/*
 * Asks an update server about products: Run posts the start data as a form to SourceUrl, parses
 * the XML reply into update items, keeps those that apply, and maps each one to an UpdateInfo in
 * OutputData. StartData must be set, by constructor or property, before Run. Parse failures are
 * swallowed, so an empty result can mean either no updates or an unreadable reply.
 */
namespace TorveZo.Hqx.Service.Engine.Tasks.Suru
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using System.Xml;
    using Microsoft.Win32;

    public class UpdateCheckTask : ThreadTask
    {
        /// <summary>
        /// Starts empty so the parameterless constructor leaves non-null start data, though every
        /// field in it is null until set.
        /// </summary>
        private UpdateCheckStartData _startData = new UpdateCheckStartData();

        private UpdateCheckResumeData _resumeData = new UpdateCheckResumeData();

        private UpdateCheckOutputData _outputData = new UpdateCheckOutputData();

        public UpdateCheckTask()
        {
        }

        public UpdateCheckTask(UpdateCheckStartData taskParams)
        {
            _startData = taskParams;
        }

        /// <summary>
        /// The parameters required by this task to run
        /// </summary>
        public UpdateCheckStartData StartData
        {
            get { return _startData; }
            set { _startData = value; }
        }

        public override ThreadTaskResumeData ResumeData
        {
            get { return _resumeData; }
            // The as cast stores null for a value of any other type.
            set { _resumeData = value as UpdateCheckResumeData; }
        }

        public override ThreadTaskOutputData OutputData
        {
            get { return _outputData; }
            set { _outputData = value as UpdateCheckOutputData; }
        }

        protected override async Task Run()
        {
            using (var client = GetHttpClient())
            {
                // SourceUrl is not sent as a field; it is the address the form is posted to.
                var dict = new[]
                {
                    new KeyValuePair<string, string>("language", _startData.Language),
                    new KeyValuePair<string, string>("locale", _startData.Locale),
                    new KeyValuePair<string, string>("version", _startData.Version),
                    new KeyValuePair<string, string>("devmode", _startData.Devmode),
                    new KeyValuePair<string, string>("devrole", _startData.Devrole),
                    new KeyValuePair<string, string>("sn", _startData.Sn),
                    new KeyValuePair<string, string>("product", _startData.Product),
                    new KeyValuePair<string, string>("user", _startData.User),
                    new KeyValuePair<string, string>("password", _startData.Password),
                };

                var content = new FormUrlEncodedContent(dict);

                // CancelToken can abort the request; the status code is not checked, so an error
                // body reaches the parser and yields an empty list.
                var response = await client.PostAsync(_startData.SourceUrl, content, CancelToken);

                var responseTextTask = response.Content.ReadAsStringAsync();
                // The body is already buffered, since PostAsync reads the whole response by
                // default, so Result does not wait on the network.
                var updateItems = ParseUpdateXml(responseTextTask.Result);

                // Replacing the list keeps results of an earlier run from mixing in.
                _outputData.Updates = new List<UpdateInfo>();
                foreach (var updateItem in updateItems)
                {
                    var info = GetUpdateInfo(updateItem);
                    _outputData.Updates.Add(info);
                }
            }
        }

        /// <summary>
        /// Each call builds a new client; the caller owns and disposes it.
        /// </summary>
        private HttpClient GetHttpClient()
        {
            return new HttpClient
            {
                DefaultRequestHeaders =
                {
                    Accept = { new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded") },
                }
            };
        }

        /// <summary>
        /// Parse all update info out of the xml file
        /// </summary>
        private List<UpdateItem> ParseUpdateXml(string data)
        {
            var retVal = new List<UpdateItem>();

            try
            {
                var doc = new XmlDocument();
                // Without a resolver, external DTDs or entities referenced by the reply are not
                // fetched.
                doc.XmlResolver = null;
                doc.LoadXml(data);
                var xmlNodeList = doc.SelectNodes("//service");
                if (xmlNodeList == null)
                {
                    return retVal;
                }
                foreach (XmlElement node in xmlNodeList)
                {
                    var updateItem = new UpdateItem();
                    // A node that Parse rejects throws here; the catch below turns this and any
                    // other error into an early return of the items added so far.
                    if (updateItem.Parse(node))
                    {
                        // A newer remote version is kept only if the user may install it, and
                        // break then ends the scan, so at most one pending update is returned,
                        // always last: service elements A (same version), B (newer, permitted) and
                        // C give [A, B], and C is never read.
                        if (updateItem.IsInstalledCurrentUser() || updateItem.IsInstalledAllUsers())
                        {
                            if (updateItem.IsValidUpdate())
                            {
                                // continue skips an update the user can't install, so a later
                                // element may still qualify.
                                if (updateItem.RemoteVersion.Version > updateItem.CurrentVersion.Version)
                                {
                                    updateItem.IsInstalled = false;
                                    if (!updateItem.UserHasPermissionToInstall())
                                    {
                                        continue;
                                    }

                                    retVal.Add(updateItem);
                                    break;
                                }
                                else
                                {
                                    updateItem.IsInstalled = true;
                                    retVal.Add(updateItem);
                                }
                            }
                        }
                        else
                        {
                            // For a product installed neither for the current user nor for all
                            // users, an older remote version is dropped and only an equal one is
                            // listed.
                            if (updateItem.IsValidUpdate())
                            {
                                if (updateItem.RemoteVersion.Version > updateItem.CurrentVersion.Version)
                                {
                                    updateItem.IsInstalled = false;
                                    if (!updateItem.UserHasPermissionToInstall())
                                    {
                                        continue;
                                    }

                                    retVal.Add(updateItem);
                                    break;
                                }
                                else if (updateItem.RemoteVersion.Version == updateItem.CurrentVersion.Version)
                                {
                                    updateItem.IsInstalled = true;
                                    retVal.Add(updateItem);
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Version data parse failed.  " + node);
                    }
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        /// <summary>
        /// Copies an update item's fields into an UpdateInfo; when IsValidUpdate is false, file,
        /// command line, command and destination stay empty strings.
        /// </summary>
        private UpdateInfo GetUpdateInfo(UpdateItem updateItem)
        {
            var updateInfo = new UpdateInfo();
            var baseSite = updateItem.BaseSite;
            var file = "";
            var commandLine = "";
            var command = "";
            var destFileName = "";

            if (updateItem.IsValidUpdate())
            {
                file = updateItem.File;
                commandLine = updateItem.CommandLine;
                command = updateItem.Command;
                // RenameTo wins when set; otherwise the file keeps its own name.
                destFileName = string.IsNullOrEmpty(updateItem.RenameTo) ? updateItem.File : updateItem.RenameTo;
            }

            // Joined with a single slash, so BaseSite "base" and File "a.msi" give "base/a.msi";
            // an invalid item yields "base/" with no file.
            updateInfo.SourceUrl = baseSite + "/" + file;
            updateInfo.CommandLine = commandLine;
            updateInfo.Command = command;
            updateInfo.LatestVersion = updateItem.LatestVersion;
            updateInfo.DestinationFileName = destFileName;
            updateInfo.UpdateDateTime = updateItem.RemoteVersion.Date;
            updateInfo.CRC = updateItem.CRC;
            updateInfo.ProductName = updateItem.DisplayName;
            updateInfo.Changes = updateItem.Changes;

            return updateInfo;
        }

    }
}
