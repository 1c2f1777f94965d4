/*
 * Builds a text command stream in the shared StringBuilder Working_Array.strWbuff, and
 * Write_TempTextData saves whatever the buffer holds as temp.txt. Element_Data_Set replays each
 * element of a loaded jwc_tenp_read, from index 1 on, at a new position and angle. The Make
 * methods emit single lines, points, circles, solids, texts and dimensions from raw coordinates,
 * and MakeSunpo builds its dimension from MakeLine, MakeDot and MakeSunpoText. Most Make methods,
 * and WriteLay and WriteGLay, keep caches in Working_Array so that a colour, line type, pen, font
 * or layer command is written only on change. The Del_ and Add_ helpers shrink or grow the element
 * arrays of a JwcData record.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WELROREL
{
    /// <summary>
    /// Marked as a Visual Basic standard module: the class is sealed and holds only static members,
    /// and VB callers can use its methods without naming the class.
    /// </summary>
    [StandardModule]
    internal sealed class MakeJwwObject
    {
        /// <summary>
        /// Appends the command text for each element held in Data. Each element is placed at (dbl_X
        /// + dblOffSetX, dbl_Y + dblOffSetY) and turned by dbl_Kakudo about (dbl_X, dbl_Y).
        /// Sections are written in a fixed order: lines, arcs, text, solids, points, dimensions. A
        /// nonzero intLineColor or intLineType replaces the element's own pen colour or line type
        /// in the lc and lt commands. The method returns true, and it neither reads nor updates the
        /// colour and line caches in Working_Array that the Make methods use.
        /// </summary>
        public static bool Element_Data_Set(jwc_tenp_read Data, double dbl_X, double dbl_Y, double dbl_Kakudo, double dblOffSetX = 0.0, double dblOffSetY = 0.0, int intLineType = 0, int intLineColor = 0)
        {
            // checked makes integer arithmetic and narrowing casts inside the block throw
            // OverflowException; the double coordinate arithmetic is not affected.
            checked
            {
                // strColor and strType remember the last colour and line type seen by this call.
                // They start empty, so the first line, arc, point or dimension always emits its lc
                // and lt commands. They also carry over from one section to the next, so a change
                // is judged against the previous element of any section that updates them.
                string strColor = "";
                string strType = "";
                // A line type above 2 is written once up front, before any element. When the first
                // element's type is seen, the per-element check below writes lt again with this
                // same override value.
                if (intLineType > 2)
                {
                    Working_Array.strWbuff.Append("lt");
                    Working_Array.strWbuff.Append(Conversions.ToString(intLineType));
                    Working_Array.strWbuff.Append("\r\n");
                }
                // These four coordinate variables are reused by every section. Lines and solids
                // use them for start and end points; arcs, text and points use only the first
                // pair, and text reuses the second pair for its vector.
                double dbl_SenSX;
                double dbl_SenSY;
                double dbl_SenEX;
                double dbl_SenEY;
                double dbl_EnkoKaku;
                int i;
                int intEnd;
                // data is a second name for Data, and the method only reads from it.
                jwc_tenp_read data = Data;
                // Loops run from 1 to UBound, so slot 0 of each element array is never written
                // out. When an array holds only slot 0, UBound is 0 and the loop body does not
                // run; the later sections guard the same case with an explicit UBound > 0 test.
                intEnd = Information.UBound(data.JwcTempData.SudtSen, 1);
                for (i = 1; i <= intEnd; i++)
                {
                    // Each end point is shifted by the insertion point plus the offset, then
                    // rotated about the insertion point alone. For example, a stored X of 10 with
                    // dbl_X = 100 and dblOffSetX = 5 becomes 115 before the rotation, so the
                    // offset turns along with the shape.
                    dbl_SenSX = ((data.JwcTempData.SudtSen[i].dblX1 + dbl_X) + dblOffSetX);
                    dbl_SenSY = ((data.JwcTempData.SudtSen[i].dblY1 + dbl_Y) + dblOffSetY);
                    dbl_SenEX = ((data.JwcTempData.SudtSen[i].dblX2 + dbl_X) + dblOffSetX);
                    dbl_SenEY = ((data.JwcTempData.SudtSen[i].dblY2 + dbl_Y) + dblOffSetY);
                    Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenSX, ref dbl_SenSY, dbl_Kakudo);
                    Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenEX, ref dbl_SenEY, dbl_Kakudo);
                    // A colour command is written only when the element's pen colour differs from
                    // the last one seen. The comparison uses the element's own colour even when an
                    // override is given. With intLineColor = 7 and element colours 3, 3, 5, the
                    // output therefore holds lc7 twice, once for each change.
                    if (Operators.CompareString(strColor, Conversions.ToString(data.JwcTempData.SudtSen[i].shtPenColor), false) != 0)
                    {
                        strColor = Conversions.ToString(data.JwcTempData.SudtSen[i].shtPenColor);
                        if (intLineColor == 0)
                        {
                            Working_Array.strWbuff.Append("lc");
                            Working_Array.strWbuff.Append(strColor);
                            Working_Array.strWbuff.Append("\r\n");
                        }
                        else
                        {
                            Working_Array.strWbuff.Append("lc");
                            Working_Array.strWbuff.Append(Conversions.ToString(intLineColor));
                            Working_Array.strWbuff.Append("\r\n");
                        }
                    }
                    // The line type follows the same change-only rule: the element's type decides
                    // when lt is written, and a nonzero intLineType decides what number it
                    // carries.
                    if (Operators.CompareString(strType, Conversions.ToString(data.JwcTempData.SudtSen[i].shtType), false) != 0)
                    {
                        strType = Conversions.ToString(data.JwcTempData.SudtSen[i].shtType);
                        if (intLineType == 0)
                        {
                            Working_Array.strWbuff.Append("lt");
                            Working_Array.strWbuff.Append(strType);
                            Working_Array.strWbuff.Append("\r\n");
                        }
                        else
                        {
                            Working_Array.strWbuff.Append("lt");
                            Working_Array.strWbuff.Append(Conversions.ToString(intLineType));
                            Working_Array.strWbuff.Append("\r\n");
                        }
                    }
                    // A segment is written as four space-separated numbers, start X and Y then end
                    // X and Y, with no leading command word.
                    Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSX));
                    Working_Array.strWbuff.Append(" ");
                    Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSY));
                    Working_Array.strWbuff.Append(" ");
                    Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenEX));
                    Working_Array.strWbuff.Append(" ");
                    Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenEY));
                    Working_Array.strWbuff.Append("\r\n");
                }
                // Arcs and circles: only the centre is moved and rotated. The rotation angle is
                // added to the stored tilt dblKatamuki, so a tilt of 15 with dbl_Kakudo 30 is
                // written as 45. The start and end angles are written as stored.
                if (Information.UBound(data.JwcTempData.SudtEnko, 1) > 0)
                {
                    intEnd = Information.UBound(data.JwcTempData.SudtEnko, 1);
                    for (i = 1; i <= intEnd; i++)
                    {
                        dbl_SenSX = ((data.JwcTempData.SudtEnko[i].dblX1 + dbl_X) + dblOffSetX);
                        dbl_SenSY = ((data.JwcTempData.SudtEnko[i].dblY1 + dbl_Y) + dblOffSetY);
                        dbl_EnkoKaku = data.JwcTempData.SudtEnko[i].dblKatamuki + dbl_Kakudo;
                        Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenSX, ref dbl_SenSY, dbl_Kakudo);
                        if (Operators.CompareString(strColor, Conversions.ToString(data.JwcTempData.SudtEnko[i].shtPenColor), false) != 0)
                        {
                            strColor = Conversions.ToString(data.JwcTempData.SudtEnko[i].shtPenColor);
                            if (intLineColor == 0)
                            {
                                Working_Array.strWbuff.Append("lc");
                                Working_Array.strWbuff.Append(strColor);
                                Working_Array.strWbuff.Append("\r\n");
                            }
                            else
                            {
                                Working_Array.strWbuff.Append("lc");
                                Working_Array.strWbuff.Append(Conversions.ToString(intLineColor));
                                Working_Array.strWbuff.Append("\r\n");
                            }
                        }
                        if (Operators.CompareString(strType, Conversions.ToString(data.JwcTempData.SudtEnko[i].shtType), false) != 0)
                        {
                            strType = Conversions.ToString(data.JwcTempData.SudtEnko[i].shtType);
                            if (intLineType == 0)
                            {
                                Working_Array.strWbuff.Append("lt");
                                Working_Array.strWbuff.Append(strType);
                                Working_Array.strWbuff.Append("\r\n");
                            }
                            else
                            {
                                Working_Array.strWbuff.Append("lt");
                                Working_Array.strWbuff.Append(Conversions.ToString(intLineType));
                                Working_Array.strWbuff.Append("\r\n");
                            }
                        }
                        Working_Array.strWbuff.Append("ci ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSX));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSY));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(data.JwcTempData.SudtEnko[i].dblHankei));
                        // A bytZenenFlag of 1 writes the short form, ci with centre and radius.
                        // Any other value appends the start angle, end angle, dblHenpei and the
                        // adjusted tilt, in that order.
                        if (data.JwcTempData.SudtEnko[i].bytZenenFlag == 1)
                        {
                            Working_Array.strWbuff.Append("\r\n");
                        }
                        else
                        {
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(data.JwcTempData.SudtEnko[i].dblS_kaku));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(data.JwcTempData.SudtEnko[i].dblE_kaku));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(data.JwcTempData.SudtEnko[i].dblHenpei));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_EnkoKaku));
                            Working_Array.strWbuff.Append("\r\n");
                        }
                    }
                }
                // Text records: the anchor point is shifted and rotated like the points in the
                // sections above.
                if (Information.UBound(data.JwcTempData.SudtMoji, 1) > 0)
                {
                    intEnd = Information.UBound(data.JwcTempData.SudtMoji, 1);
                    for (i = 1; i <= intEnd; i++)
                    {
                        dbl_SenSX = ((data.JwcTempData.SudtMoji[i].dblX1 + dbl_X) + dblOffSetX);
                        dbl_SenSY = ((data.JwcTempData.SudtMoji[i].dblY1 + dbl_Y) + dblOffSetY);
                        Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenSX, ref dbl_SenSY, dbl_Kakudo);
                        // A strType of "0" writes an explicit cn0 line with width, height, spacing
                        // and colour. Any other type writes cn followed directly by the type text,
                        // for example cn3.
                        if (Operators.CompareString(data.JwcTempData.SudtMoji[i].strType, "0", false) == 0)
                        {
                            Working_Array.strWbuff.Append("cn0 ");
                            Working_Array.strWbuff.Append(Conversions.ToString(data.JwcTempData.SudtMoji[i].dblWide));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(data.JwcTempData.SudtMoji[i].dblHight));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(data.JwcTempData.SudtMoji[i].dblKankaku));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString((int)data.JwcTempData.SudtMoji[i].shtColor));
                            Working_Array.strWbuff.Append("\r\n");
                        }
                        else
                        {
                            Working_Array.strWbuff.Append("cn");
                            Working_Array.strWbuff.Append(data.JwcTempData.SudtMoji[i].strType);
                            Working_Array.strWbuff.Append("\r\n");
                        }
                        // dbl_LX and dbl_LY form a direction vector, not a point, so they are
                        // rotated about the origin and never shifted by the insertion point or the
                        // offset.
                        dbl_SenEX = data.JwcTempData.SudtMoji[i].dbl_LX;
                        dbl_SenEY = data.JwcTempData.SudtMoji[i].dbl_LY;
                        Rotation.MojiRotation(0.0, 0.0, ref dbl_SenEX, ref dbl_SenEY, dbl_Kakudo);
                        // The cc line with the anchor code comes before the text line itself.
                        Working_Array.strWbuff.Append("cc");
                        Working_Array.strWbuff.Append(Conversions.ToString(data.JwcTempData.SudtMoji[i].intKiten));
                        Working_Array.strWbuff.Append("\r\n");
                        // strMojiZokusei serves as the command word of the text line, followed by
                        // position, vector and the string. Only an opening double quote is
                        // written; the text runs to the end of the line.
                        Working_Array.strWbuff.Append(data.JwcTempData.SudtMoji[i].strMojiZokusei);
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSX));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSY));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenEX));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenEY));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append('"');
                        Working_Array.strWbuff.Append(data.JwcTempData.SudtMoji[i].strString);
                        Working_Array.strWbuff.Append("\r\n");
                    }
                }
                // Solids: each one is preceded by an lc10 line carrying intPenColor. This line
                // leaves strColor unchanged, so the next point or dimension still compares against
                // the last colour seen by a line, arc or point.
                if (Information.UBound(data.JwcTempData.SudtSolid, 1) > 0)
                {
                    intEnd = Information.UBound(data.JwcTempData.SudtSolid, 1);
                    for (i = 1; i <= intEnd; i++)
                    {
                        Working_Array.strWbuff.Append("lc10 " + Conversions.ToString(data.JwcTempData.SudtSolid[i].intPenColor) + "\r\n");
                        string strSolidType;
                        // sl2, sl3 and sl4 differ only in how many corner points (two, three or
                        // four) are shifted, rotated and written after the common word sl.
                        if (Operators.CompareString(strSolidType = data.JwcTempData.SudtSolid[i].strSolidType, "sl2", false) == 0)
                        {
                            dbl_SenSX = ((data.JwcTempData.SudtSolid[i].dblX1 + dbl_X) + dblOffSetX);
                            dbl_SenSY = ((data.JwcTempData.SudtSolid[i].dblY1 + dbl_Y) + dblOffSetY);
                            dbl_SenEX = ((data.JwcTempData.SudtSolid[i].dblX2 + dbl_X) + dblOffSetX);
                            dbl_SenEY = ((data.JwcTempData.SudtSolid[i].dblY2 + dbl_Y) + dblOffSetY);
                            Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenSX, ref dbl_SenSY, dbl_Kakudo);
                            Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenEX, ref dbl_SenEY, dbl_Kakudo);
                            Working_Array.strWbuff.Append("sl ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSX));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSY));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenEX));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenEY));
                            Working_Array.strWbuff.Append("\r\n");
                        }
                        else if (Operators.CompareString(strSolidType, "sl3", false) == 0)
                        {
                            dbl_SenSX = ((data.JwcTempData.SudtSolid[i].dblX1 + dbl_X) + dblOffSetX);
                            dbl_SenSY = ((data.JwcTempData.SudtSolid[i].dblY1 + dbl_Y) + dblOffSetY);
                            dbl_SenEX = ((data.JwcTempData.SudtSolid[i].dblX2 + dbl_X) + dblOffSetX);
                            dbl_SenEY = ((data.JwcTempData.SudtSolid[i].dblY2 + dbl_Y) + dblOffSetY);
                            double dbl_SenX3 = ((data.JwcTempData.SudtSolid[i].dblX3 + dbl_X) + dblOffSetX);
                            double dbl_SenY3 = ((data.JwcTempData.SudtSolid[i].dblY3 + dbl_Y) + dblOffSetY);
                            Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenSX, ref dbl_SenSY, dbl_Kakudo);
                            Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenEX, ref dbl_SenEY, dbl_Kakudo);
                            Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenX3, ref dbl_SenY3, dbl_Kakudo);
                            Working_Array.strWbuff.Append("sl ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSX));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSY));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenEX));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenEY));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenX3));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenY3));
                            Working_Array.strWbuff.Append("\r\n");
                        }
                        else if (Operators.CompareString(strSolidType, "sl4", false) == 0)
                        {
                            dbl_SenSX = ((data.JwcTempData.SudtSolid[i].dblX1 + dbl_X) + dblOffSetX);
                            dbl_SenSY = ((data.JwcTempData.SudtSolid[i].dblY1 + dbl_Y) + dblOffSetY);
                            dbl_SenEX = ((data.JwcTempData.SudtSolid[i].dblX2 + dbl_X) + dblOffSetX);
                            dbl_SenEY = ((data.JwcTempData.SudtSolid[i].dblY2 + dbl_Y) + dblOffSetY);
                            double dbl_SenX3 = ((data.JwcTempData.SudtSolid[i].dblX3 + dbl_X) + dblOffSetX);
                            double dbl_SenY3 = ((data.JwcTempData.SudtSolid[i].dblY3 + dbl_Y) + dblOffSetY);
                            double dbl_SenX4 = ((data.JwcTempData.SudtSolid[i].dblX4 + dbl_X) + dblOffSetX);
                            double dbl_SenY4 = ((data.JwcTempData.SudtSolid[i].dblY4 + dbl_Y) + dblOffSetY);
                            Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenSX, ref dbl_SenSY, dbl_Kakudo);
                            Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenEX, ref dbl_SenEY, dbl_Kakudo);
                            Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenX3, ref dbl_SenY3, dbl_Kakudo);
                            Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenX4, ref dbl_SenY4, dbl_Kakudo);
                            Working_Array.strWbuff.Append("sl ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSX));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSY));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenEX));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenEY));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenX3));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenY3));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenX4));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenY4));
                            Working_Array.strWbuff.Append("\r\n");
                        }
                        else
                        {
                            // In this branch only the first point is moved, and the rotation is
                            // added to the angle held in X3. The other values are written as
                            // stored; the stored data itself is left unchanged.
                            dbl_SenSX = (data.JwcTempData.SudtSolid[i].dblX1 + dbl_X) + dblOffSetX;
                            dbl_SenSY = (data.JwcTempData.SudtSolid[i].dblY1 + dbl_Y) + dblOffSetY;
                            dbl_SenEX = data.JwcTempData.SudtSolid[i].dblX2;
                            dbl_SenEY = data.JwcTempData.SudtSolid[i].dblY2;
                            double dbl_SenX3 = data.JwcTempData.SudtSolid[i].dblX3;
                            double dbl_SenY3 = data.JwcTempData.SudtSolid[i].dblY3;
                            double dbl_SenX4 = data.JwcTempData.SudtSolid[i].dblX4;
                            double dbl_SenY4 = data.JwcTempData.SudtSolid[i].dblY4;
                            Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenSX, ref dbl_SenSY, dbl_Kakudo);
                            // Adds dbl_Kakudo, converted to radians, to the X3 written. For
                            // example, 90 degrees adds about 1.5708.
                            dbl_SenX3 = dbl_SenX3 + dbl_Kakudo * 3.141592653589793 / 180.0;
                            // Here the stored solid type becomes the command word, whereas all
                            // three branches above write sl.
                            Working_Array.strWbuff.Append(data.JwcTempData.SudtSolid[i].strSolidType);
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSX));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSY));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenEX));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenEY));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenX3));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenY3));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenX4));
                            Working_Array.strWbuff.Append(" ");
                            Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenY4));
                            Working_Array.strWbuff.Append("\r\n");
                        }
                    }
                }
                // Points: the colour check works as in the line sections, but a pn line with the
                // point's own pen colour follows every point, whatever intLineColor is.
                if (Information.UBound(data.JwcTempData.Sudtten, 1) > 0)
                {
                    intEnd = Information.UBound(data.JwcTempData.Sudtten, 1);
                    for (i = 1; i <= intEnd; i++)
                    {
                        dbl_SenSX = ((data.JwcTempData.Sudtten[i].dblX1 + dbl_X) + dblOffSetX);
                        dbl_SenSY = ((data.JwcTempData.Sudtten[i].dblY1 + dbl_Y) + dblOffSetY);
                        Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenSX, ref dbl_SenSY, dbl_Kakudo);
                        if (Operators.CompareString(strColor, Conversions.ToString(data.JwcTempData.Sudtten[i].shtPenColor), false) != 0)
                        {
                            strColor = Conversions.ToString(data.JwcTempData.Sudtten[i].shtPenColor);
                            if (intLineColor == 0)
                            {
                                Working_Array.strWbuff.Append("lc");
                                Working_Array.strWbuff.Append(strColor);
                                Working_Array.strWbuff.Append("\r\n");
                            }
                            else
                            {
                                Working_Array.strWbuff.Append("lc");
                                Working_Array.strWbuff.Append(Conversions.ToString(intLineColor));
                                Working_Array.strWbuff.Append("\r\n");
                            }
                        }
                        Working_Array.strWbuff.Append("pn");
                        Working_Array.strWbuff.Append(Conversions.ToString(data.JwcTempData.Sudtten[i].shtPenColor));
                        Working_Array.strWbuff.Append("\r\n");
                        // Only the attribute z3 is copied out, on its own line before the pt
                        // command; any other strZukeiZokusei value is dropped.
                        if (Operators.CompareString(data.JwcTempData.Sudtten[i].strZukeiZokusei, "z3", false) == 0)
                        {
                            Working_Array.strWbuff.Append(data.JwcTempData.Sudtten[i].strZukeiZokusei);
                            Working_Array.strWbuff.Append("\r\n");
                        }
                        Working_Array.strWbuff.Append("pt ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSX));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSY));
                        Working_Array.strWbuff.Append("\r\n");
                    }
                }
                // Dimensions: each record has a line part and a text part, and a line holding only
                // # ends it.
                if (Information.UBound(data.JwcTempData.SudtSunpou, 1) > 0)
                {
                    intEnd = Information.UBound(data.JwcTempData.SudtSunpou, 1);
                    for (i = 1; i <= intEnd; i++)
                    {
                        dbl_SenSX = ((data.JwcTempData.SudtSunpou[i].SudtSen.dblX1 + dbl_X) + dblOffSetX);
                        dbl_SenSY = ((data.JwcTempData.SudtSunpou[i].SudtSen.dblY1 + dbl_Y) + dblOffSetY);
                        dbl_SenEX = ((data.JwcTempData.SudtSunpou[i].SudtSen.dblX2 + dbl_X) + dblOffSetX);
                        dbl_SenEY = ((data.JwcTempData.SudtSunpou[i].SudtSen.dblY2 + dbl_Y) + dblOffSetY);
                        Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenSX, ref dbl_SenSY, dbl_Kakudo);
                        Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenEX, ref dbl_SenEY, dbl_Kakudo);
                        if (Operators.CompareString(strColor, Conversions.ToString(data.JwcTempData.SudtSunpou[i].SudtSen.shtPenColor), false) != 0)
                        {
                            strColor = Conversions.ToString(data.JwcTempData.SudtSunpou[i].SudtSen.shtPenColor);
                            if (intLineColor == 0)
                            {
                                Working_Array.strWbuff.Append("lc");
                                Working_Array.strWbuff.Append(strColor);
                                Working_Array.strWbuff.Append("\r\n");
                            }
                            else
                            {
                                Working_Array.strWbuff.Append("lc");
                                Working_Array.strWbuff.Append(Conversions.ToString(intLineColor));
                                Working_Array.strWbuff.Append("\r\n");
                            }
                        }
                        if (Operators.CompareString(strType, Conversions.ToString(data.JwcTempData.SudtSunpou[i].SudtSen.shtType), false) != 0)
                        {
                            strType = Conversions.ToString(data.JwcTempData.SudtSunpou[i].SudtSen.shtType);
                            if (intLineType == 0)
                            {
                                Working_Array.strWbuff.Append("lt");
                                Working_Array.strWbuff.Append(strType);
                                Working_Array.strWbuff.Append("\r\n");
                            }
                            else
                            {
                                Working_Array.strWbuff.Append("lt");
                                Working_Array.strWbuff.Append(Conversions.ToString(intLineType));
                                Working_Array.strWbuff.Append("\r\n");
                            }
                        }
                        // msg stands on its own line ahead of the four coordinates of the
                        // dimension line.
                        Working_Array.strWbuff.Append("msg");
                        Working_Array.strWbuff.Append("\r\n");
                        Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSX));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSY));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenEX));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenEY));
                        Working_Array.strWbuff.Append("\r\n");
                        // The dimension text's anchor is shifted and rotated. Its dbl_LX and
                        // dbl_LY are written as stored, whereas the text section above rotates its
                        // vector.
                        dbl_SenSX = ((data.JwcTempData.SudtSunpou[i].SudtMoji.dblX1 + dbl_X) + dblOffSetX);
                        dbl_SenSY = ((data.JwcTempData.SudtSunpou[i].SudtMoji.dblY1 + dbl_Y) + dblOffSetY);
                        Rotation.MojiRotation(dbl_X, dbl_Y, ref dbl_SenSX, ref dbl_SenSY, dbl_Kakudo);
                        // SudtMoji.strType serves as the command word for the dimension text.
                        Working_Array.strWbuff.Append(data.JwcTempData.SudtSunpou[i].SudtMoji.strType);
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSX));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dbl_SenSY));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(data.JwcTempData.SudtSunpou[i].SudtMoji.dbl_LX));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(data.JwcTempData.SudtSunpou[i].SudtMoji.dbl_LY));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append('"');
                        Working_Array.strWbuff.Append(data.JwcTempData.SudtSunpou[i].SudtMoji.strString);
                        Working_Array.strWbuff.Append("\r\n");
                        // # closes the dimension record.
                        Working_Array.strWbuff.Append("#");
                        Working_Array.strWbuff.Append("\r\n");
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Writes one filled polygon from flat coordinate pairs in dblPoints (x0, y0, x1, y1, ...).
        /// SolidType "2", "3" or "4" selects how many pairs follow sl; any other value writes
        /// nothing beyond the colour and line type commands. The flip and rotation steps change the
        /// array in place, so the caller sees the transformed values afterwards. The boxed result
        /// is always true.
        /// </summary>
        public static object MakeSolid(string SolidType, double dblKitenX, double dblKitenY, double[] dblPoints, int intColorNo = 1, int intLineNo = 1, double dblKakudo = 0.0, int intMode = 0)
        {
            checked
            {
                // lc is written only for a colour number of 1 or more that differs from the cached
                // Working_Array.udtColorNo, and the cache is then updated. A value of 0 or less
                // leaves the current colour as it is. lt and udtLineNo follow the same rule below.
                if (intColorNo >= 1 && intColorNo != Working_Array.udtColorNo)
                {
                    Working_Array.strWbuff.Append("lc");
                    Working_Array.strWbuff.Append(Conversions.ToString(intColorNo));
                    Working_Array.strWbuff.Append("\r\n");
                    Working_Array.udtColorNo = intColorNo;
                }
                if (intLineNo >= 1 && intLineNo != Working_Array.udtLineNo)
                {
                    Working_Array.strWbuff.Append("lt");
                    Working_Array.strWbuff.Append(Conversions.ToString(intLineNo));
                    Working_Array.strWbuff.Append("\r\n");
                    Working_Array.udtLineNo = intLineNo;
                }
                int i;
                int intEnd;
                // intMode 1 passes each pair to Hanten.HantenModel with "X", and intMode 2 with
                // "Y", around (dblKitenX, dblKitenY); any other value skips this step. It runs
                // before the rotation, so the two are applied in that order.
                switch (intMode)
                {
                    case 1:
                        // A bound of Count - 2 with step 2 visits the X index of every full pair:
                        // for 8 values, i takes 0, 2, 4 and 6. With an odd count the last lone
                        // value is skipped.
                        intEnd = dblPoints.Count<double>() - 2;
                        for (i = 0; i <= intEnd; i += 2)
                        {
                            Hanten.HantenModel(dblKitenX, dblKitenY, ref dblPoints[i], ref dblPoints[i + 1], "X");
                        }
                        break;
                    case 2:
                        intEnd = dblPoints.Count<double>() - 2;
                        for (i = 0; i <= intEnd; i += 2)
                        {
                            Hanten.HantenModel(dblKitenX, dblKitenY, ref dblPoints[i], ref dblPoints[i + 1], "Y");
                        }
                        break;
                }
                // A zero angle skips the rotation pass entirely.
                if (dblKakudo != 0.0)
                {
                    intEnd = dblPoints.Count<double>() - 2;
                    for (i = 0; i <= intEnd; i += 2)
                    {
                        Rotation.MojiRotation(dblKitenX, dblKitenY, ref dblPoints[i], ref dblPoints[i + 1], dblKakudo);
                    }
                }
                string strSolidType;
                // Types 2, 3 and 4 need at least 4, 6 and 8 values; with fewer, the indexing below
                // throws IndexOutOfRangeException.
                if (Operators.CompareString(strSolidType = SolidType, "2", false) == 0 || Operators.CompareString(strSolidType, "3", false) == 0 || Operators.CompareString(strSolidType, "4", false) == 0)
                {
                    Working_Array.strWbuff.Append("sl ");
                    Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[0]));
                    Working_Array.strWbuff.Append(" ");
                    Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[1]));
                    Working_Array.strWbuff.Append(" ");
                    Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[2]));
                    Working_Array.strWbuff.Append(" ");
                    Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[3]));
                    string strSolidType2;
                    if (Operators.CompareString(strSolidType2 = SolidType, "2", false) == 0)
                    {
                        Working_Array.strWbuff.Append("\r\n");
                    }
                    else if (Operators.CompareString(strSolidType2, "3", false) == 0)
                    {
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[4]));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[5]));
                        Working_Array.strWbuff.Append("\r\n");
                    }
                    else if (Operators.CompareString(strSolidType2, "4", false) == 0)
                    {
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[4]));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[5]));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[6]));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[7]));
                        Working_Array.strWbuff.Append("\r\n");
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Writes one round solid record: SolidType as the command word, the first pair of
        /// dblPoints as the centre, then radius, dblHenpei, start angle, dblEnkoAngle and dblFlag
        /// (100 unless given). Colour, line type, flip and rotation are handled as in MakeSolid.
        /// Only dblPoints[0] and [1] are written, so extra pairs are transformed in place but never
        /// emitted. The angles are written as passed and are not adjusted for dblKakudo or the
        /// flip.
        /// </summary>
        public static object MakeEnSolid(string SolidType, double dblKitenX, double dblKitenY, double dblHankei, double[] dblPoints, double dblHenpei = 0.0, double dblStartAngle = 0.0, double dblEnkoAngle = 0.0, double dblFlag = 100.0, int intColorNo = 1, int intLineNo = 1, double dblKakudo = 0.0, int intMode = 0)
        {
            checked
            {
                if (intColorNo >= 1 && intColorNo != Working_Array.udtColorNo)
                {
                    Working_Array.strWbuff.Append("lc");
                    Working_Array.strWbuff.Append(Conversions.ToString(intColorNo));
                    Working_Array.strWbuff.Append("\r\n");
                    Working_Array.udtColorNo = intColorNo;
                }
                if (intLineNo >= 1 && intLineNo != Working_Array.udtLineNo)
                {
                    Working_Array.strWbuff.Append("lt");
                    Working_Array.strWbuff.Append(Conversions.ToString(intLineNo));
                    Working_Array.strWbuff.Append("\r\n");
                    Working_Array.udtLineNo = intLineNo;
                }
                int i;
                int intEnd;
                switch (intMode)
                {
                    case 1:
                        intEnd = dblPoints.Count<double>() - 2;
                        for (i = 0; i <= intEnd; i += 2)
                        {
                            Hanten.HantenModel(dblKitenX, dblKitenY, ref dblPoints[i], ref dblPoints[i + 1], "X");
                        }
                        break;
                    case 2:
                        intEnd = dblPoints.Count<double>() - 2;
                        for (i = 0; i <= intEnd; i += 2)
                        {
                            Hanten.HantenModel(dblKitenX, dblKitenY, ref dblPoints[i], ref dblPoints[i + 1], "Y");
                        }
                        break;
                }
                if (dblKakudo != 0.0)
                {
                    intEnd = dblPoints.Count<double>() - 2;
                    for (i = 0; i <= intEnd; i += 2)
                    {
                        Rotation.MojiRotation(dblKitenX, dblKitenY, ref dblPoints[i], ref dblPoints[i + 1], dblKakudo);
                    }
                }
                Working_Array.strWbuff.Append(SolidType);
                Working_Array.strWbuff.Append(" ");
                Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[0]));
                Working_Array.strWbuff.Append(" ");
                Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[1]));
                Working_Array.strWbuff.Append(" ");
                Working_Array.strWbuff.Append(Conversions.ToString(dblHankei));
                Working_Array.strWbuff.Append(" ");
                Working_Array.strWbuff.Append(Conversions.ToString(dblHenpei));
                Working_Array.strWbuff.Append(" ");
                Working_Array.strWbuff.Append(Conversions.ToString(dblStartAngle));
                Working_Array.strWbuff.Append(" ");
                Working_Array.strWbuff.Append(Conversions.ToString(dblEnkoAngle));
                Working_Array.strWbuff.Append(" ");
                Working_Array.strWbuff.Append(Conversions.ToString(dblFlag));
                Working_Array.strWbuff.Append("\r\n");
                return true;
            }
        }

        /// <summary>
        /// Writes one ci record for each coordinate pair in dblPoints, all with the same radius.
        /// Colour, line type, flip and rotation follow the same rules as MakeSolid, and dblPoints
        /// is changed in place. When both angles are zero the short form is written; otherwise the
        /// long form is used.
        /// </summary>
        public static object MakeCircle(double dblKitenX, double dblKitenY, double[] dblPoints, double dblHankei, double dblStartAngle = 0.0, double dblEndAngle = 0.0, double dblHenpei = 0.0, double dblZikuAngel = 0.0, int intColorNo = 1, int intLineNo = 1, double dblKakudo = 0.0, int intMode = 0)
        {
            checked
            {
                if (intColorNo >= 1 && intColorNo != Working_Array.udtColorNo)
                {
                    Working_Array.strWbuff.Append("lc");
                    Working_Array.strWbuff.Append(Conversions.ToString(intColorNo));
                    Working_Array.strWbuff.Append("\r\n");
                    Working_Array.udtColorNo = intColorNo;
                }
                if (intLineNo >= 1 && intLineNo != Working_Array.udtLineNo)
                {
                    Working_Array.strWbuff.Append("lt");
                    Working_Array.strWbuff.Append(Conversions.ToString(intLineNo));
                    Working_Array.strWbuff.Append("\r\n");
                    Working_Array.udtLineNo = intLineNo;
                }
                int i;
                int intEnd;
                switch (intMode)
                {
                    case 1:
                        intEnd = dblPoints.Count<double>() - 2;
                        for (i = 0; i <= intEnd; i += 2)
                        {
                            Hanten.HantenModel(dblKitenX, dblKitenY, ref dblPoints[i], ref dblPoints[i + 1], "X");
                        }
                        Hanten.HantenAngle(dblStartAngle, dblEndAngle, "X");
                        break;
                    case 2:
                        intEnd = dblPoints.Count<double>() - 2;
                        for (i = 0; i <= intEnd; i += 2)
                        {
                            Hanten.HantenModel(dblKitenX, dblKitenY, ref dblPoints[i], ref dblPoints[i + 1], "Y");
                        }
                        Hanten.HantenAngle(dblStartAngle, dblEndAngle, "Y");
                        break;
                }
                if (dblKakudo != 0.0)
                {
                    intEnd = dblPoints.Count<double>() - 2;
                    for (i = 0; i <= intEnd; i += 2)
                    {
                        Rotation.MojiRotation(dblKitenX, dblKitenY, ref dblPoints[i], ref dblPoints[i + 1], dblKakudo);
                    }
                }
                // A bound of Count - 1 with step 2 makes k visit every X index: for 4 values, k is
                // 0 and then 2. The array must hold an even number of values, because with an odd
                // count dblPoints[k + 1] reads past the end on the last pass.
                intEnd = dblPoints.Count<double>() - 1;
                int k;
                for (k = 0; k <= intEnd; k += 2)
                {
                    // Both angles zero means a full circle, written as centre and radius only.
                    // Otherwise start, end, dblHenpei and the axis angle are appended, with
                    // dblKakudo added to dblZikuAngel so the axis turns with the points; 30 plus
                    // 90, for example, is written as 120. The & evaluates both tests but gives the
                    // same result as &&.
                    if (dblStartAngle == 0.0 & dblEndAngle == 0.0)
                    {
                        Working_Array.strWbuff.Append("ci ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[k]));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[k + 1]));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblHankei));
                        Working_Array.strWbuff.Append("\r\n");
                    }
                    else
                    {
                        Working_Array.strWbuff.Append("ci ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[k]));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[k + 1]));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblHankei));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblStartAngle));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblEndAngle));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblHenpei));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblZikuAngel + dblKakudo));
                        Working_Array.strWbuff.Append("\r\n");
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Writes one pt record for each coordinate pair. The pen command pn has its own cache,
        /// Working_Array.udtDotNo, kept apart from the line colour cache, so a change in line
        /// colour does not force a new pn and a new pn leaves the line colour as it is. Flip and
        /// rotation follow MakeSolid and change dblPoints in place.
        /// </summary>
        public static bool MakeDot(double dblKitenX, double dblKitenY, double[] dblPoints, int intColorNo, int intMarkerCode, double dblKakudo = 0.0, double dblBairitsu = 1.0, double dblMarkerKakudo = 0.0, int intMode = 0)
        {
            checked
            {
                if (intColorNo >= 1 && intColorNo != Working_Array.udtDotNo)
                {
                    Working_Array.strWbuff.Append("pn");
                    Working_Array.strWbuff.Append(Conversions.ToString(intColorNo));
                    Working_Array.strWbuff.Append("\r\n");
                    Working_Array.udtDotNo = intColorNo;
                }
                int i;
                int intEnd;
                switch (intMode)
                {
                    case 1:
                        intEnd = dblPoints.Count<double>() - 2;
                        for (i = 0; i <= intEnd; i += 2)
                        {
                            Hanten.HantenModel(dblKitenX, dblKitenY, ref dblPoints[i], ref dblPoints[i + 1], "X");
                        }
                        break;
                    case 2:
                        intEnd = dblPoints.Count<double>() - 2;
                        for (i = 0; i <= intEnd; i += 2)
                        {
                            Hanten.HantenModel(dblKitenX, dblKitenY, ref dblPoints[i], ref dblPoints[i + 1], "Y");
                        }
                        break;
                }
                if (dblKakudo != 0.0)
                {
                    intEnd = dblPoints.Count<double>() - 2;
                    for (i = 0; i <= intEnd; i += 2)
                    {
                        Rotation.MojiRotation(dblKitenX, dblKitenY, ref dblPoints[i], ref dblPoints[i + 1], dblKakudo);
                    }
                }
                intEnd = dblPoints.Count<double>() - 1;
                int k;
                for (k = 0; k <= intEnd; k += 2)
                {
                    // A scale dblBairitsu of exactly 0 writes only the position. Any other value,
                    // the default 1.0 included, adds the scale, the marker angle plus dblKakudo,
                    // and intMarkerCode after the position.
                    if (dblBairitsu == 0.0)
                    {
                        Working_Array.strWbuff.Append("pt ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[k]));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[k + 1]));
                        Working_Array.strWbuff.Append("\r\n");
                    }
                    else
                    {
                        Working_Array.strWbuff.Append("pt ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[k]));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[k + 1]));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblBairitsu));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(dblMarkerKakudo + dblKakudo));
                        Working_Array.strWbuff.Append(" ");
                        Working_Array.strWbuff.Append(Conversions.ToString(intMarkerCode));
                        Working_Array.strWbuff.Append("\r\n");
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Writes a polyline from dblPoints as separate segments, one line of four numbers each,
        /// after the usual change-only lc and lt commands. dblPoints is changed in place by the
        /// flip and rotation passes.
        /// </summary>
        public static bool MakeLine(double dblKitenX, double dblKitenY, double[] dblPoints, int intColorNo, int intLineNo, double dblKakudo = 0.0, int intMode = 0)
        {
            checked
            {
                if (intColorNo >= 1 && intColorNo != Working_Array.udtColorNo)
                {
                    Working_Array.strWbuff.Append("lc");
                    Working_Array.strWbuff.Append(Conversions.ToString(intColorNo));
                    Working_Array.strWbuff.Append("\r\n");
                    Working_Array.udtColorNo = intColorNo;
                }
                if (intLineNo >= 1 && intLineNo != Working_Array.udtLineNo)
                {
                    Working_Array.strWbuff.Append("lt");
                    Working_Array.strWbuff.Append(Conversions.ToString(intLineNo));
                    Working_Array.strWbuff.Append("\r\n");
                    Working_Array.udtLineNo = intLineNo;
                }
                // The counters are long and are cast to int for indexing; in the checked block
                // such a cast throws only if the value lies outside the int range.
                long lngLoop;
                long lngEnd;
                switch (intMode)
                {
                    case 1:
                        lngEnd = dblPoints.Count<double>() - 2;
                        for (lngLoop = 0L; lngLoop <= lngEnd; lngLoop += 2)
                        {
                            Hanten.HantenModel(dblKitenX, dblKitenY, ref dblPoints[(int)lngLoop], ref dblPoints[(int)(lngLoop + 1)], "X");
                        }
                        break;
                    case 2:
                        lngEnd = dblPoints.Count<double>() - 2;
                        for (lngLoop = 0L; lngLoop <= lngEnd; lngLoop += 2)
                        {
                            Hanten.HantenModel(dblKitenX, dblKitenY, ref dblPoints[(int)lngLoop], ref dblPoints[(int)(lngLoop + 1)], "Y");
                        }
                        break;
                }
                if (dblKakudo != 0.0)
                {
                    lngEnd = dblPoints.Count<double>() - 2;
                    for (lngLoop = 0L; lngLoop <= lngEnd; lngLoop += 2)
                    {
                        Rotation.MojiRotation(dblKitenX, dblKitenY, ref dblPoints[(int)lngLoop], ref dblPoints[(int)(lngLoop + 1)], dblKakudo);
                    }
                }
                // A bound of Count - 4 stops at the last pair that still has a successor, and each
                // pass joins one pair to the next. With 6 values (3 points), lngLoop is 0 and then
                // 2, giving the segments P0-P1 and P1-P2. Fewer than 4 values write nothing.
                lngEnd = dblPoints.Count<double>() - 4;
                for (lngLoop = 0L; lngLoop <= lngEnd; lngLoop += 2)
                {
                    Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[(int)lngLoop]));
                    Working_Array.strWbuff.Append(" ");
                    Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[(int)(lngLoop + 1)]));
                    Working_Array.strWbuff.Append(" ");
                    Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[(int)(lngLoop + 2)]));
                    Working_Array.strWbuff.Append(" ");
                    Working_Array.strWbuff.Append(Conversions.ToString(dblPoints[(int)(lngLoop + 3)]));
                    Working_Array.strWbuff.Append("\r\n");
                }
                return true;
            }
        }

        /// <summary>
        /// Writes one text record: cc with the anchor code, cn with the font type, then ch with
        /// position, direction vector and text. The vector's length is the text width that
        /// StringLenth.Moji_Wide returns from the header entries for the chosen type. This method
        /// writes no colour command and returns false, unlike the other Make methods.
        /// </summary>
        public static bool MakeText(double dblkitenX, double dblKitenY, double dblXp, double dblYp, double dblKakudo, string strText, double dblMojiType, int intKiten, int intMode = 0)
        {
            bool bln;
            checked
            {
                Working_Array.strWbuff.Append("cc");
                Working_Array.strWbuff.Append(Conversions.ToString(intKiten));
                Working_Array.strWbuff.Append("\r\n");
                // dblMojiType is rounded to pick the header entries, so 2.6 selects index 3; the
                // rounded value has to be a valid index into both strHcw and strHcd.
                double dblMojiWide = StringLenth.Moji_Wide(strText, Working_Array.CL.JwcTempData.SudtHeader.strHcw[(int)Math.Round(dblMojiType)], Working_Array.CL.JwcTempData.SudtHeader.strHcd[(int)Math.Round(dblMojiType)]);
                // The vector points along dblKakudo, taken in degrees, and its length is the text
                // width. A width of 10 at 90 degrees gives about (6E-17, 10), because the cosine
                // of 90 degrees is not exactly 0 in floating point.
                double[] dblVector = new double[]
                {
                    dblMojiWide * Math.Cos(dblKakudo * 3.141592653589793 / 180.0),
                    dblMojiWide * Math.Sin(dblKakudo * 3.141592653589793 / 180.0)
                };
                // intMode 1 flips the anchor with "X" and reverses the vector. intMode 2 flips
                // with "Y" and swaps the anchor codes within the pairs 0 and 2, 3 and 5, and 6 and
                // 8; codes 1, 4, 7 and any others stay as they are.
                switch (intMode)
                {
                    case 1:
                        Hanten.HantenModel(dblkitenX, dblKitenY, ref dblXp, ref dblYp, "X");
                        dblVector[0] = -dblVector[0];
                        dblVector[1] = -dblVector[1];
                        break;
                    case 2:
                        Hanten.HantenModel(dblkitenX, dblKitenY, ref dblXp, ref dblYp, "Y");
                        switch (intKiten)
                        {
                            case 0:
                                intKiten = 2;
                                break;
                            case 3:
                                intKiten = 5;
                                break;
                            case 6:
                                intKiten = 8;
                                break;
                            case 2:
                                intKiten = 0;
                                break;
                            case 5:
                                intKiten = 3;
                                break;
                            case 8:
                                intKiten = 6;
                                break;
                        }
                        break;
                }
                // The anchor is rotated about the base point only for a nonzero angle; the vector
                // already carries the angle from the calculation above.
                if (dblKakudo != 0.0)
                {
                    Rotation.MojiRotation(dblkitenX, dblKitenY, ref dblXp, ref dblYp, dblKakudo);
                }
                Working_Array.strWbuff.Append("cn");
                // dblMojiType is written through its string form, so 3.0 appears as 3.
                Working_Array.strWbuff.Append(Conversions.ToString(dblMojiType));
                Working_Array.strWbuff.Append("\r\n");
                Working_Array.strWbuff.Append("ch ");
                Working_Array.strWbuff.Append(Conversions.ToString(dblXp));
                Working_Array.strWbuff.Append(" ");
                Working_Array.strWbuff.Append(Conversions.ToString(dblYp));
                Working_Array.strWbuff.Append(" ");
                Working_Array.strWbuff.Append(Conversions.ToString(dblVector[0]));
                Working_Array.strWbuff.Append(" ");
                Working_Array.strWbuff.Append(Conversions.ToString(dblVector[1]));
                Working_Array.strWbuff.Append(" ");
                Working_Array.strWbuff.Append('"');
                Working_Array.strWbuff.Append(strText);
                Working_Array.strWbuff.Append("\r\n");
                bln = false;
            }
            return bln;
        }

        /// <summary>
        /// Writes a whole dimension between target points 1 and 2: optional extension lines,
        /// optional end dots, the dimension line and its measured text. With dblKakudo = 0 the
        /// parts sit above the targets, offset in +Y; any nonzero angle uses a leftward -X layout
        /// instead, so this method tells only zero from nonzero. MakeLine, MakeDot and
        /// MakeSunpoText write the parts, with z3 and msg lines inserted before them, and the
        /// Working_Array caches are updated along the way.
        /// </summary>
        public static void MakeSunpo(double dblKitenX, double dblKitenY, double dblTargetX1, double dblTargetY1, double dblTargetX2, double dblTargetY2, double dblHanare, double dblHikidashiNagasa, string strHikidasiDrawMode, string strString, string strSunpoMojiKitenMode, string strDotMode, double dblKakudo, int intDotColor = 0, int intSunpoColorNo = 0, int intSunpoColorHikidashiNo = 0)
        {
            List<double> lstLinePoints = new List<double>();
            List<double> lstDotPoints = new List<double>();
            checked
            {
                // strHikidasiDrawMode "LR" or "L" selects the first extension line, and "LR" or
                // "R" selects the second one below. The line starts dblHanare away from the target
                // and runs dblHikidashiNagasa further. With target (0, 0), gap 2, length 5 and
                // angle 0, for example, the segment runs from (0, 2) to (0, 7). The | operator
                // evaluates both tests but gives the same result as ||.
                if (Operators.CompareString(strHikidasiDrawMode, "LR", false) == 0 | Operators.CompareString(strHikidasiDrawMode, "L", false) == 0)
                {
                    if (dblKakudo == 0.0)
                    {
                        lstLinePoints.Add(dblTargetX1);
                        lstLinePoints.Add(dblTargetY1 + dblHanare);
                        lstLinePoints.Add(dblTargetX1);
                        lstLinePoints.Add(dblTargetY1 + dblHanare + dblHikidashiNagasa);
                    }
                    else
                    {
                        lstLinePoints.Add(dblTargetX1 - dblHanare);
                        lstLinePoints.Add(dblTargetY1);
                        lstLinePoints.Add(dblTargetX1 - dblHanare - dblHikidashiNagasa);
                        lstLinePoints.Add(dblTargetY1);
                    }
                    // A zero length skips the extension line, although the point list has already
                    // been filled. The line type is set to 1 and the colour to
                    // intSunpoColorHikidashiNo, and lc is written here even for 0, which MakeLine
                    // on its own would skip. Because the caches are set first, the MakeLine call
                    // below finds them equal and writes no second lc or lt.
                    if (dblHikidashiNagasa != 0.0)
                    {
                        if (Working_Array.udtLineNo != 1)
                        {
                            Working_Array.strWbuff.Append("lt1");
                            Working_Array.strWbuff.Append("\r\n");
                            Working_Array.udtLineNo = 1;
                        }
                        if (Working_Array.udtColorNo != intSunpoColorHikidashiNo)
                        {
                            Working_Array.strWbuff.Append("lc");
                            Working_Array.strWbuff.Append(Conversions.ToString(intSunpoColorHikidashiNo));
                            Working_Array.strWbuff.Append("\r\n");
                            Working_Array.udtColorNo = intSunpoColorHikidashiNo;
                        }
                        Working_Array.strWbuff.Append("z3");
                        Working_Array.strWbuff.Append("\r\n");
                        MakeJwwObject.MakeLine(dblKitenX, dblKitenY, lstLinePoints.ToArray(), intSunpoColorHikidashiNo, 1, 0.0, 0);
                    }
                }
                // End dots go at the outer end of each extension line, where the dimension line
                // meets it, chosen by strDotMode with the same LR, L and R codes. They use marker
                // code 0, scale 1 and colour intDotColor. MakeDot writes pn only when that colour
                // is 1 or more and differs from udtDotNo.
                if (Operators.CompareString(strDotMode, "LR", false) == 0 | Operators.CompareString(strDotMode, "L", false) == 0)
                {
                    if (dblKakudo == 0.0)
                    {
                        lstDotPoints.Add(dblTargetX1);
                        lstDotPoints.Add(dblTargetY1 + dblHanare + dblHikidashiNagasa);
                    }
                    else
                    {
                        lstDotPoints.Add(dblTargetX1 - dblHanare - dblHikidashiNagasa);
                        lstDotPoints.Add(dblTargetY1);
                    }
                    Working_Array.strWbuff.Append("z3");
                    Working_Array.strWbuff.Append("\r\n");
                    MakeJwwObject.MakeDot(dblKitenX, dblKitenY, lstDotPoints.ToArray(), intDotColor, 0, 0.0, 1.0, 0.0, 0);
                }
                // Both lists are cleared between parts because each call converts the whole list
                // into the array it passes on.
                lstLinePoints.Clear();
                lstDotPoints.Clear();
                if (Operators.CompareString(strHikidasiDrawMode, "LR", false) == 0 | Operators.CompareString(strHikidasiDrawMode, "R", false) == 0)
                {
                    if (dblKakudo == 0.0)
                    {
                        lstLinePoints.Add(dblTargetX2);
                        lstLinePoints.Add(dblTargetY2 + dblHanare);
                        lstLinePoints.Add(dblTargetX2);
                        lstLinePoints.Add(dblTargetY2 + dblHanare + dblHikidashiNagasa);
                    }
                    else
                    {
                        lstLinePoints.Add(dblTargetX2 - dblHanare);
                        lstLinePoints.Add(dblTargetY2);
                        lstLinePoints.Add(dblTargetX2 - dblHanare - dblHikidashiNagasa);
                        lstLinePoints.Add(dblTargetY2);
                    }
                    if (dblHikidashiNagasa != 0.0)
                    {
                        if (Working_Array.udtLineNo != 1)
                        {
                            Working_Array.strWbuff.Append("lt1");
                            Working_Array.strWbuff.Append("\r\n");
                            Working_Array.udtLineNo = 1;
                        }
                        if (Working_Array.udtColorNo != intSunpoColorHikidashiNo)
                        {
                            Working_Array.strWbuff.Append("lc");
                            Working_Array.strWbuff.Append(Conversions.ToString(intSunpoColorHikidashiNo));
                            Working_Array.strWbuff.Append("\r\n");
                            Working_Array.udtColorNo = intSunpoColorHikidashiNo;
                        }
                        Working_Array.strWbuff.Append("z3");
                        Working_Array.strWbuff.Append("\r\n");
                        MakeJwwObject.MakeLine(dblKitenX, dblKitenY, lstLinePoints.ToArray(), intSunpoColorHikidashiNo, 1, 0.0, 0);
                    }
                }
                if (Operators.CompareString(strDotMode, "LR", false) == 0 | Operators.CompareString(strDotMode, "R", false) == 0)
                {
                    if (dblKakudo == 0.0)
                    {
                        lstDotPoints.Add(dblTargetX2);
                        lstDotPoints.Add(dblTargetY2 + dblHanare + dblHikidashiNagasa);
                    }
                    else
                    {
                        lstDotPoints.Add(dblTargetX2 - dblHanare - dblHikidashiNagasa);
                        lstDotPoints.Add(dblTargetY2);
                    }
                    Working_Array.strWbuff.Append("z3");
                    Working_Array.strWbuff.Append("\r\n");
                    MakeJwwObject.MakeDot(dblKitenX, dblKitenY, lstDotPoints.ToArray(), intDotColor, 0, 0.0, 1.0, 0.0, 0);
                }
                lstLinePoints.Clear();
                lstDotPoints.Clear();
                // The dimension line joins the outer ends of the two extension lines. With angle
                // 0, targets (0, 0) and (100, 0), gap 2 and length 5, it runs from (0, 7) to (100,
                // 7).
                if (dblKakudo == 0.0)
                {
                    lstLinePoints.Add(dblTargetX1);
                    lstLinePoints.Add(dblTargetY1 + dblHanare + dblHikidashiNagasa);
                    lstLinePoints.Add(dblTargetX2);
                    lstLinePoints.Add(dblTargetY2 + dblHanare + dblHikidashiNagasa);
                }
                else
                {
                    lstLinePoints.Add(dblTargetX1 - dblHanare - dblHikidashiNagasa);
                    lstLinePoints.Add(dblTargetY1);
                    lstLinePoints.Add(dblTargetX2 - dblHanare - dblHikidashiNagasa);
                    lstLinePoints.Add(dblTargetY2);
                }
                if (Working_Array.udtColorNo != intSunpoColorNo)
                {
                    Working_Array.strWbuff.Append("lc");
                    Working_Array.strWbuff.Append(Conversions.ToString(intSunpoColorNo));
                    Working_Array.strWbuff.Append("\r\n");
                    Working_Array.udtColorNo = intSunpoColorNo;
                }
                // The font cache udtCnName is switched to udtSunpoCnName before MakeSunpoText
                // writes the dimension text.
                if (Working_Array.udtCnName != Working_Array.udtSunpoCnName)
                {
                    Working_Array.strWbuff.Append("cn");
                    Working_Array.strWbuff.Append(Conversions.ToString(Working_Array.udtSunpoCnName));
                    Working_Array.strWbuff.Append("\r\n");
                    Working_Array.udtCnName = Working_Array.udtSunpoCnName;
                }
                // When the cached line type differs from udtSunpoLineNo, lt1 is written and the
                // cache is set to 1.
                if (Working_Array.udtLineNo != Working_Array.udtSunpoLineNo)
                {
                    Working_Array.strWbuff.Append("lt1");
                    Working_Array.strWbuff.Append("\r\n");
                    Working_Array.udtLineNo = 1;
                }
                // msg goes on its own line ahead of the dimension line segment that MakeLine
                // writes.
                Working_Array.strWbuff.Append("msg");
                Working_Array.strWbuff.Append("\r\n");
                MakeJwwObject.MakeLine(dblKitenX, dblKitenY, lstLinePoints.ToArray(), intSunpoColorNo, 1, 0.0, 0);
                lstLinePoints.Clear();
                lstDotPoints.Clear();
                // The value that kyori.Kyori returns for the two targets becomes the text,
                // formatted with group separators and no decimals. In a culture that groups with
                // commas, 1234.6 becomes 1,235. The font type comes from JwwSunpoState.intMOJINO,
                // and intMode 0 means no flip.
                double dblKyori = kyori.Kyori(dblTargetX1, dblTargetY1, dblTargetX2, dblTargetY2);
                MakeJwwObject.MakeSunpoText(dblTargetX1, dblTargetY1, dblTargetX2, dblTargetY2, dblKitenX, dblKitenY, dblKakudo, dblKyori.ToString("#,0"), (double)Working_Array.JwwSunpo.JwwSunpoState.intMOJINO, strSunpoMojiKitenMode, 0, dblHanare, dblHikidashiNagasa);
                lstLinePoints.Clear();
                lstDotPoints.Clear();
            }
        }

        /// <summary>
        /// Writes the cs text line for a dimension. The width from StringLenth.Moji_Wide is scaled
        /// by a header size chosen through strDefGlay and then turned into a vector along
        /// dblKakudo. That width places the text start relative to the targets according to
        /// strKitenMode. The targets are first moved out by the same gap and length that MakeSunpo
        /// used, so the text lines up with the dimension line.
        /// </summary>
        public static void MakeSunpoText(double dblTargetX1, double dblTargetY1, double dblTargetX2, double dblTargetY2, double dblXp, double dblYp, double dblKakudo, string strText, double dblMojiType, string strKitenMode, int intMode, double dblHanare, double dblHikidashiNagasa)
        {
            double[] dblVector = new double[2];
            checked
            {
                // With intShowComma = 1, the text is converted to an integer and reformatted with
                // group separators by Strings.Format.
                if (Working_Array.JwwSunpo.JwwSunpoState.intShowComma == 1)
                {
                    strText = Strings.Format(Conversions.ToInteger(strText), "#,0");
                }
                // strDefGlay is read as a hexadecimal number through the &H prefix, and one is
                // added to it to form the index into strHs; "a", for example, gives 10 and index
                // 11. Conversion.Val takes the leading number from that entry, and that number
                // scales the measured width.
                double lngSMojiY = (double)Conversion.Val(Working_Array.CL.JwcTempData.SudtHeader.strHs[(int)Math.Round(Conversions.ToDouble("&H" + Working_Array.CL.JwcTempData.SudtHeader.strDefGlay) + 1.0)]);
                double dblMojiWide = StringLenth.Moji_Wide(strText, Working_Array.CL.JwcTempData.SudtHeader.strHcw[(int)Math.Round(dblMojiType)], Working_Array.CL.JwcTempData.SudtHeader.strHcd[(int)Math.Round(dblMojiType)]) * lngSMojiY;
                dblVector[0] = dblMojiWide * Math.Cos(dblKakudo * 3.141592653589793 / 180.0);
                dblVector[1] = dblMojiWide * Math.Sin(dblKakudo * 3.141592653589793 / 180.0);
                // Vector components whose size is below 1E-05 are set to 0. This removes rounding
                // residue such as cos 90° ≈ 6E-17.
                double dblMin = 1E-05;
                if (Math.Abs(dblVector[0]) < dblMin)
                {
                    dblVector[0] = 0.0;
                }
                if (Math.Abs(dblVector[1]) < dblMin)
                {
                    dblVector[1] = 0.0;
                }
                // Only angles of exactly 0 and 90 shift the targets: 0 moves both up by the gap
                // plus the length, and 90 moves both left by the same amount. Any other angle
                // leaves them where they are.
                if (dblKakudo == 0.0)
                {
                    dblTargetY1 = dblTargetY1 + dblHanare + dblHikidashiNagasa;
                    dblTargetY2 = dblTargetY2 + dblHanare + dblHikidashiNagasa;
                }
                else if (dblKakudo == 90.0)
                {
                    dblTargetX1 = dblTargetX1 - dblHanare - dblHikidashiNagasa;
                    dblTargetX2 = dblTargetX2 - dblHanare - dblHikidashiNagasa;
                }
                // intMode 1 and 2 flip the text point about the midpoint of the shifted targets;
                // mode 1 also reverses the vector.
                switch (intMode)
                {
                    case 1:
                        Hanten.HantenModel((dblTargetX1 + dblTargetX2) / 2.0, (dblTargetY1 + dblTargetY2) / 2.0, ref dblXp, ref dblYp, "X");
                        dblVector[0] = -dblVector[0];
                        dblVector[1] = -dblVector[1];
                        break;
                    case 2:
                        Hanten.HantenModel((dblTargetX1 + dblTargetX2) / 2.0, (dblTargetY1 + dblTargetY2) / 2.0, ref dblXp, ref dblYp, "Y");
                        break;
                }
                // cssX and cssY start at 0 and remain 0 in the mode-dependent axis for any
                // strKitenMode other than L, C or R.
                double cssX = 0.0;
                double cssY = 0.0;
                string strKeyStart;
                // For a nonzero angle, X is the second target's X and only Y depends on the mode.
                // With no angle, Y is the first target's Y and X depends on the mode.
                if (dblKakudo != 0.0)
                {
                    Rotation.MojiRotation((dblTargetX1 + dblTargetX2) / 2.0, (dblTargetY1 + dblTargetY2) / 2.0, ref dblXp, ref dblYp, dblKakudo);
                    if (Operators.CompareString(strKeyStart = strKitenMode, "L", false) == 0)
                    {
                        cssY = dblTargetY2;
                    }
                    else if (Operators.CompareString(strKeyStart, "C", false) == 0)
                    {
                        // C backs off half the width times the sine of the angle from the
                        // midpoint. At 90 degrees, with width 300 and target Y values 0 and 1000,
                        // this gives 500 - 150 = 350.
                        cssY = (dblTargetY1 + dblTargetY2) / 2.0 - dblMojiWide / 2.0 * Math.Sin(dblKakudo * 3.141592653589793 / 180.0);
                    }
                    else if (Operators.CompareString(strKeyStart, "R", false) == 0)
                    {
                        cssY = dblTargetY1 - dblMojiWide * Math.Sin(dblKakudo * 3.141592653589793 / 180.0);
                    }
                    cssX = dblTargetX2;
                }
                else
                {
                    // With target X values 0 and 1000 and a text width of 300, L gives 1000, C
                    // gives 500 - 150 = 350, and R gives 0 - 300 = -300.
                    if (Operators.CompareString(strKeyStart = strKitenMode, "L", false) == 0)
                    {
                        cssX = dblTargetX2;
                    }
                    else if (Operators.CompareString(strKeyStart, "C", false) == 0)
                    {
                        cssX = (dblTargetX1 + dblTargetX2) / 2.0 - dblMojiWide / 2.0;
                    }
                    else if (Operators.CompareString(strKeyStart, "R", false) == 0)
                    {
                        cssX = dblTargetX1 - dblMojiWide;
                    }
                    cssY = dblTargetY1;
                }
                // The local only shortens the name; it refers to the same shared buffer.
                StringBuilder strWbuff = Working_Array.strWbuff;
                strWbuff.Append("cs ");
                strWbuff.Append(Conversions.ToString(cssX));
                strWbuff.Append(" ");
                strWbuff.Append(Conversions.ToString(cssY));
                strWbuff.Append(" ");
                strWbuff.Append(Conversions.ToString(dblVector[0]));
                strWbuff.Append(" ");
                strWbuff.Append(Conversions.ToString(dblVector[1]));
                strWbuff.Append(" ");
                strWbuff.Append('"');
                strWbuff.Append(strText);
                strWbuff.Append("\r\n");
            }
        }

        /// <summary>
        /// Removes entry lngTaegetNo from Data.Sudtten by moving each later entry down one slot,
        /// then shrinks the array by one with Utils.CopyArray, which keeps the leading entries.
        /// With UBound 5 and target 2, entries 3 to 5 move to slots 2 to 4 and the new UBound is 4.
        /// A target at or beyond UBound moves nothing and drops only the last entry. Data is passed
        /// by ref, so the caller's record receives the new array.
        /// </summary>
        public static void Del_Dot(ref jwc_tenp_read.JwcData Data, long lngTaegetNo)
        {
            long lngLoop = lngTaegetNo;
            checked
            {
                long lngLoop2;
                long lngStart = lngLoop + 1L;
                long lngEnd = Information.UBound(Data.Sudtten, 1);
                for (lngLoop2 = lngStart; lngLoop2 <= lngEnd; lngLoop2 += 1L)
                {
                    Data.Sudtten[(int)(lngLoop2 - 1L)] = Data.Sudtten[(int)lngLoop2];
                }
                // The new length is UBound - 1 + 1, which equals the old UBound, so the new UBound
                // is one less than before.
                Data.Sudtten = (jwc_tenp_read.P_Ten[])Utils.CopyArray(Data.Sudtten, new jwc_tenp_read.P_Ten[Information.UBound(Data.Sudtten, 1) - 1 + 1]);
            }
        }

        /// <summary>
        /// Removes an arc entry by the same shift-and-shrink steps as Del_Dot, applied to
        /// Data.SudtEnko; the entries after the target keep their order.
        /// </summary>
        public static void Del_Enko(ref jwc_tenp_read.JwcData Data, long lngTaegetNo)
        {
            long lngLoop = lngTaegetNo;
            checked
            {
                long lngLoop2;
                long lngStart = lngLoop + 1L;
                long lngEnd = Information.UBound(Data.SudtEnko, 1);
                for (lngLoop2 = lngStart; lngLoop2 <= lngEnd; lngLoop2 += 1L)
                {
                    Data.SudtEnko[(int)(lngLoop2 - 1L)] = Data.SudtEnko[(int)lngLoop2];
                }
                Data.SudtEnko = (jwc_tenp_read.P_Enko[])Utils.CopyArray(Data.SudtEnko, new jwc_tenp_read.P_Enko[Information.UBound(Data.SudtEnko, 1) - 1 + 1]);
            }
        }

        /// <summary>
        /// Removes a line entry from Data.SudtSen with the same shift-and-shrink steps, so the
        /// index of each later line drops by one.
        /// </summary>
        public static void Del_Sen(ref jwc_tenp_read.JwcData Data, long lngTaegetNo)
        {
            long lngLoop = lngTaegetNo;
            checked
            {
                long lngLoop2;
                long lngStart = lngLoop + 1L;
                long lngEnd = Information.UBound(Data.SudtSen, 1);
                for (lngLoop2 = lngStart; lngLoop2 <= lngEnd; lngLoop2 += 1L)
                {
                    Data.SudtSen[(int)(lngLoop2 - 1L)] = Data.SudtSen[(int)lngLoop2];
                }
                Data.SudtSen = (jwc_tenp_read.P_Sen[])Utils.CopyArray(Data.SudtSen, new jwc_tenp_read.P_Sen[Information.UBound(Data.SudtSen, 1) - 1 + 1]);
            }
        }

        /// <summary>
        /// Removes a text entry from Data.SudtMoji with the same shift-and-shrink steps; each moved
        /// entry keeps its type, vector and string.
        /// </summary>
        public static void Del_Moji(ref jwc_tenp_read.JwcData Data, long lngTaegetNo)
        {
            long lngLoop = lngTaegetNo;
            checked
            {
                long lngLoop2;
                long lngStart = lngLoop + 1L;
                long lngEnd = Information.UBound(Data.SudtMoji, 1);
                for (lngLoop2 = lngStart; lngLoop2 <= lngEnd; lngLoop2 += 1L)
                {
                    Data.SudtMoji[(int)(lngLoop2 - 1L)] = Data.SudtMoji[(int)lngLoop2];
                }
                Data.SudtMoji = (jwc_tenp_read.P_Moji[])Utils.CopyArray(Data.SudtMoji, new jwc_tenp_read.P_Moji[Information.UBound(Data.SudtMoji, 1) - 1 + 1]);
            }
        }

        /// <summary>
        /// Removes a solid entry from Data.SudtSolid with the same shift-and-shrink steps, so the
        /// indices of all later solids drop by one.
        /// </summary>
        public static void Del_Solid(ref jwc_tenp_read.JwcData Data, long lngTaegetNo)
        {
            long lngLoop = lngTaegetNo;
            checked
            {
                long lngLoop2;
                long lngStart = lngLoop + 1L;
                long lngEnd = Information.UBound(Data.SudtSolid, 1);
                for (lngLoop2 = lngStart; lngLoop2 <= lngEnd; lngLoop2 += 1L)
                {
                    Data.SudtSolid[(int)(lngLoop2 - 1L)] = Data.SudtSolid[(int)lngLoop2];
                }
                Data.SudtSolid = (jwc_tenp_read.P_Solid[])Utils.CopyArray(Data.SudtSolid, new jwc_tenp_read.P_Solid[Information.UBound(Data.SudtSolid, 1) - 1 + 1]);
            }
        }

        /// <summary>
        /// Removes a dimension entry from Data.SudtSunpou with the same steps. Each record carries
        /// its line part and its text part together, so both move as one unit.
        /// </summary>
        public static void Del_Sunpou(ref jwc_tenp_read.JwcData Data, long lngTaegetNo)
        {
            long lngLoop = lngTaegetNo;
            checked
            {
                long lngLoop2;
                long lngStart = lngLoop + 1L;
                long lngEnd = Information.UBound(Data.SudtSunpou, 1);
                for (lngLoop2 = lngStart; lngLoop2 <= lngEnd; lngLoop2 += 1L)
                {
                    Data.SudtSunpou[(int)(lngLoop2 - 1L)] = Data.SudtSunpou[(int)lngLoop2];
                }
                Data.SudtSunpou = (jwc_tenp_read.P_Sunpou[])Utils.CopyArray(Data.SudtSunpou, new jwc_tenp_read.P_Sunpou[Information.UBound(Data.SudtSunpou, 1) - 1 + 1]);
            }
        }

        /// <summary>
        /// Appends Enko after the current last entry. The array is copied into a new one of length
        /// UBound + 2, which raises UBound by one, and the new last slot receives the value. With
        /// UBound 3 the new length is 5 and Enko lands at index 4. Slot 0 is not filled here, so an
        /// array that holds only slot 0 gets its first entry at index 1.
        /// </summary>
        public static void Add_Enko(ref jwc_tenp_read.JwcData Data, jwc_tenp_read.P_Enko Enko)
        {
            checked
            {
                Data.SudtEnko = (jwc_tenp_read.P_Enko[])Utils.CopyArray(Data.SudtEnko, new jwc_tenp_read.P_Enko[Information.UBound(Data.SudtEnko, 1) + 1 + 1]);
                Data.SudtEnko[Information.UBound(Data.SudtEnko, 1)] = Enko;
            }
        }

        /// <summary>
        /// Appends a line to Data.SudtSen by the same grow-by-one copy, so the new line becomes the
        /// highest index.
        /// </summary>
        public static void Add_Sen(ref jwc_tenp_read.JwcData Data, jwc_tenp_read.P_Sen Sen)
        {
            checked
            {
                Data.SudtSen = (jwc_tenp_read.P_Sen[])Utils.CopyArray(Data.SudtSen, new jwc_tenp_read.P_Sen[Information.UBound(Data.SudtSen, 1) + 1 + 1]);
                Data.SudtSen[Information.UBound(Data.SudtSen, 1)] = Sen;
            }
        }

        /// <summary>
        /// Appends a text entry to Data.SudtMoji by the same grow-by-one copy.
        /// </summary>
        public static void Add_Moji(ref jwc_tenp_read.JwcData Data, jwc_tenp_read.P_Moji Moji)
        {
            checked
            {
                Data.SudtMoji = (jwc_tenp_read.P_Moji[])Utils.CopyArray(Data.SudtMoji, new jwc_tenp_read.P_Moji[Information.UBound(Data.SudtMoji, 1) + 1 + 1]);
                Data.SudtMoji[Information.UBound(Data.SudtMoji, 1)] = Moji;
            }
        }

        /// <summary>
        /// Appends a point to Data.Sudtten by the same grow-by-one copy; it then becomes the last
        /// point that Element_Data_Set writes.
        /// </summary>
        public static void Add_Ten(ref jwc_tenp_read.JwcData Data, jwc_tenp_read.P_Ten Ten)
        {
            checked
            {
                Data.Sudtten = (jwc_tenp_read.P_Ten[])Utils.CopyArray(Data.Sudtten, new jwc_tenp_read.P_Ten[Information.UBound(Data.Sudtten, 1) + 1 + 1]);
                Data.Sudtten[Information.UBound(Data.Sudtten, 1)] = Ten;
            }
        }

        /// <summary>
        /// Appends a dimension record to Data.SudtSunpou by the same grow-by-one copy.
        /// </summary>
        public static void Add_Sunpou(ref jwc_tenp_read.JwcData Data, jwc_tenp_read.P_Sunpou Sunpou)
        {
            checked
            {
                Data.SudtSunpou = (jwc_tenp_read.P_Sunpou[])Utils.CopyArray(Data.SudtSunpou, new jwc_tenp_read.P_Sunpou[Information.UBound(Data.SudtSunpou, 1) + 1 + 1]);
                Data.SudtSunpou[Information.UBound(Data.SudtSunpou, 1)] = Sunpou;
            }
        }

        /// <summary>
        /// Appends a solid to Data.SudtSolid by the same grow-by-one copy.
        /// </summary>
        public static void Add_Solid(ref jwc_tenp_read.JwcData Data, jwc_tenp_read.P_Solid Solid)
        {
            checked
            {
                Data.SudtSolid = (jwc_tenp_read.P_Solid[])Utils.CopyArray(Data.SudtSolid, new jwc_tenp_read.P_Solid[Information.UBound(Data.SudtSolid, 1) + 1 + 1]);
                Data.SudtSolid[Information.UBound(Data.SudtSolid, 1)] = Solid;
            }
        }

        /// <summary>
        /// Writes ly plus the layer number in lowercase hexadecimal, only when it differs from the
        /// cached udtLayNo, which it then updates; 10, for example, gives lya and 26 gives ly1a. A
        /// value of -1 writes nothing and leaves the cache unchanged.
        /// </summary>
        public static void WriteLay(int intLayNo)
        {
            if (intLayNo == -1)
            {
                return;
            }
            checked
            {
                if (Working_Array.udtLayNo != intLayNo)
                {
                    Working_Array.strWbuff.Append("ly");
                    Working_Array.strWbuff.Append(Strings.StrConv(Conversion.Hex(intLayNo), VbStrConv.Lowercase, 0));
                    Working_Array.strWbuff.Append("\r\n");
                    Working_Array.udtLayNo = intLayNo;
                }
            }
        }

        /// <summary>
        /// Works like WriteLay, but writes lg and uses the cache udtGlayNo; 15, for example, gives
        /// lgf, and -1 writes nothing.
        /// </summary>
        public static void WriteGLay(int intGlayNo)
        {
            if (intGlayNo == -1)
            {
                return;
            }
            checked
            {
                if (Working_Array.udtGlayNo != intGlayNo)
                {
                    Working_Array.strWbuff.Append("lg");
                    Working_Array.strWbuff.Append(Strings.StrConv(Conversion.Hex(intGlayNo), VbStrConv.Lowercase, 0));
                    Working_Array.strWbuff.Append("\r\n");
                    Working_Array.udtGlayNo = intGlayNo;
                }
            }
        }

        /// <summary>
        /// Writes the whole buffer to temp.txt, whose name is appended directly to strFoldName, so
        /// the folder name must end with a path separator. OpenMode.Output replaces any existing
        /// file, and OpenShare.LockWrite stops other processes from writing to it while it is open.
        /// FileSystem.Print adds the text without a line break of its own. The buffer is not
        /// cleared, so a second call writes the same commands again plus anything added since.
        /// </summary>
        public static void Write_TempTextData()
        {
            int intFile = FileSystem.FreeFile();
            FileSystem.FileOpen(intFile, Working_Array.strFoldName + "temp.txt", OpenMode.Output, OpenAccess.Default, OpenShare.LockWrite, -1);
            FileSystem.Print(intFile, new object[]
            {
                Working_Array.strWbuff.ToString()
            });
            FileSystem.FileClose(new int[]
            {
                intFile
            });
        }
    }
}
