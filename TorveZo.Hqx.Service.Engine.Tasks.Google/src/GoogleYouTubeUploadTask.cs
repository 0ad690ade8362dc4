/*
 * Uploads one local video file to YouTube as a background task and outputs the URL of the new
 * video. Run builds a YouTubeService through CreateService from the serialised token in the start
 * data. It describes the video with the file name as title, the given description and a privacy
 * status from Path.Google, then streams the file with a resumable videos.insert request. The
 * request's events raise progress counted in bytes and set the output URL. Cancellation ends the
 * task as Aborted; any other error marks it Failed and is rethrown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Upload;
using Google.Apis.YouTube.v3;
using Google.Apis.YouTube.v3.Data;
using Google.Apis.Gmail.v1;
using Google.Apis.Services;
using System.Threading;
using Google.Apis.Drive.v3;
using Newtonsoft.Json;
using Path = TorveZo.Hqx.Common.Path;

namespace TorveZo.Hqx.Service.Engine.Tasks.Google
{
  public class YouTubeUploadStartData
  {
    public string UploadId;
    public string FilePath;
    public string Description;
    /// <summary>
    /// CreateService calls ToString on this object and parses the text as JSON into a
    /// TokenResponse.
    /// </summary>
    public object CredentialToken;
  }

  public class YouTubeUploadResumeData : ThreadTaskResumeData
  {
  }

  public class YouTubeUploadOutputData : ThreadTaskOutputData
  {
    public string Url;
  }

  public class YouTubeUploadTask : ThreadTask
  {
    private YouTubeUploadStartData _startData = new YouTubeUploadStartData();
    private YouTubeUploadResumeData _resumeData = new YouTubeUploadResumeData();
    private YouTubeUploadOutputData _outputData = new YouTubeUploadOutputData();
    private YouTubeService _service = null;
    private long _totalBytes = 0;

    public YouTubeUploadStartData StartData
    {
      get { return _startData; }
      set { _startData = value; }
    }

    public override ThreadTaskResumeData ResumeData
    {
      // The getter returns the same object; the setter stores null for any other resume type.
      get { return (_resumeData = _resumeData as YouTubeUploadResumeData); }
      set { _resumeData = value as YouTubeUploadResumeData; }
    }

    public override ThreadTaskOutputData OutputData
    {
      get { return (_outputData = _outputData as YouTubeUploadOutputData); }
      set { _outputData = value as YouTubeUploadOutputData; }
    }

    protected YouTubeUploadTask()
    { }

    public YouTubeUploadTask(YouTubeUploadStartData startData)
    {
      _startData = startData;
    }

    protected override async Task Run()
    {
      try
      {
        // A setup that takes over 5 seconds, or that fails, throws from Wait; the task is marked
        // Failed and no upload is attempted.
        var source = new CancellationTokenSource();
        source.CancelAfter(TimeSpan.FromSeconds(5));
        CreateService().Wait(source.Token);
      }
      catch (System.Exception ex)
      {
        Status = ThreadTaskStatus.Failed;
        throw;
      }

      var fileInfo = new FileInfo(_startData.FilePath);
      // The title is the full file name with its extension, such as clip.mp4, while the Drive task
      // drops the extension.
      var video = new Video()
      {
        Snippet = new VideoSnippet()
        {
          Title = fileInfo.Name,
          Description = _startData.Description,
        },
        Status = new VideoStatus()
        {
          PrivacyStatus = Path.Google.PrivacyStatus
        }
      };

      try
      {
        // FileShare.ReadWrite lets other processes keep the file open for reading or writing while
        // it uploads.
        using (FileStream fileStream = new FileStream(_startData.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          // Set before the handlers are attached, so every progress event has its total.
          _totalBytes = fileInfo.Length;
          var videosInsertRequest = _service.Videos.Insert(video, "snippet,status", fileStream, "video/*");
          videosInsertRequest.ProgressChanged += videosInsertRequest_ProgressChanged;
          videosInsertRequest.ResponseReceived += videosInsertRequest_ResponseReceived;

          CancelToken.ThrowIfCancellationRequested();

          // UploadAsync reports failure through its result instead of throwing, so a failed status
          // is turned into an exception here, with a new GoogleApiException when the result
          // carries none.
          var resultLocal = await videosInsertRequest.UploadAsync(CancelToken);
          if (resultLocal.Status == UploadStatus.Failed)
            throw resultLocal.Exception ?? new GoogleApiException("YouTube", "Upload failed");
        }
      }
      catch (TaskCanceledException ex)
      {
        // Cancellation ends the task as Aborted without rethrowing; every other exception marks it
        // Failed and is rethrown.
        Status = ThreadTaskStatus.Aborted;
      }
      catch (Exception ex)
      {
        Status = ThreadTaskStatus.Failed;
        throw;
      }
    }

    private async Task CreateService()
    {
      if (StartData == null || StartData.CredentialToken == null)
      {
        Status = ThreadTaskStatus.Failed;
        throw new GoogleApiException("GoogleAuthorizationCodeFlow", "Authentication Failed");
      }

      var credentialToken = JsonConvert.DeserializeObject(StartData.CredentialToken.ToString(), typeof(TokenResponse)) as TokenResponse;

      var clientSecrets = new ClientSecrets
      {
        ClientId = Path.Google.ApiClientName,
        ClientSecret = Path.Google.ApiSecret
      };
      // No DataStore is set, so the credential starts only from the token parsed above.
      var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
      {
        ClientSecrets = clientSecrets,
        Scopes = new[] {
            YouTubeService.Scope.YoutubeUpload,
            YouTubeService.Scope.YoutubeReadonly,
            GmailService.Scope.GmailSend,
            GmailService.Scope.GmailReadonly,
            DriveService.Scope.Drive,
            DriveService.Scope.DriveFile
          }
      }
      );

      var result = new UserCredential(flow, Path.Google.ApiUserName, credentialToken);

      _service = new YouTubeService(new BaseClientService.Initializer()
      {
        HttpClientInitializer = result,
        ApplicationName = Path.Google.ApiApplicationName
      });
    }

    /// <summary>
    /// Starting reports 0 of the total, Uploading the bytes sent so far, and Completed the full
    /// total; other states raise nothing. A 50,000,000-byte file with 20,971,520 bytes sent reports
    /// 20971520 of 50000000.
    /// </summary>
    private void videosInsertRequest_ProgressChanged(IUploadProgress progress)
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
      }
    }

    private void videosInsertRequest_ResponseReceived(Video video)
    {
      // Runs when YouTube returns the inserted video; its id becomes the URL, which replaces the
      // empty default output.
      _outputData = new YouTubeUploadOutputData { Url = Path.Google.BuildYouTubeUrl(video.Id) };
    }
  }
}
