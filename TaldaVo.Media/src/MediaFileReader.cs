namespace TaldaVo.Media
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using DirectShowLib;
    using DirectShowLib.DES;
    using TaldaVo.Common;
    using TaldaVo.Win32;

    #endregion Usings

    /// <summary>
    ///     This class will read information from media file (video and still image).
    /// </summary>
    public class MediaFileReader : LoggingClassBase
    {
        /// <summary>
        ///     The actual path to the media file which contains the images.
        /// </summary>
        private readonly String m_filePath;

        /// <summary>
        ///     The MediaDet object which is used to extract the actual images from the media file.
        /// </summary>
        private IMediaDet m_mediaDetection;

        /// <summary>
        ///     The resolution of the video.
        /// </summary>
        private Size m_resolution;

        #region Construction

        /// <summary>
        ///     Initializes a new instance of the MediaFileReader class.
        /// </summary>
        public MediaFileReader(String filePath)
            : base(LoggingLibrary.MediaProcessing, "MediaFileReader")
        {
            // The file is checked once at construction. If it is deleted later, the failure
            // appears in OpenFile, where it is logged and not thrown to the caller.
            if (!File.Exists(filePath))
            {
                String message = "The file " + filePath + " was not found on the system.";
                var exception = new FileNotFoundException(message, filePath);
                CreateLogEntry(exception, "constructor", message, message);
                throw exception;
            }

            m_filePath = filePath;
            m_mediaDetection = null;
            m_resolution = new Size(0, 0);
        }

        #endregion Construction

        /// <summary>
        ///     Gets the image at the specified position. Position is in Seconds with Decimals!
        ///     If the position indicates a position which is not valid for the specified video,
        ///     the first/last image will will be returned, whilst position &lt; 0 will return
        ///     the first video image and position &gt; max value will return the last video image.        
        /// </summary>
        public ReadOnlyCollection<Image> GetImages(Double[] positionsInSeconds, Size imageSize)
        {
            List<Image> result = new List<Image>();
            try
            {
                // Each public call opens the file afresh, so any instance still held is released
                // first.
                if (m_mediaDetection != null)
                {
                    Marshal.ReleaseComObject(m_mediaDetection);
                }
                m_mediaDetection = OpenFile();
                m_resolution = GetVideoResolution();
                // A width of 0 means no video stream with a VideoInfo format was found. The call
                // then yields an empty list, or null in GetImage, instead of an error.
                if (m_resolution.Width > 0)
                {                   
                    foreach (Double position in positionsInSeconds)
                    {
                        Double pos = (Double)position;
                        Image image = GetImageFromVideo(pos, imageSize);
                        // Positions whose frame could not be read are left out, so the returned
                        // list can be shorter than positionsInSeconds. Its indexes need not match
                        // the positions array.
                        if (image != null)
                        {
                            result.Add(image);
                        }                        
                    }
                }
            }
            catch(Exception exception)
            {
                // Any failure ends the loop, but the images already collected are still returned
                // rather than discarded.
                String message = "Error occurred trying to get video file image: " + exception.Message;
                CreateLogEntry(exception, "GetImage", message,message);                
            }
            finally
            {
                // Released after every call and the field set to null, so the next call or the
                // check above never releases the same COM object twice.
                if (m_mediaDetection != null)
                {
                    Marshal.ReleaseComObject(m_mediaDetection);
                    m_mediaDetection = null;
                }
            }
            return new ReadOnlyCollection<Image>(result);
        }

        /// <summary>
        ///     Gets the image at the specified position. Position is in Seconds with Decimals!
        ///     If the position indicates a position which is not valid for the specified video,
        ///     the first/last image will will be returned, whilst position &lt; 0 will return
        ///     the first video image and position &gt; max value will return the last video image.        
        /// </summary>
        public Image GetImage(Double positionInSeconds, Size imageSize)
        {
            Image result = null;
            try
            {
                if (m_mediaDetection != null)
                {
                    Marshal.ReleaseComObject(m_mediaDetection);
                }
                m_mediaDetection = OpenFile();
                // The resolution is read again on every call because the COM object was newly
                // created by OpenFile.
                m_resolution = GetVideoResolution();
                if (m_resolution.Width > 0)
                {
                    result = GetImageFromVideo(positionInSeconds, imageSize);
                }
            }
            catch(Exception exception)
            {
                String message = "Error occurred trying to get video file image: " + exception.Message;
                CreateLogEntry(exception, "GetImage", message, message);
                result = null;
            }
            finally
            {
                if (m_mediaDetection != null)
                {
                    Marshal.ReleaseComObject(m_mediaDetection);
                    m_mediaDetection = null;
                }
            }
            return result;
        }

        private Image GetImageFromVideo(Double positionInSeconds, Size imageSize)
        {
            Bitmap image;
            IntPtr PtrMemory;
            int size;
            Image result = null;

            PtrMemory = IntPtr.Zero;
            image = null;
             // With a null buffer, GetBitmapBits only reports the required buffer size in size;
             // the frame is fetched by the second call below. A non-zero result skips extraction,
             // and the method returns null without throwing.
             int nHr = m_mediaDetection.GetBitmapBits(positionInSeconds, out size, IntPtr.Zero, m_resolution.Width, m_resolution.Height);
            if (nHr == 0)
            {
                try
                {
                    //Now get the actual bytes.
                    int bufferSize = size;
                    PtrMemory = Marshal.AllocCoTaskMem(bufferSize);
                    nHr = m_mediaDetection.GetBitmapBits(positionInSeconds, out size, PtrMemory, m_resolution.Width, m_resolution.Height);
                    DsError.ThrowExceptionForHR(nHr);

                    // The header is read straight from unmanaged memory, so the buffer must hold
                    // at least a whole BitmapInfoHeader before PtrToStructure runs.
                    if (bufferSize < Marshal.SizeOf(typeof(BitmapInfoHeader)))
                    {
                        throw new InvalidDataException("The returned bitmap buffer is too small to contain a bitmap header.");
                    }

                    //Read the structure from the pointer
                    BitmapInfoHeader bitmapInfo = (BitmapInfoHeader)Marshal.PtrToStructure(PtrMemory, typeof(BitmapInfoHeader));                    

                    // A negative or oversized header size would move the pixel pointer outside the
                    // allocated block.
                    if (bitmapInfo.Size < 0 || bitmapInfo.Size > bufferSize)
                    {
                        throw new InvalidDataException("The bitmap header size does not fit in the returned bitmap buffer.");
                    }
                                        
                    //Get a pointer to the buffer of colour information
                    IntPtr PtrColourInformation;

                    //Calculate position
                    if (IntPtr.Size == 4)
                    {
                        // The pixel bytes follow directly after the header, so the header's own
                        // Size is the offset. The pointer arithmetic matches the process bitness
                        // so that a 64-bit address is not truncated.
                        PtrColourInformation = new IntPtr(PtrMemory.ToInt32() + bitmapInfo.Size);
                    }
                    else
                    {
                        PtrColourInformation = new IntPtr(PtrMemory.ToInt64() + bitmapInfo.Size);
                    }

                    //Create the image
                    image = new Bitmap(bitmapInfo.Width, bitmapInfo.Height, PixelFormat.Format24bppRgb);
                    BitmapData imageBitmapData = image.LockBits(new Rectangle(0, 0, bitmapInfo.Width, bitmapInfo.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                    try
                    {
                        // Copies exactly width*height*3 bytes, one byte each for blue, green and
                        // red. For example, 640x480 gives 921600 bytes. This must fit both what
                        // remains of the buffer after the header and the locked bitmap (|stride| *
                        // height), or the copy would run past either block.
                        long copyLength = (long)m_resolution.Width * m_resolution.Height * 3;
                        if (copyLength < 0
                            || copyLength > (long)bufferSize - bitmapInfo.Size
                            || copyLength > (long)Math.Abs(imageBitmapData.Stride) * bitmapInfo.Height)
                        {
                            throw new InvalidDataException("The video resolution does not match the returned bitmap data.");
                        }

                        //Copy the bytes from the pointer to the image bitmapdata.
                        Functions.CopyMemory(imageBitmapData.Scan0, PtrColourInformation, (int)copyLength);
                    }
                    finally
                    {
                        image.UnlockBits(imageBitmapData);
                    }

                    //Flip the image
                    image.RotateFlip(RotateFlipType.Rotate180FlipX);

                    //Create the thumbnail
                    result = image.GetThumbnailImage(imageSize.Width, imageSize.Height, null, IntPtr.Zero);
                }
                catch(Exception exception)
                {
                    String message = String.Format("Error occurred getting image from file {0} at position {1} (seconds). Message = {2}", m_filePath, positionInSeconds, exception.Message);
                    CreateLogEntry(new Exception(message), "GetImageFromVideo", message, message);
                    // Rethrown after logging, so the public caller's catch also runs: GetImage
                    // then returns null, and GetImages stops and returns the images it has so far.
                    throw;
                }
                finally
                {
                    // The unmanaged buffer and the full-size bitmap are freed on every path,
                    // including failures.
                    if (PtrMemory != IntPtr.Zero)
                    {
                        //Release memory
                        Marshal.FreeCoTaskMem(PtrMemory);
                    }

                    if (image != null)
                    {
                        image.Dispose();
                    }
                }
            }
            return result;
        }

        /// <summary>
        ///     The width and height of the video.
        /// </summary>
        private Size GetVideoResolution()
        {
            int iOutputStreams;
            Size result = new Size(0, 0);

            int hr = m_mediaDetection.get_OutputStreams(out iOutputStreams);
            DsError.ThrowExceptionForHR(hr);

            for (int i = 0; i < iOutputStreams; i++)
            {
                // The result of selecting the stream is not checked here; a failure surfaces
                // through get_StreamType below.
                hr = m_mediaDetection.put_CurrentStream(i);

                Guid guidType;
                hr = m_mediaDetection.get_StreamType(out guidType);
                DsError.ThrowExceptionForHR(hr);

                if (guidType == MediaType.Video)
                {
                    AMMediaType mediaType = new AMMediaType();
                    try
                    {
                        hr = m_mediaDetection.get_StreamMediaType(mediaType);
                        DsError.ThrowExceptionForHR(hr);

                        // Only VideoInfo formats are read; other video stream formats are skipped,
                        // and the search goes on to the next stream.
                        if (mediaType.formatType == FormatType.VideoInfo)
                        {
                            VideoInfoHeader vih = (VideoInfoHeader)Marshal.PtrToStructure(mediaType.formatPtr, typeof(VideoInfoHeader));
                            result = new Size(vih.BmiHeader.Width, vih.BmiHeader.Height);
                            // The first matching video stream determines the resolution used for
                            // every frame request.
                            break;
                        }
                    }
                    finally
                    {
                        //Release resources.
                        DsUtils.FreeAMMediaType(mediaType);
                    }
                }
            }
            return result;
        }

        /// <summary>
        ///     Opens the media file.
        /// </summary>
        ///<returns>The new instance of the IMediaDet</returns>
        private IMediaDet OpenFile()
        {
            IMediaDet mediadet = (IMediaDet)new MediaDet();

            // A file that DirectShow cannot open throws here, and the public callers catch and log
            // that error.
            int hr = mediadet.put_Filename(m_filePath);
            DsError.ThrowExceptionForHR(hr);
            return mediadet;
        }
    }
}
