/*
 * Names the five modes the tool can start in.
 */
namespace HQTools
{
    public enum WizardMode
    {
        LicenseAndRegistration,
        ConfigurationTool,
        LanguageTool,
        Troubleshooter,
        DBTool
    }
}
