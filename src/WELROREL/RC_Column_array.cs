/*
 * Defines a value-type record for one column: name, position, two widths and four offsets. It also
 * holds counts and diameters for the X, Y, second and axial bar groups, hoop data, Kaburi values
 * and a bln_Yose flag. No member checks or computes anything.
 */
using Microsoft.VisualBasic.CompilerServices;

namespace WELROREL
{
    [StandardModule]
    internal sealed class RC_Column_array
    {
        /// <summary>
        /// As a struct it is copied on assignment, so editing a copy taken from an array leaves the
        /// stored record unchanged. Strings start null, numbers zero.
        /// </summary>
        public struct RC_Column
        {
            public string strName;
            public string strPosition;
            public double dblWide_x;
            public double dblWide_y;
            public double dblOffSet_L;
            public double dblOffSet_R;
            public double dblOffSet_U;
            public double dblOffSet_B;
            public int intX_Number;
            public int intY_Number;
            public int intX_Number_Second;
            public int intY_Number_Second;
            public int intX_Number_Axial;
            public int intY_Number_Axial;
            public int intDiameter_X;
            public int intDiameter_Y;
            public int intDiameter_X_Second;
            public int intDiameter_Y_Second;
            public int intHoop_Diameter;
            public int intHoop_Pitch;
            public int intNakago_Number_x;
            public int intNakago_Number_y;
            public int intWidth_stop_Diameter;
            public string strSyukin_Kind;
            public string strHoop_Kind;
            public string strSubHoop_Kind;
            public double dblKaburi_L;
            public double dblKaburi_R;
            public double dblKaburi_Top;
            public double dblKaburi_Botom;
            public string strStrength_concrete;
            public bool bln_Yose;
        }
    }
}
