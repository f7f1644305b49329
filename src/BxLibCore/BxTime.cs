namespace BxLibCore
{
    /// <summary>
    /// A time of day, held as its HHMM number: 14:35 is 1435.
    /// </summary>
    public class BxTime
    {
        private int myHHMM;

        public BxTime(int hhmm)
        {
            myHHMM = hhmm;
        }

        /// <summary>
        /// The value that a DI time field is given: the HHMM number.
        /// </summary>
        public int SBODBFormat
        {
            get { return myHHMM; }
        }
    }
}
