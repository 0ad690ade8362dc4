/*
 * Uploads one local file to Google Drive as a background task and gives back the file's web view
 * link as output. Run first builds a DriveService through CreateGoogleDriveService, which turns
 * the stored refresh token into a user credential, then streams the file with a resumable Drive
 * create request. The request's ProgressChanged and ResponseReceived events call
 * Upload_ProgressChanged, which raises progress counted in bytes, and Upload_ResponseReceived,
 * which fills the output URL. _totalBytes is set before the upload starts so the progress handler
 * always has a total. This code sets Status only to Failed or Aborted.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Google;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Http;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.YouTube.v3;
using Google.Apis.Gmail.v1;
using Google.Apis.Util.Store;
using System.Threading;
using System.Web;
using Path = TorveZo.Hqx.Common.Path;

namespace TorveZo.Hqx.Service.Engine.Tasks.Google
{
  public class GoogleDriveUploadStartData
  {
    public string UploadId;
    public string FilePath;
    /// <summary>
    /// Read as a bare refresh token string, not as serialised token JSON as in the YouTube tasks.
    /// </summary>
    public string CredentialToken;
  }

  public class GoogleDriveUploadResumeData : ThreadTaskResumeData
  {
  }

  public class GoogleDriveUploadOutputData : ThreadTaskOutputData
  {
    public string Url;
  }

  public class GoogleDriveUploadTask : ThreadTask
  {
    private GoogleDriveUploadStartData _startData = new GoogleDriveUploadStartData();
    private GoogleDriveUploadResumeData _resumeData = new GoogleDriveUploadResumeData();
    private GoogleDriveUploadOutputData _outputData = new GoogleDriveUploadOutputData();

    private DriveService _driveService = null;
    private long _totalBytes = 0;

    /// <summary>
    /// The scopes cover YouTube, Gmail and Drive, the same six that the YouTube tasks pass to their
    /// flows.
    /// </summary>
    private string[] Scopes =
    {
      YouTubeService.Scope.YoutubeUpload,
      YouTubeService.Scope.YoutubeReadonly,
      GmailService.Scope.GmailSend,
      GmailService.Scope.GmailReadonly,
      DriveService.Scope.Drive,
      DriveService.Scope.DriveFile
    };

    public GoogleDriveUploadStartData StartData
    {
      get { return _startData; }
      set { _startData = value; }
    }

    /// <summary>
    /// The as cast in the getter returns the same object; a value of another resume type given to
    /// the setter is stored as null.
    /// </summary>
    public override ThreadTaskResumeData ResumeData
    {
      get { return (_resumeData = _resumeData as GoogleDriveUploadResumeData); }
      set { _resumeData = value as GoogleDriveUploadResumeData; }
    }

    /// <summary>
    /// As with ResumeData, an output object of any other type is stored as null by the setter.
    /// </summary>
    public override ThreadTaskOutputData OutputData
    {
      get { return (_outputData = _outputData as GoogleDriveUploadOutputData); }
      set { _outputData = value as GoogleDriveUploadOutputData; }
    }

    protected GoogleDriveUploadTask() { }

    public GoogleDriveUploadTask(GoogleDriveUploadStartData parameters)
    {
      _startData = parameters;
    }

    protected override async Task Run()
    {
      // MimeMapping picks the upload content type from the file extension.
      string mimeType = MimeMapping.GetMimeMapping(_startData.FilePath);
      // The Drive name is the local name without its extension, so report.pdf is stored as report;
      // mimeType carries the type instead.
      string fileName = System.IO.Path.GetFileNameWithoutExtension(_startData.FilePath);

      try
      {
        // Wait with this token stops waiting after 5 seconds and throws
        // OperationCanceledException, and a failure inside the setup arrives wrapped in
        // AggregateException; either way it is logged, marks the task Failed and is rethrown, so
        // no upload starts without _driveService.
        var source = new CancellationTokenSource();
        source.CancelAfter(TimeSpan.FromSeconds(5));
        CreateGoogleDriveService().Wait(source.Token);
      }
      catch (System.Exception ex)
      {
        Console.WriteLine(ex);
        Status = ThreadTaskStatus.Failed;
        throw;
      }

      var fileMetadata = new global::Google.Apis.Drive.v3.Data.File()
      {
        Name = fileName
      };

      // The size is read before the stream opens so that the progress handler has its total from
      // the first event.
      _totalBytes = new FileInfo(_startData.FilePath).Length;
      try
      {
        using (var stream = new FileStream(_startData.FilePath, FileMode.Open, FileAccess.Read))
        {
          var request = _driveService.Files.Create(fileMetadata, stream, mimeType);
          // Limits the response to id and webViewLink; webViewLink is the value
          // Upload_ResponseReceived copies into the output.
          request.Fields = "id, webViewLink";
          // The handlers are attached before UploadAsync so the Starting event and the final
          // response are not missed.
          request.ProgressChanged += Upload_ProgressChanged;
          request.ResponseReceived += Upload_ResponseReceived;

          // Checks for cancellation once more after the request is built and before any bytes are
          // sent.
          CancelToken.ThrowIfCancellationRequested();

          var resultLocal = await request.UploadAsync(CancelToken);
          // UploadAsync reports a failed upload through its result instead of throwing, so that
          // case is turned into an exception here; if the result carries none, a new
          // GoogleApiException is thrown.
          if (resultLocal.Status == UploadStatus.Failed)
            throw resultLocal.Exception ?? new GoogleApiException("Drive", "Upload failed");
        }
      }
      catch (TaskCanceledException ex)
      {
        // A TaskCanceledException ends the task as Aborted and is not rethrown; every other
        // exception marks it Failed and goes back to the caller.
        Status = ThreadTaskStatus.Aborted;
      }
      catch (GoogleApiException ex)
      {
        Status = ThreadTaskStatus.Failed;
        throw;
      }
      catch (Exception ex)
      {
        Status = ThreadTaskStatus.Failed;
        throw;
      }
    }

    private async Task CreateGoogleDriveService()
    {
      // Stops early when no start data or token is given; Wait in Run hands the thrown exception
      // on inside an AggregateException.
      if (_startData == null || _startData.CredentialToken == null)
      {
        Status = ThreadTaskStatus.Failed;
        throw new GoogleApiException("GoogleAuthorizationCodeFlow", "Authentication Failed");
      }

      var credentialToken = new TokenResponse
      {
        RefreshToken = _startData.CredentialToken
      };

      var clientSecrets = new ClientSecrets
      {
        ClientId = Path.Google.ApiClientName,
        ClientSecret = Path.Google.ApiSecret
      };

      // Passing true makes FileDataStore use the Personal folder path exactly as given, not as a
      // subfolder of application data.
      var dataStore = new FileDataStore(Environment.GetFolderPath(Environment.SpecialFolder.Personal), true);
      // Authorization goes through a code flow with a file store in the user's Personal folder:
      // a token cached there is used, else the stored refresh token passed in.
      var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
      {
        ClientSecrets = clientSecrets,
        Scopes = Scopes,
        DataStore = dataStore
      });
      // The lookup and the credential use the same key, "user", so the cached entry read here is
      // the one the flow keeps for this credential.
      var credential = new UserCredential(flow, "user", await flow.LoadTokenAsync("user", CancellationToken.None) ?? credentialToken);

      _driveService = new DriveService(new BaseClientService.Initializer()
      {
        HttpClientInitializer = credential,
        ApplicationName = Path.Google.ApiApplicationName
      });
    }

    /// <summary>
    /// Maps the upload status to progress in bytes: Starting gives 0 of the total, Uploading gives
    /// the bytes sent so far, Completed gives the full total, and other states raise nothing. For a
    /// 10,000,000-byte file with 4,194,304 bytes sent, the event reports 4194304 of 10000000.
    /// </summary>
    private void Upload_ProgressChanged(global::Google.Apis.Upload.IUploadProgress progress)
    {
      switch (progress.Status)
      {
        case UploadStatus.Uploading:
          InvokeProgressEvent(
            new ThreadTaskProgress
            {
              TaskId = Id,
              ItemsDone = (uint)progress.BytesSent,
              ItemsTotal = (uint)_totalBytes
            });
          break;

        case UploadStatus.Starting:
          InvokeProgressEvent(
            new ThreadTaskProgress
            {
              TaskId = Id,
              ItemsDone = 0,
              ItemsTotal = (uint)_totalBytes
            });
          break;

        case UploadStatus.Completed:
          InvokeProgressEvent(
            new ThreadTaskProgress
            {
              TaskId = Id,
              ItemsDone = (uint)_totalBytes,
              ItemsTotal = (uint)_totalBytes
            });
          break;

        default:
          break;
      }
    }

    /// <summary>
    /// Replaces the output with a new object that holds the file's webViewLink, so OutputData keeps
    /// its empty default until Drive answers.
    /// </summary>
    private void Upload_ResponseReceived(global::Google.Apis.Drive.v3.Data.File file)
    {
      _outputData = new GoogleDriveUploadOutputData
      {
        Url = file.WebViewLink
      };
    }
  }
}
