using System.Windows.Data;
using System.Threading;

namespace TaldaVo.ConnectLink.Gui
{
    public class LocalizedBinding : Binding
    {
        #region Constructors

        /// <summary>
        /// Default ctor
        /// </summary>
        public LocalizedBinding()
            : base()
        {
            // Captured once when the binding is built, so later changes to the thread's
            // CurrentCulture do not affect this binding.
            ConverterCulture = Thread.CurrentThread.CurrentCulture;
        }

        /// <summary>
        /// Defines the Path for the binding.
        /// </summary>
        /// <param name="path">The path to the binding value.</param>
        public LocalizedBinding(string path)
            : base(path)
        {
            ConverterCulture = Thread.CurrentThread.CurrentCulture;
        }

        #endregion
    }
}
