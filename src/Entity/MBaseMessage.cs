namespace MBaseAccess.Entity
{
    /// <summary>
    /// A message to the host, described by its header.
    /// </summary>
    public class MBaseMessage
    {
        public MBaseMessageHeader Header { get; set; }
    }

    /// <summary>
    /// The lengths of the input and response areas that follow the 666-byte header.
    /// </summary>
    public class MBaseMessageHeader
    {
        public int InputLength { get; set; }
        public int ResponseLength { get; set; }
    }
}
