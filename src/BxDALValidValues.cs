/*
 * Converts both DI API valid-value collection kinds into a new BxValidValues, copying each
 * value/description pair in order.
 */
using BxLibCore;
using SAPbobsCOM;

namespace BxDALforSBODIAPI
{
    public static class BxDALValidValues
    {
        public static BxValidValues NewBxValidValues(SAPbobsCOM.ValidValues vv)
        {
            BxValidValues toReturn = new BxValidValues();
            foreach (ValidValue val in vv)
            {
                toReturn.Add(val.Value, val.Description);
            }

            return toReturn;
        }

        public static BxValidValues NewBxValidValues(SAPbobsCOM.ValidValuesMD vv)
        {
            BxValidValues toReturn = new BxValidValues();

            // Null yields an empty BxValidValues instead of an exception.
            if (vv != null)
            {
                for (int i = 0; i < vv.Count; i++)
                {
                    // Value and Description below read only the line selected here.
                    vv.SetCurrentLine(i);
                    toReturn.Add(vv.Value, vv.Description);
                }
            }
            return toReturn;
        }
    }
}
