namespace MBaseAccess.Entity
{
    /// <summary>
    /// The result of VerifyCitizenID when the host is reachable.
    /// </summary>
    public class VerifyCitizenIDResponse
    {
    }
}
