/*
 * Lists the videos in the uploads playlists of the channels owned by the authorised YouTube
 * account and returns them as output. Run builds a YouTubeService through CreateService, which
 * deserialises the start data's token into a user credential. It then asks for the caller's own
 * channels and pages through each channel's uploads playlist. ConvertSnippet copies each playlist
 * item's snippet into a YouTubeRetrieveVideo, which is appended to the output list in the order
 * the pages arrive. Cancellation ends the task as Aborted, and any other error marks it Failed.
 */
using System;
using System.Threading.Tasks;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Upload;
using Google.Apis.YouTube.v3;
using Google.Apis.Gmail.v1;
using Google.Apis.Services;
using System.Threading;
using System.Collections.Generic;
using Google.Apis.Drive.v3;
using Google.Apis.Requests;
using Google.Apis.YouTube.v3.Data;
using Newtonsoft.Json;
using Path = TorveZo.Hqx.Common.Path;
using File = Google.Apis.Drive.v3.Data.File;

namespace TorveZo.Hqx.Service.Engine.Tasks.Google
{
  /// <summary>
  /// A plain copy of a playlist item snippet, with URL built from the video id, so the output holds
  /// no types from the YouTube client library.
  /// </summary>
  public class YouTubeRetrieveVideo
  {
    public string ChannelId { get; set; }
    public string ChannelTitle { get; set; }
    public string Description { get; set; }
    public string ETag { get; set; }
    public string PlaylistId { get; set; }
    public long Position { get; set; }
    public DateTime PublishedAt { get; set; }
    public string PublishedAtRaw { get; set; }
    public string Title { get; set; }
    public string Status { get; set; }
    /// <summary>
    /// Named in full because the YouTube Data namespace imported above also has a ResourceId type.
    /// </summary>
    public TorveZo.Hqx.Service.Engine.Tasks.Google.ResourceId ResourceId { get; set; }
    public string URL { get; set; }
  }

  public class ResourceId
  {
    public string ChannelId { get; set; }
    public string ETag { get; set; }
    public string Kind { get; set; }
    public string PlaylistId { get; set; }
    public string VideoId { get; set; }
  }

  #region START, RESUME, OUTPUT DATA DEFINITIONS

  public class YouTubeRetrieveStartData
  {
    public string SearchParam;
    /// <summary>
    /// Held as an object; CreateService calls ToString on it and parses the text as JSON into a
    /// TokenResponse, so the object's ToString must yield that JSON.
    /// </summary>
    public object CredentialToken;
  }

  public class YouTubeRetrieveResumeData : ThreadTaskResumeData
  {
  }

  public class YouTubeRetrieveOutputData : ThreadTaskOutputData
  {
    /// <summary>
    /// Run fills this list in place; it starts empty, so a run that finds no channels or items
    /// returns an empty list.
    /// </summary>
    public List<YouTubeRetrieveVideo> Videos = new List<YouTubeRetrieveVideo>();
  }

  #endregion

  /// <summary>
  /// This task is used to retrieve the given user's YouTube videos. 
  /// </summary>
  public class YouTubeRetrieveTask : ThreadTask
  {
    private YouTubeRetrieveStartData _startData = new YouTubeRetrieveStartData();
    private YouTubeRetrieveResumeData _resumeData = new YouTubeRetrieveResumeData();
    private YouTubeRetrieveOutputData _outputData = new YouTubeRetrieveOutputData();
    private YouTubeService _service;

    public YouTubeRetrieveStartData StartData
    {
      get { return _startData; }
      set { _startData = value; }
    }

    public override ThreadTaskResumeData ResumeData
    {
      // The getter returns the same object; the setter stores null for any other resume type.
      get { return (_resumeData = _resumeData as YouTubeRetrieveResumeData); }
      set { _resumeData = value as YouTubeRetrieveResumeData; }
    }

    public override ThreadTaskOutputData OutputData
    {
      get { return (_outputData = _outputData as YouTubeRetrieveOutputData); }
      set { _outputData = value as YouTubeRetrieveOutputData; }
    }

    protected YouTubeRetrieveTask()
    { }

    public YouTubeRetrieveTask(YouTubeRetrieveStartData startData)
    {
      _startData = startData;
    }

