namespace TaldaVo.Common
{
    /// <summary>
    /// An object that can check its own values.
    /// </summary>
    public interface IValidation
    {
        ValidationResult Validate();
    }
}
