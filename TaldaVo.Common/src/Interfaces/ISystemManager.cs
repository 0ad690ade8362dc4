using System.Net.NetworkInformation;
using System.Reflection;

namespace TaldaVo.Common.Interfaces
{
    public interface ISystemManager
    {
        bool FileExists(string filePath);

        NetworkInterface[] GetAllNetworkInterfaces();

        Assembly LoadAssembly(string filePath);
    }
}
