using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using DirectShowLib;
using TaldaVo.ConnectLink.Common.Hardware;
using TaldaVo.ConnectLink.MediaPlayer.Players;
using TaldaVo.DirectShowFilters;
using TaldaVo.ConnectLink.Common;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    /// <summary>
    /// Provides functionality for capturing audio/video from hardware devices and playing back recorded sessions.
    /// </summary>
    public class MediaCaptureElement : DirectShowMediaElement
    {
        #region Protected Methods

        /// <summary>
        /// Gets the media player.
        /// </summary>
        /// <returns></returns>
        protected override MediaPlayerBase GetMediaPlayer()
        {
            // Called by the base class to create the player. VideoDisplayMode is read once at that
            // point, so it must be set before the player is created.
            return new DirectShowCapture(this.VideoDisplayMode);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the current user record file path.
        /// </summary>
        /// <value>The current user record file path.</value>
        public string CurrentUserRecordFilePath { get { return this.CapturePlayer.CurrentUserRecordFilePath; } }

        /// <summary>
        /// Gets the current autolog record file path.
        /// </summary>
        /// <value>The current autolog record file path.</value>
        public string CurrentAutologRecordFilePath { get { return this.CapturePlayer.CurrentAutologRecordFilePath; } }

        /// <summary>
        /// Gets or sets the audio input device.
        /// </summary>
        /// <value>The audio input device.</value>
        public AudioInputDevice AudioInputDevice
        {
            get
            {
                // CapturePlayer is an 'as' cast of MediaPlayer, so it is null when no player
                // exists or the player is not a DirectShowCapture. The getter then reports no
                // device.
                if (this.CapturePlayer != null)
                    return this.CapturePlayer.AudioInputDevice;
                else
                    return null;
            }
            set
            {
                // With no capture player, the assigned device is dropped and not kept for later.
                if (this.CapturePlayer != null)
                    this.CapturePlayer.AudioInputDevice = value;
            }
        }

        /// <summary>
        /// Gets or sets the video capture device.
        /// </summary>
        /// <value>The video capture device.</value>
        public VideoCaptureDevice VideoCaptureDevice
        {
            get
            {
                // Same null handling as AudioInputDevice: no capture player means no device is
                // reported.
                if (this.CapturePlayer != null)
                    return this.CapturePlayer.VideoCaptureDevice;
                else
                    return null;
            }
            set
            {
                // With no capture player, the assigned device is discarded, as with
                // AudioInputDevice.
                if (this.CapturePlayer != null)
                    this.CapturePlayer.VideoCaptureDevice = value;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Inserts the text.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <param name="text">The text.</param>
        /// <param name="font">The font.</param>
        /// <param name="fontHeight">Height of the font.</param>
        /// <param name="isBold">if set to <c>true</c> the font is bold.</param>
        /// <param name="isAntiAliased">if set to <c>true</c> enable anti-aliasing.</param>
        /// <param name="formatFlags">The format flags.</param>
        /// <param name="foreground">The foreground.</param>
        /// <param name="background">The background.</param>
        /// <returns>TextId of text inserted.</returns>
        public uint InsertText(Rect rect, string text, FontFamily font, int fontHeight,
            bool isBold, bool isAntiAliased, uint formatFlags, Color foreground, Color background)
        {
            // The returned id is the handle that UpdateTextProperties, UpdateText, SetTextOutline
            // and RemoveText take. Unlike the device properties, this and the following caption
            // calls do no null check, so MediaPlayer must already be a DirectShowCapture.
            return this.CapturePlayer.InsertText(rect, text, font, fontHeight, isBold, isAntiAliased,
                formatFlags, foreground, background);
        }

        /// <summary>
        /// Updates the text properties.
        /// </summary>
        /// <param name="textId">The text id.</param>
        /// <param name="rect">The rect.</param>
        /// <param name="font">The font.</param>
        /// <param name="fontHeight">Height of the font.</param>
        /// <param name="isBold">if set to <c>true</c> the font is bold.</param>
        /// <param name="isAntiAliased">if set to <c>true</c> enable anti-aliasing.</param>
        /// <param name="formatFlags">The format flags.</param>
        /// <param name="foreground">The foreground.</param>
        /// <param name="background">The background.</param>
        /// <returns><c>true</c> if the properties were properly updated.</returns>
        public bool UpdateTextProperties(uint textId, Rect rect, FontFamily font, int fontHeight,
            bool isBold, bool isAntiAliased, uint formatFlags, Color foreground, Color background)
        {
            // textId must come from an earlier InsertText call. The result reports whether the
            // player applied the new properties.
            return this.CapturePlayer.UpdateTextProperties(textId, rect, font, fontHeight,
                isBold, isAntiAliased, formatFlags, foreground, background);
        }

        /// <summary>
        /// Updates the text.
        /// </summary>
        /// <param name="textId">The text id.</param>
        /// <param name="text">The text.</param>
        public void UpdateText(uint textId, string text)
        {
            // Changes only the caption string and keeps the placement and style set by InsertText
            // or UpdateTextProperties.
            this.CapturePlayer.UpdateText(textId, text);
        }

        /// <summary>
        /// Removes the text.
        /// </summary>
        /// <param name="textId">The text id.</param>
        public void RemoveText(uint textId)
        {
            // After removal, textId should not be passed to the other caption methods.
            this.CapturePlayer.RemoveText(textId);
        }

        /// <summary>
        /// Sets the text outline.
        /// </summary>
        /// <param name="textId">The text id.</param>
        /// <param name="outline">if set to <c>true</c> outline text.</param>
        /// <param name="width">The width of the outline.</param>
        public void SetTextOutline(uint textId, bool outline, uint width)
        {
            // width is the outline width applied when outline is true.
            this.CapturePlayer.SetTextOutline(textId, outline, width);
        }

        /// <summary>
        /// Sets the rotation degrees.
        /// </summary>
        /// <param name="rotationAngleDegrees">The rotation angle degrees.</param>
        public void SetRotationDegrees(int rotationAngleDegrees)
        {
            // The angle is passed through unchanged, with no range check here.
            this.CapturePlayer.SetRotationDegrees(rotationAngleDegrees);
        }

        /// <summary>
        /// Starts the user record.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public void StartUserRecord(string filePath)
        {
            // The request is logged before the player is called, so it is recorded even if
            // starting the recording throws.
            this.CreateLogEntry(ErrorSeverity.Information, "StartUserRecord", "StartUserRecord requested.");
            this.CapturePlayer.StartUserVideoRecord(filePath);
        }

        /// <summary>
        /// Stops the user record.
        /// </summary>
        public void StopUserRecord()
        {
            // Logged before the call, so the request is on record even when stopping fails.
            this.CreateLogEntry(ErrorSeverity.Information, "StopUserRecord", "StopUserRecord requested.");
            this.CapturePlayer.StopUserVideoRecord();
        }

        /// <summary>
        /// Starts the autolog record.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="codec">The quality codec.</param>
        /// <param name="qualitySetting">The quality setting.</param>
        public void StartAutologRecord(string filePath, VideoCodec codec, int qualitySetting)
        {
            // Only filePath and qualitySetting are passed to the player. Logging comes first, as
            // in the other recording methods.
            this.CreateLogEntry(ErrorSeverity.Information, "StartAutologRecord", "StartAutologRecord requested.");
            this.CapturePlayer.StartAutologVideoRecord(filePath, qualitySetting);
        }

        /// <summary>
        /// Stops the autolog record.
        /// </summary>
        public void StopAutologRecord()
        {
            // Logged ahead of the player call, as with StopUserRecord.
            this.CreateLogEntry(ErrorSeverity.Information, "StopAutologRecord", "StopAutologRecord requested.");
            this.CapturePlayer.StopAutologVideoRecord();
        }

        /// <summary>
        /// Pauses the record.
        /// </summary>
        public void PauseRecord()
        {
            // Logged before pausing, so a failed pause still leaves a record of the request.
            this.CreateLogEntry(ErrorSeverity.Information, "PauseRecord", "PauseRecord requested.");
            this.CapturePlayer.PauseVideoRecord();
        }

        #endregion

        #region Capture Player

        /// <summary>
        /// Gets the capture player.
        /// </summary>
        /// <value>The capture player.</value>
        public DirectShowCapture CapturePlayer { get { return this.MediaPlayer as DirectShowCapture; } }
        #endregion
    }
}
