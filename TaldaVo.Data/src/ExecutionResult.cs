/*
 * Execution outcomes; Unknown is value zero and so the default.
 */
namespace TaldaVo.Data
{



    public enum ExecutionResult
    {
        Unknown,

        Passed,

        Failed
    }
}
