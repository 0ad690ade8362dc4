using System;
using System.Windows;

using HQTools.Wizards;

using TaldaVo.ConnectLink.Common.Locale;

namespace HQTools
{
    /// <summary>
    /// The tool's window: runs the wizard of the mode chosen at start (App.Instance.Mode), shows
    /// its current page, and closes when the wizard finishes.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly IWizard m_wizard;

        public MainWindow()
        {
            InitializeComponent();

            switch (App.Instance.Mode)
            {
                case WizardMode.ConfigurationTool:
                    Title = LocaleSelector.GetValue("Trouble_ConfigTool_Title");
                    m_wizard = new HqConfigWizard();
                    break;
                case WizardMode.LanguageTool:
                    Title = LocaleSelector.GetValue("Trouble_ConfigTool_Title");
                    m_wizard = new HqLanguageWizard();
                    break;
                case WizardMode.DBTool:
                    Title = LocaleSelector.GetValue("Trouble_ResetTitle");
                    m_wizard = new HqDBResetWizard();
                    break;
                default:
                    Title = LocaleSelector.GetValue("Trouble_Title");
                    m_wizard = new HqWizard();
                    break;
            }

            m_wizard.DisplayChanged += wizard_DisplayChanged;
            m_wizard.Finish += wizard_Finish;
            ccDisplay.Content = m_wizard.CurrentDisplay;
        }

        private void wizard_DisplayChanged(object sender, EventArgs e)
        {
            ccDisplay.Content = m_wizard.CurrentDisplay;
        }

        private void wizard_Finish(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Disposing the wizard disposes its steps; the intro step then restarts HQ and its
        /// updater where it had closed them.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            m_wizard.DisplayChanged -= wizard_DisplayChanged;
            m_wizard.Finish -= wizard_Finish;
            ccDisplay.Content = null;
            m_wizard.Dispose();
        }
    }
}
