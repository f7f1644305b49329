namespace BxDALInterfaces
{
    /// <summary>
    /// Marks a typed DataRow that the DAL can write.
    /// </summary>
    public interface BxIDataRow
    {
    }
}
