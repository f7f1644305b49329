/*
 * Converts between DI API yes/no values and bool; only tYES reads as true, any other value as
 * false.
 */
using SAPbobsCOM;

namespace BxDALforSBODIAPI
{
    public static class BxDALYesNo
    {
        public static bool FromSBOType(BoYesNoEnum yesno)
        {
            return (yesno == BoYesNoEnum.tYES);
        }

        public static BoYesNoEnum ToSBOType(bool yesno)
        {
            return yesno ? BoYesNoEnum.tYES : BoYesNoEnum.tNO;
        }
    }
}
