namespace TaldaVo.ConnectLink.Common.Hardware
{
    /// <summary>
    /// Plain data holder; every value, including the date, is kept as an unparsed string.
    /// </summary>
    public class DriverData
    {
        /// <summary>
        /// The name of the driver file.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The Driver file date.
        /// </summary>
        public string DriverDate { get; set; }

        /// <summary>
        /// The version of the driver.
        /// </summary>
        public string DriverVersion { get; set; }

        /// <summary>
        /// The website of the driver manufacturer.
        /// </summary>
        public string ManufacturerSite { get; set; }
    }
};
