namespace TaldaVo.Data
{
    /// <summary>
    /// Kind of rule that a measured value is judged by. The names match the validity type names
    /// stored in the database.
    /// </summary>
    public enum MeasurementValiditySpecification
    {
        Unknown,

        RangedValidity,

        MaxValidity,

        MinValidity,

        SingleValidity,

        FixedList,

        AnyValue
    }
}
