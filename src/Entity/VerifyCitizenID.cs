namespace MBaseAccess.Entity
{
    /// <summary>
    /// The input of VerifyCitizenID.
    /// </summary>
    public class VerifyCitizenID
    {
    }
}
