namespace TaldaVo.Common.Interfaces
{
    /// <summary>
    /// Implemented by every class that TaldaVoAssemblyPlugInLoader creates from a plug-in assembly.
    /// </summary>
    public interface ITaldaVoPlugIn
    {
        string Name { get; }
    }
}
