/*
 * Base types for values that reduce to an average. AveragedValue only promises GetAverage, and
 * NumericAveragedValue<T> adds a list that AddValue appends to in order. Averaging that list is
 * left to derived classes through Values.
 */
#region using

using System.Collections.Generic;

#endregion

namespace TaldaVo.Common {
    public abstract class AveragedValue {
        #region Methods

        public abstract double GetAverage();

        #endregion
    }

    public abstract class NumericAveragedValue<T> : AveragedValue {
        #region Fields

        private readonly List<T> m_values;

        #endregion

        #region Constructors

        protected NumericAveragedValue() {
            m_values = new List<T>();
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Returns the live list, so subclasses can read it and also change it.
        /// </summary>
        protected List<T> Values
        {
            get { return m_values; }
        }

        #endregion
        #region Methods

        public void AddValue(T value) {
            m_values.Add(value);
        }

        #endregion
    }
}
