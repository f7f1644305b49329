namespace BxLibCore
{
    /// <summary>
    /// Custom field rows of a user table.
    /// </summary>
    public class BxUserTableCustomRowCollection
    {
    }
}
