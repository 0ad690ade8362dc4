namespace TaldaVo.Common
{
    /// <summary>
    /// Integer flags for values switched with Interlocked; GeneralUtilities.GetBoolFromGlobalInt
    /// turns them back into bool.
    /// </summary>
    public static class GlobalInt
    {
        public const int False = 0;
        public const int True = 1;
    }
}
