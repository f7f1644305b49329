namespace BxLibCore
{
    /// <summary>
    /// Marks a typed DataTable that is a user table (@NAME) of the company database.
    /// </summary>
    public interface BxIUserTable
    {
    }
}
