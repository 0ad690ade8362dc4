/*
 * Creates an object by class name from an assembly loaded by name, returning null when either name
 * is null or empty.
 */
using System.Reflection;

namespace TaldaVo.Common
{
    public class DynamicLoadingUtilities
    {
        public static object GetTypeInstance(string assemblyName, string className)
        {
            if (!string.IsNullOrEmpty(assemblyName))
            {
                if (!string.IsNullOrEmpty(className))
                {
                    string searchLocation = System.Windows.Forms.Application.StartupPath + "\\" + assemblyName + ".dll";

                    Assembly aDLL = Assembly.Load(assemblyName);

                    // The true argument makes the type-name lookup case-insensitive;
                    // CreateInstance returns null when no such type exists.
                    return aDLL.CreateInstance(className, true);
                }
            }

            return null;
        }
    }
}
