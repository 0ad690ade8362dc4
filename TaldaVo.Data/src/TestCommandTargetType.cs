/*
 * What a test command targets, from whole system to programmer.
 */
namespace TaldaVo.Data
{



    public enum TestCommandTargetType
    {
        Unknown,

        System,

        SystemDevice,

        DeviceUnderTest,

        Programmer
    }
}
