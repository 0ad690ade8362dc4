/*
 * Pairs a result name with an AveragedValue. A null or empty name is replaced by
 * GeneralUtilities.InvalidString. The averaged value is stored as given, with no null check.
 */
namespace TaldaVo.Common {
    public class AveragedMeasurementResult{
        #region Fields

        private readonly AveragedValue m_averagedValue;
        private readonly string m_resultName;

        #endregion

        #region Constructors

        public AveragedMeasurementResult(string resultName, AveragedValue averagedValue) {
            if (!string.IsNullOrEmpty(resultName)) {
                m_resultName = resultName;
            } else {
                m_resultName = GeneralUtilities.InvalidString;
            }

            m_averagedValue = averagedValue;
        }

        #endregion

        #region Properties

        public string ResultName {
            get { return m_resultName; }
        }

        public AveragedValue AveragedValue {
            get { return m_averagedValue; }
        }

        #endregion
    }
}