    protected override async Task Run()
    {
      try
      {
        // Waits at most 5 seconds for CreateService; a timeout or a setup failure throws from Wait
        // and is caught below, which marks the task Failed.
        var source = new CancellationTokenSource();
        source.CancelAfter(TimeSpan.FromSeconds(5));
        CreateService().Wait(source.Token);
        var channelsListRequest = _service.Channels.List("contentDetails");
        // Mine limits the list to channels of the account the credential belongs to, and
        // contentDetails is the part that holds the uploads playlist id.
        channelsListRequest.Mine = true;
        var channelsListResponse = await channelsListRequest.ExecuteAsync(CancelToken);

        foreach (var channel in channelsListResponse.Items)
        {
          var uploadsListId = channel.ContentDetails.RelatedPlaylists.Uploads;

          // An empty token enters the loop and asks for the first page; NextPageToken is null
          // after the last page, which ends the loop. With 120 uploads and 50 per page, three
          // requests return 50, 50 and 20 items.
          string nextPageToken = "";
          while (nextPageToken != null)
          {
            var playlistItemsListRequest = _service.PlaylistItems.List("snippet");
            playlistItemsListRequest.PlaylistId = uploadsListId;
            playlistItemsListRequest.MaxResults = 50;
            playlistItemsListRequest.PageToken = nextPageToken;

            var playlistItemsListResponse = await playlistItemsListRequest.ExecuteAsync(CancelToken);

            foreach (var playlistItem in playlistItemsListResponse.Items)
            {
              _outputData.Videos.Add(ConvertSnippet(playlistItem.Snippet));
            }

            nextPageToken = playlistItemsListResponse.NextPageToken;
          }
        }
      }
      catch (TaskCanceledException ex)
      {
        // A cancelled request ends the task as Aborted and keeps the videos gathered so far; other
        // errors mark it Failed and are rethrown.
        Status = ThreadTaskStatus.Aborted;
      }
      catch (Exception ex)
      {
        Status = ThreadTaskStatus.Failed;
        throw;
      }
      finally
      {
        // Runs on every way out of Run, the rethrows included.
        _cancellationTokenSource.Dispose();
      }
    }

    private async Task CreateService()
    {
      // Stops early when no start data or token is given, before anything is parsed.
      if (StartData == null || StartData.CredentialToken == null)
      {
        Status = ThreadTaskStatus.Failed;
        throw new GoogleApiException("GoogleAuthorizationCodeFlow", "Authentication Failed");
      }

      // The JSON is read as a whole TokenResponse, so the access token, refresh token and expiry
      // all come from the caller.
      var credentialToken = JsonConvert.DeserializeObject(StartData.CredentialToken.ToString(), typeof(TokenResponse)) as TokenResponse;

      var clientSecrets = new ClientSecrets
      {
        ClientId = Path.Google.ApiClientName,
        ClientSecret = Path.Google.ApiSecret
      };

      // Unlike the Drive task, this flow has no DataStore, so the credential starts only from the
      // token passed in.
      var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
      {
        ClientSecrets = clientSecrets,
        Scopes = new[]
          {
            global::Google.Apis.YouTube.v3.YouTubeService.Scope.YoutubeUpload,
            global::Google.Apis.YouTube.v3.YouTubeService.Scope.YoutubeReadonly,
            global::Google.Apis.Gmail.v1.GmailService.Scope.GmailSend,
            global::Google.Apis.Gmail.v1.GmailService.Scope.GmailReadonly,
            DriveService.Scope.Drive,
            DriveService.Scope.DriveFile
          }
      }
      );

      // The user key is Path.Google.ApiUserName, not the fixed "user" key of the Drive task.
      var result = new UserCredential(flow, Path.Google.ApiUserName, credentialToken);

      _service = new YouTubeService(new BaseClientService.Initializer()
      {
        HttpClientInitializer = result,
        ApplicationName = Path.Google.ApiApplicationName
      });
    }

    /// <summary>
    /// Copies the snippet field by field; a missing Position becomes 0 and a missing PublishedAt
    /// becomes DateTime's default of 1 January of year 1. The snippet's ResourceId must be present,
    /// because its VideoId builds the URL and its fields fill the nested ResourceId.
    /// </summary>
    private YouTubeRetrieveVideo ConvertSnippet(PlaylistItemSnippet snippet)
    {
      var video = new YouTubeRetrieveVideo
      {
        ChannelId = snippet.ChannelId,
        ChannelTitle = snippet.ChannelTitle,
        Description = snippet.Description,
        ETag = snippet.ETag,
        PlaylistId = snippet.PlaylistId,
        Position = snippet.Position ?? 0,
        PublishedAt = snippet.PublishedAt ?? new DateTime(),
        PublishedAtRaw = snippet.PublishedAtRaw,
        Title = snippet.Title,
        URL = Path.Google.BuildYouTubeUrl(snippet.ResourceId.VideoId)
      };

      var resourceId = new ResourceId
      {
        ChannelId = snippet.ResourceId.ChannelId,
        ETag = snippet.ResourceId.ETag,
        Kind = snippet.ResourceId.Kind,
        PlaylistId = snippet.ResourceId.PlaylistId,
        VideoId = snippet.ResourceId.VideoId,
      };

      video.ResourceId = resourceId;

      return video;
    }
  }
}
