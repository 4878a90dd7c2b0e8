namespace MBaseAccess
{
    /// <summary>
    /// How a field is laid out on the wire: A text, B binary, P packed decimal, S signed (zoned) text.
    /// </summary>
    public enum DataType
    {
        A,
        B,
        P,
        S
    }
}
