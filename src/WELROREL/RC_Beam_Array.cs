/*
 * Defines a value-type record for one beam: name, position and kind fields as strings, section
 * sizes and four Kaburi values as doubles, and bar counts, diameters and pitches as integers. It
 * holds no logic, so any checks on these values must be done where records are filled or read.
 */
using Microsoft.VisualBasic.CompilerServices;

namespace WELROREL
{
    /// <summary>
    /// StandardModule lets Visual Basic callers use the nested struct without qualifying the class.
    /// </summary>
    [StandardModule]
    internal sealed class RC_Beam_Array
    {
        public struct RC_Beam
        {
            public string strName;
            public string strPosition;
            public double dblWide;
            public double dblHight;
            public int intUR_Number;
            public int intUR_Diameter;
            public int intUR_Sub_Number;
            public int intUR_Sub_Diameter;
            public int intStar_wrap_Diameter;
            public int intStar_wrap_Pitch;
            public int intSub_Star_wrap_Number;
            public int intBR_Sub_Number;
            public int intBR_Sub_Diameter;
            public int intBR_Number;
            public int intBR_Diameter;
            public int intStomach;
            public int intStomach_Diameter;
            public int intWidth_stop_Diameter;
            public int intWidth_stop_Pitch;
            public string strSyukin_Kind;
            public string strStar_wrap_Kind;
            public string strHara_Kind;
            public string strHabatome_Kind;
            public string strFundation;
            public double dblKaburi_L;
            public double dblKaburi_R;
            public double dblKaburi_Top;
            public double dblKaburi_Botom;
            public string strStrength_concrete;
        }
    }
}
