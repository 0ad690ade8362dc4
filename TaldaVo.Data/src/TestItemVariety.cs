/*
 * Test item kinds: suites and steps, each with startup and shutdown commands, plus programming
 * commands and measurements.
 */
namespace TaldaVo.Data
{



    public enum TestItemVariety
    {
        Unknown,

        TestSuite,

        ProgrammingCommand,

        SuiteStartupCommand,

        SuiteShutdownCommand,

        TestStep,

        StepStartupCommand,

        StepShutdownCommand,

        Measurement
    }
}
