namespace BxDALInterfaces
{
    /// <summary>
    /// Marks a transaction that runs over the SBO DI API.
    /// </summary>
    public interface BxISBODITransaction : BxIDALTransaction
    {
    }
}
