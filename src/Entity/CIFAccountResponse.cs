namespace MBaseAccess.Entity
{
    /// <summary>
    /// The result of an accepted CIFCreation.
    /// </summary>
    public class CIFAccountResponse
    {
    }
}
