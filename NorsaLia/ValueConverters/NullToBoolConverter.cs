namespace NorsaLia.ValueConverters
{
    /// <summary>
    /// False for null, true for any other value.
    /// </summary>
    public class NullToBoolConverter : NullToObjectConverter<bool>
    {
        public NullToBoolConverter()
        {
            TrueObject = false;
            FalseObject = true;
        }
    }

    /// <summary>
    /// True when the value is there: shows what needs it.
    /// </summary>
    public class TrueNullToBoolConverter : NullToBoolConverter
    {
    }

    /// <summary>
    /// True when the value is null: shows what stands in for it.
    /// </summary>
    public class FalseNullToBoolConverter : NullToObjectConverter<bool>
    {
        public FalseNullToBoolConverter()
        {
            TrueObject = true;
            FalseObject = false;
        }
    }
}
