/*
 * Gives each language name an explicit integer value, so the enum converts to and from plain
 * numeric language codes by casting.
 */
using SAPbobsCOM;

namespace BxDALforSBODIAPI
{
    public enum SBODIVVLanguageEnum
    {
        /// <summary>
        /// Member order is not numeric order; each value is set explicitly.
        /// </summary>
        ln_Czech = 26,
        ln_English = 3,
        ln_English_Gb = 8,
        ln_German = 9,
        ln_Hungarian = 14,
        ln_French = 22,
        ln_Dutch = 16,
        ln_Portuguese_Br = 29,
        ln_Portuguese = 19,
        ln_Spanish_La = 25,
        ln_Italian = 13,
        ln_Russian = 24,
        ln_Japanese = 30,
        ln_TrdtnlChinese_Hk = 35,
        ln_Chinese = 15,
        ln_Polish = 5,
        ln_Hebrew = 1,
        ln_Turkish = 31,
        ln_Croatian = 3,
        ln_Slovenian = 3
    }
}
