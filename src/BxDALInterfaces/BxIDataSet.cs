namespace BxDALInterfaces
{
    /// <summary>
    /// Marks a typed DataSet of the data model.
    /// </summary>
    public interface BxIDataSet
    {
    }
}
