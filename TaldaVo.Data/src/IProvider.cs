namespace TaldaVo.Data
{
    /// <summary>
    /// Common base of the local data providers, such as <see cref="IFirmwareProvider"/>.
    /// </summary>
    public interface IProvider
    {
    }
}
