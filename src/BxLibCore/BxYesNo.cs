namespace BxLibCore
{
    /// <summary>
    /// The Y/N valid values.
    /// </summary>
    public class BxYesNo : BxValidValues
    {
        public BxYesNo()
        {
            Add("Y", "Yes");
            Add("N", "No");
        }
    }
}
