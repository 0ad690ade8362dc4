// Part of the IMAPI2 stand-in: the exception that DvdBurner makes from an IMAPI2 COMException, sorting
// the HRESULT (IMAPI2 error codes of the Windows SDK's imapi2error.h) into an error, a problem and a
// solution that the DVD error window shows.
using System;
using System.Runtime.InteropServices;

namespace IMAPI2.Interop
{
    public class IMAPIException : Exception
    {
        public enum ErrorCode
        {
            UnknownError,
            BurnVerificationFailed,
            RequestCancelled,
            NoMediaInDevice,
            MediaIsIncompatible,
            MediaUpsideDown,
            MediaBusy,
            MediaWriteProtected,
            MediaNotEnoughSpace,
            MediaNotBlank,
            RecorderInUse,
            RecorderNotSupported,
            DeviceFailed,
            WriteFailure,
            LossOfStreaming,
            DataFileReadFailure
        }

        public enum ProblemType
        {
            Unknown,
            Media,
            Recorder,
            Burn,
            User
        }

        public enum SolutionType
        {
            None,
            TryAgain,
            ReplaceMedia,
            SelectAnotherDrive,
            VerifyBurnResults,
            WaitForAccess,
            ReportIssue
        }

        public IMAPIException(COMException inner)
            : base(inner.Message, inner)
        {
            HRESULT = inner.ErrorCode;
            IMAPIReturnCode = HRESULT & 0xFFFF;
            switch ((uint)HRESULT)
            {
                case 0xC0AA0002: Set(ErrorCode.RequestCancelled, ProblemType.User, SolutionType.ReplaceMedia); break;
                case 0xC0AA0202: Set(ErrorCode.NoMediaInDevice, ProblemType.Media, SolutionType.ReplaceMedia); break;
                case 0xC0AA0203:
                case 0xC0AA0406: Set(ErrorCode.MediaIsIncompatible, ProblemType.Media, SolutionType.ReplaceMedia); break;
                case 0xC0AA0204: Set(ErrorCode.MediaUpsideDown, ProblemType.Media, SolutionType.ReplaceMedia); break;
                case 0xC0AA0205:
                case 0xC0AA0206:
                case 0xC0AA0207: Set(ErrorCode.MediaBusy, ProblemType.Media, SolutionType.WaitForAccess); break;
                case 0xC0AA0209: Set(ErrorCode.MediaWriteProtected, ProblemType.Media, SolutionType.ReplaceMedia); break;
                case 0xC0AA0210: Set(ErrorCode.RecorderInUse, ProblemType.Recorder, SolutionType.WaitForAccess); break;
                case 0xC0AA0300: Set(ErrorCode.LossOfStreaming, ProblemType.Burn, SolutionType.TryAgain); break;
                case 0xC0AA0301: Set(ErrorCode.DeviceFailed, ProblemType.Recorder, SolutionType.SelectAnotherDrive); break;
                case 0xC0AA0404: Set(ErrorCode.MediaNotEnoughSpace, ProblemType.Media, SolutionType.ReplaceMedia); break;
                case 0xC0AA0405: Set(ErrorCode.MediaNotBlank, ProblemType.Media, SolutionType.ReplaceMedia); break;
                case 0xC0AA0407: Set(ErrorCode.RecorderNotSupported, ProblemType.Recorder, SolutionType.SelectAnotherDrive); break;
                default: Set(ErrorCode.UnknownError, ProblemType.Unknown, SolutionType.ReportIssue); break;
            }
        }

        public ErrorCode ErrorType { get; private set; }

        public ProblemType ErrorProblemType { get; private set; }

        public SolutionType ErrorSolutionType { get; private set; }

        /// <summary>
        /// The IMAPI2 code: the low word of the HRESULT.
        /// </summary>
        public int IMAPIReturnCode { get; private set; }

        public int HRESULT { get; private set; }

        private void Set(ErrorCode error, ProblemType problem, SolutionType solution)
        {
            ErrorType = error;
            ErrorProblemType = problem;
            ErrorSolutionType = solution;
        }
    }
}
