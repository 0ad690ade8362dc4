using System;

namespace TaldaVo.Common.Exceptions
{
    /// <summary>
    /// 设备数据读取异常类
    /// 当从设备读取数据时发生问题时抛出此异常
    /// </summary>
    [Serializable]
    public class DeviceReadException : DeviceException
    {
        /// <summary>
        /// 构造函数 - 数据读取错误
        /// </summary>
        /// <param name="message">错误信息</param>
        /// <param name="innerException">内部异常</param>
        public DeviceReadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// 构造函数 - 完整参数
        /// </summary>
        /// <param name="taldaVoDeviceKey">TaldaVo设备密钥</param>
        /// <param name="deviceId">设备ID</param>
        /// <param name="message">错误信息</param>
        /// <param name="innerException">内部异常</param>
        public DeviceReadException(string taldaVoDeviceKey, string deviceId, string message, Exception innerException)
            : base(taldaVoDeviceKey, deviceId, message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, which the runtime calls when deserializing this exception.
        /// Without it, deserialization fails. This class adds no fields of its own, so nothing
        /// beyond the base call needs reading here.
        /// </summary>
        protected DeviceReadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
