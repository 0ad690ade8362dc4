/*
 * Computes the arithmetic mean of the inherited Values list as a double.
 */
namespace TaldaVo.Common
{
    public class AveragedDouble : NumericAveragedValue<double>
    {
        #region Public Methods

        public override double GetAverage()
        {
            double average;
            double sum = 0.0;
            double count = Values.Count;
            for (int i = 0; i < count; i++)
            {
                sum += Values[i];
            }

            // Count is a double, so an empty list gives 0.0 / 0.0, which is NaN rather than an
            // exception.
            average = sum / count;
            return average;
        }

        #endregion
    }
}
