/*
 * Reads reinforced-concrete column and beam section definitions from a Shift-JIS STB file that the
 * user picks, and appends them to the static StbColumn and StbBeam arrays. The nested structs
 * model the wider STB layout of axes, stories, members and sections. Both readers scan the file
 * line by line as text, not as XML. A section header line is split into key=value attributes.
 * Later lines are routed by flags that the tag lines <StbSecFigure> and <StbSecBar_Arrangement>
 * switch on, until </StbSecBar_Arrangement> ends the record. Set_Beam_Arrangement fills the
 * per-position workBeam slots that Stb_Open_Beam then stores.
 */
using WELROREL.My;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace WELROREL
{
	[Microsoft.VisualBasic.CompilerServices.StandardModule]
	internal sealed class Stb
	{
		public struct Axes
		{
			public long lngId;
			public string strName;
			public double dblDistance;
			public long[] Nodeid_List;
		}

		public struct Beam
		{
			public long lngId;
			public string strName;
			public long lngIdNode_start;
			public long lngIdNode_end;
			public double dblRotate;
			public long lngIdSection;
			public string strKind_structure;
			public bool blnIsFoundation;
			public double dblOffset;
			public double dblLevel;
			public string strType_haunch_H;
		}

		/// <summary>
		/// Widths and depths at start, center and end, plus one bar arrangement record per
		/// position.
		/// </summary>
		public struct Beam_RC_Arrangement
		{
			public double dblWidth_start;
			public double dblDepth_start;
			public double dblWidth_center;
			public double dblDepth_center;
			public double dblWidth_end;
			public double dblDepth_end;
			public Start_Center_End_Section[] StbSecBeam_Start_Center_End_Section;
		}

		public struct Beam_RC_Figure
		{
			public double dblDX;
			public double dblDY;
			public Beam_RC_haunch Haunch;
		}

		public struct Beam_RC_haunch
		{
			public double dblWidth_start;
			public double dblDepth_start;
			public double dblWidth_center;
			public double dblDepth_center;
			public double dblWidth_end;
			public double dblDepth_end;
		}

		public struct Brace
		{
			public long lngId;
			public string strName;
			public long lngIdNode_start;
			public long lngIdNode_end;
			public double dblRotate;
			public long lngIdSection;
			public string strKind_structure;
			public double dblOffset_start_X;
			public double dblOffset_start_Y;
			public double dblOffset_start_Z;
			public double dblOffset_end_X;
			public double dblOffset_end_Y;
			public double dblOffset_end_Z;
			public string strCondition_start;
			public string strCondition_end;
		}

		public struct Column
		{
			public long lngId;
			public string strName;
			public long lngIdNode_bottom;
			public long lngIdNode_top;
			public double dblRotate;
			public long lngIdSection;
			public string strKind_structure;
			public double dblOffsetX;
			public double dblOffsetY;
			public double dblLevelBottom;
		}

		public struct Column_RC_Arrangement
		{
			public long lngCount_main_X_1st;
			public long lngCount_main_Y_1st;
			public long lngCount_main_total;
			public long lngPitch_band;
			public long lngCount_band_dir_X;
			public long lngCount_band_dir_Y;
		}

		public struct Column_RC_Figure
		{
			public double dblDX;
			public double dblDY;
		}

		public struct Footing
		{
			public long lngId;
			public string strName;
			public long lngIdNode;
			public double dblRotate;
			public long lngIdSection;

			public double dblOffsetX;
			public double dblOffsetY;
			public double dblLevelBottom;
		}

		public struct Foundation_RC_Arrangement
		{
			public string strPos;
			public string strStrength;
			public long lngCount;
		}
		public struct Foundation_RC_Figure
		{
			public double dblDX;
			public double dblDY;
			public double dblDepth_base;
			public double dblDepth_tip;
		}

		public struct Girder
		{
			public long lngId;
			public string strName;
			public long lngIdNode_start;
			public long lngIdNode_end;
			public double dblRotate;
			public long lngIdSection;
			public string strKind_structure;
			public bool blnIsFoundation;
			public double dblOffset;
			public double dblLevel;
			public string strType_haunch_H;
		}

		/// <summary>
		/// Member instances grouped by kind, each kind held as its own array.
		/// </summary>
		public struct Members
		{

			public Footing[] StbFootings;

			public Column[] StbColumns;

			public Girder[] StbGirders;


			public Wall[] StbWalls;

			public Beam[] StbBeams;

			public Slab[] StbSlabs;

			public Brace[] StbBraces;
		}

		public struct Node
		{
			public Points dblGlid;
			public string strKind;
			public long lngIdMember;
		}
		public struct Node_id
		{
			public long[] lngId;
		}
		public struct Open
		{
			public long lngIdSection;
			public long lngPosition_X;
			public long lngPosition_Y;
			public double dblLenth_X;
			public double dblLenth_Y;
			public double dblRotate;
		}
        public struct Points
        {
            public long lngId;
            public double dblX;
            public double dblY;
            public double dblZ;
        }

        /// <summary>
        /// Beam section record: header attributes kept as strings, plus the figure and the bar
        /// arrangement.
        /// </summary>
        public struct SecBeam_RC
		{
			public long lngId;
			public string strName;
			public string strFloor;
			public string strKind_beam;
			public string strIsFoundation;
			public string strIsCanti;
			public string strD_reinforcement_main;
			public string strD_stirrup;
			public string strD_reinforcement_web;
			public string strD_bar_spacing;
			public string strStrength_concrete;
			public string strStrength_reinforcement_main;
			public string strStrength_reinforcement_2nd_main;
			public string strStrength_stirrup;
			public string strStrength_reinforcement_web;
			public string strStrength_bar_spacing;
			public string strDepth_cover_left;
			public string strDepth_cover_right;
			public string strDepth_cover_top;
			public string strDepth_cover_bottom;
			public Beam_RC_Figure StbSecFigure;
			public Beam_RC_Arrangement StbSecBar_Arrangement;
		}

		public struct SecColumn_RC
		{
			public long lngId;
			public string strName;
			public string strFloor;
			public string strKind_column;
			public string strReinforcement_main;
			public string strD_reinforcement_band;
			public string strD_bar_spacing;
			public string strStrength_concrete;
			public string strStrength_reinforcement_main;
			public string strStrength_reinforcement_2nd_main;
			public string strStrength_reinforcement_axial;
			public string strStrength_reinforcement_band;
			public string strStrength_bar_spacing;

			public double dblDepth_cover_start_X;
			public double dblDepth_cover_end_X;
			public double dblDepth_cover_start_Y;
			public double dblDepth_cover_end_Y;

			public string strKind_reinforcement_corner;
			public Column_RC_Figure StbSecFigure;
			public Column_RC_Arrangement StbSecBar_Arrangement;
		}
		public struct SecFoundation_RC
		{
			public long lngId;
			public string strName;
			public string strStrength_concrete;
			public Foundation_RC_Figure StbSecFigure;
			public Foundation_RC_Arrangement StbSecBar_Arrangement;
		}

		public struct SecOpen_RC
		{
			public string sstrId;
			public string strName;
			public SecOpen_Wall[] StbSecOpen_Wall;
		}

		public struct SecOpen_Wall
		{
			public string strPos;
			public string strStrength;
			public string strD;
			public long lngCount;
		}

		public struct SecSlab_RC
		{
			public long lngId;
			public string strName;
			public bool blnIsFoundation;
			public bool blnIsCanti;
			public string strStrength_concrete;
			public Slab_RC_Figure StbSecFigure;
			public Slab_RC_Arrangement[] StbSecBar_Arrangement;
		}

		public struct SecWall_RC
		{
			public long lngId;
			public string strName;

			public double dblDepth;

			public string strStrength_concrete;
			public Wall_RC_Arrangement[] StbSecBar_Arrangement;
		}

        /// <summary>
        /// Section definitions grouped by kind, each kind held as its own array.
        /// </summary>
        public struct Section
        {
            public SecFoundation_RC[] StbFoundation;

            public SecColumn_RC[] StbSecColumn_RC;

            public SecBeam_RC[] StbSecBeam_RC;

            public SecWall_RC[] StbSecWall_RC;

            public SecSlab_RC[] StbSecSlab_RC;

            public SecOpen_RC[] StbSecOpen_RC;
        }

		public struct Slab
		{
			public long lngId;
			public string strName;
			public long lngIdSection;
			public string strKind_structure;
			public string strKind_Slab;
			public double dblLevel;
			public bool blnIsFoundation;
			public Node_id Nodeid_List;
			public SlabOffsetList[] StbSlabOffsetList;
		}

		public struct SlabOffsetList
		{
			public double dblX;
			public double dblY;
		}

		public struct Slab_RC_Arrangement
		{
			public string strPos;
			public string strStrength;
			public string strD;
			public string strPitch;
		}
		public struct Slab_RC_Figure
		{
			public double dblDepth;
		}

		public struct Start_Center_End_Section
		{
			public string strPos;
			public long lngCount_main_top_1st;
			public long lngCount_main_bottom_1st;
			public long lngCount_stirrup;
			public double dblPitch_stirrup;

			public long lngCount_web;
			public long lngCount_bar_spacing;
			public long lngPitch_bar_spacing;
		}
		public struct StbCommon
		{
			public string strProject;
			public string strAppName;
			public string strConcrete_Strength;
			public Strength_List StbReinforcement_Strength_List;
		}

		/// <summary>
		/// Root of the STB model: version, common data, model nodes, the X and Y axes, stories,
		/// members and sections.
		/// </summary>
		public struct StbInformation
		{
			public string strVer;
			public StbCommon StbCommon;
			public Node StbModel;
			public Axes StbX_Axes;
			public Axes StbY_Axes;
			public Stories[] StbStories;
			public Members StbMembers;
			public Section StbSections;
		}

		public struct Stories
		{
			public long lngId;
			public string strName;
			public double strKind;
			public string strConcrete_strength;
			public long[] Nodeid_List;
		}

		public struct Strength_List
		{
			public string strD10;
			public string strD13;
			public string strD16;
			public string strD19;
			public string strD22;
			public string strD25;
			public string strD29;
			public string strD32;
			public string strD35;
			public string strD38;
			public string strD41;
		}

		public struct Wall
		{
			public long lngId;
			public string strName;
			public long lngIdSection;
			public string strKind_structure;
			public double dblOffset;
			public double dblLevel;
			public string strType_haunch_H;
			public string strKind_layout;
			public string strKind_wall;
			public Node_id Nodeid_List;
			public Open stbOpen;
        }
		public struct Wall_RC_Arrangement
		{
			public Wall_State StbSecSingle;
			public Wall_State StbSecDouble_Net;
		}
		public struct Wall_State
		{
			public string strPos;
			public string strStrength;
			public string strD;
			public string strPitch;
		}
        /// <summary>
        /// Path of the last file opened through either reader's dialog; it is set only after the
        /// file was read into memory.
        /// </summary>
        public static string strAttachiFileName;


		public static Stb.StbInformation stb;


		/// <summary>
		/// Beam sections read by Stb_Open_Beam. The array starts with one element and every header
		/// grows it before writing, so the first section lands at index 1. A section with start,
		/// center and end data takes three consecutive entries.
		/// </summary>
		public static RC_Beam_Array.RC_Beam[] StbBeam = new RC_Beam_Array.RC_Beam[1];
		/// <summary>
		/// Scratch slots for the beam section being read. Slots 1, 2 and 3 hold the start (or
		/// uniform), center and end data, and slot 0 is not used.
		/// </summary>
		public static RC_Beam_Array.RC_Beam[] workBeam = new RC_Beam_Array.RC_Beam[1];

		/// <summary>
		/// Column sections read by Stb_Open_Column, one entry per section from index 1 on.
		/// </summary>
		public static RC_Column_array.RC_Column[] StbColumn = new RC_Column_array.RC_Column[1];
		public static RC_Column_array.RC_Column[] workColumn = new RC_Column_array.RC_Column[1];

		/// <summary>
		/// Lets the user pick an STB file and appends one StbColumn entry per &lt;StbSecColumn_RC
		/// id= header. Returns 0 when done and 2 if the dialog is cancelled. After any exception it
		/// shows the message and returns 1, and the columns read before the failure stay in
		/// StbColumn.
		/// </summary>
		public static int Stb_Open_Column()
		{
			bool blnWork;
			bool blnSectionDirect1;
			bool blnSectionDirect2;
			// GetEncoding runs before the try block, so a failure to get this code page reaches
			// the caller instead of the message box.
			Encoding enc = Encoding.GetEncoding("shift_jis");
			int intReturnCode;

			int ii;
			long NoReadWork;
			long lngIndex;
			string strValue;
			string[] Params;
			string[] data;
			OpenFileDialog dialog = new OpenFileDialog();
			blnWork = false;
			blnSectionDirect2 = false;
			blnSectionDirect1 = false;

			intReturnCode = 0;

			try
			{
				dialog.Filter = "STB files(*.stb)|*.stb|All Files(*.*)|*.*";
				dialog.RestoreDirectory = true;
				dialog.ReadOnlyChecked = true;
				dialog.Title = "STBファイル読込";
				DialogResult result = dialog.ShowDialog();

				string strFileName;
				string[] ReadBuffer;

				if (result == DialogResult.OK)
				{
					strFileName = dialog.FileName;
					ReadBuffer = System.IO.File.ReadAllLines(strFileName, enc);
					strAttachiFileName = strFileName;
				}
				else
				{
					return 2;
				}

				// UBound gives the last line index, so an empty file skips the loop and returns 0.
				NoReadWork = 0;
				while (NoReadWork <= Microsoft.VisualBasic.Information.UBound(ReadBuffer, 1))
				{
					string strLine = ReadBuffer[checked((int) NoReadWork)];
					// blnWork is false while searching for the next section header, and true from
					// that header until </StbSecBar_Arrangement>.
					if (!blnWork)
					{
						int Position;
						// The header is found by substring, so it may be indented, unlike the tag
						// lines that are compared exactly below.
						Position = Strings.InStr(strLine, "<StbSecColumn_RC id=", CompareMethod.Binary);
						if (Position != 0 | Position != 0)
						{
							// Removing the quotes and splitting on spaces turns the header into
							// tokens. Token 0 is the tag name, so attributes are read from index
							// 1.
							Params = Strings.Split(Strings.Replace(strLine, "\"", "", 1, -1, CompareMethod.Binary), " ", -1, CompareMethod.Binary);

							// Grows StbColumn by one element and keeps the existing entries; the
							// new last element receives this section.
							Stb.StbColumn = (RC_Column_array.RC_Column[]) Utils.CopyArray(Stb.StbColumn, new RC_Column_array.RC_Column[checked(Microsoft.VisualBasic.Information.UBound(Stb.StbColumn, 1) + 1 + 1)]);

							blnWork = true;
							ii = 1;
							int intCount = Microsoft.VisualBasic.Information.UBound(Params, 1);
							while (ii <= intCount)
							{
								lngIndex = Microsoft.VisualBasic.Information.UBound(Stb.StbColumn, 1);
								int intIndex = checked((int)lngIndex);
								data = Strings.Split(Params[ii], "=", -1, CompareMethod.Binary);
								string strKey = data[0];
								switch (strKey)
								{
									// name and floor combine into floor+name, e.g. name C1 then
									// floor 2F gives 2FC1. This needs name before floor on the
									// line, because a later name overwrites the whole value.
									case "name":
										StbColumn[intIndex].strName = data[1];
										break;
									case "floor":
										StbColumn[intIndex].strName = data[1] + StbColumn[intIndex].strName;
										break;
									// Only the digits are kept, so D25 gives 25, and the same
									// diameter is used for both directions. A value with no digits
									// leaves an empty string, which ToInteger rejects, ending the
									// read with code 1.
									case "D_reinforcement_main":
										strValue = Regex.Replace(data[1], "[^0-9]", "");
										StbColumn[intIndex].intDiameter_X = Conversions.ToInteger(strValue);
										StbColumn[intIndex].intDiameter_Y = Conversions.ToInteger(strValue);
										break;
									case "D_reinforcement_2nd_main":
										strValue = Regex.Replace(data[1], "[^0-9]", "");
										StbColumn[intIndex].intDiameter_X_Second = Conversions.ToInteger(strValue);
										StbColumn[intIndex].intDiameter_Y_Second = Conversions.ToInteger(strValue);
										break;
									case "D_reinforcement_band":
										strValue = Regex.Replace(data[1], "[^0-9]", "");
										StbColumn[intIndex].intHoop_Diameter = Conversions.ToInteger(strValue);
										break;
									case "strength_concrete":
										StbColumn[intIndex].strStrength_concrete = data[1];
										break;
									case "strength_reinforcement_main":
										StbColumn[intIndex].strSyukin_Kind = data[1];
										break;
									case "strength_reinforcement_2nd_main":
									case "strength_reinforcement_axial":
									case "D_bar_spacing=":
										break;
									case "strength_reinforcement_band":
										StbColumn[intIndex].strHoop_Kind = data[1];
										break;
									case "strength_bar_spacing":
										StbColumn[intIndex].strSubHoop_Kind = data[1];
										break;
									// The cover values keep only their digits. This also drops the
									// > that closes the header line when a cover is the last
									// attribute.
									case "depth_cover_start_X":
										strValue = Regex.Replace(data[1], "[^0-9]", "");
										StbColumn[intIndex].dblKaburi_L = Conversions.ToDouble(strValue);
										break;
									case "depth_cover_end_X":
										strValue = Regex.Replace(data[1], "[^0-9]", "");
										StbColumn[intIndex].dblKaburi_R = Conversions.ToDouble(strValue);
										break;
									case "depth_cover_start_Y":
										strValue = Regex.Replace(data[1], "[^0-9]", "");
										StbColumn[intIndex].dblKaburi_Top = Conversions.ToDouble(strValue);
										break;
									case "depth_cover_end_Y":
										strValue = Regex.Replace(data[1], "[^0-9]", "");
										StbColumn[intIndex].dblKaburi_Botom = Conversions.ToDouble(strValue);
										break;
								}
								ii++;
							}
						}
					}
					else
					{
						// The figure and arrangement checks run before the switch on tags below. A
						// tag line only arms its flag, and the data is read from the lines after
						// it.
						if (blnSectionDirect2)
						{
							// The line after <StbSecFigure> is read by position: its first
							// attribute becomes dblWide_x and its second dblWide_y, whatever their
							// names. The flag is then cleared, so only that one line is used.
							Params = Strings.Split(Strings.Replace(strLine, "\"", "", 1, -1, CompareMethod.Binary), " ", -1, CompareMethod.Binary);
							int intCount = Microsoft.VisualBasic.Information.UBound(Params, 1);
							for (ii = 1; ii <= intCount; ii++)
							{
								data = Strings.Split(Params[ii], "=", -1, CompareMethod.Binary);
								strValue = Regex.Replace(data[1], "[^0-9]", "");
								int intIndex = Microsoft.VisualBasic.Information.UBound(StbColumn, 1);
								switch (ii)
								{
									case 1:
										StbColumn[intIndex].dblWide_x = Conversions.ToDouble(strValue);
										break;
									case 2:
										StbColumn[intIndex].dblWide_y = Conversions.ToDouble(strValue);
										break;
								}
							}
							blnSectionDirect2 = false;
						}

						// Every line between <StbSecBar_Arrangement> and its closing tag is
						// scanned by key. Keys not listed below change nothing.
						if (blnSectionDirect1)
						{
							Params = Strings.Split(Strings.Replace(strLine, "\"", "", 1, -1, CompareMethod.Binary), " ", -1, CompareMethod.Binary);
							int intCount = Microsoft.VisualBasic.Information.UBound(Params, 1);
							for (ii = 1; ii <= intCount; ii++)
							{
								data = Strings.Split(Params[ii], "=", -1, CompareMethod.Binary);
								strValue = Regex.Replace(data[1], "[^0-9]", "");
								int intIndex = Microsoft.VisualBasic.Information.UBound(StbColumn, 1);
								switch (data[0])
								{
									case "count_main_X_1st":
										// Counts are rounded to the nearest integer before they
										// are stored.
										StbColumn[intIndex].intX_Number = checked((int)Math.Round(Conversions.ToDouble(strValue)));
										break;
									case "count_main_Y_1st":
										StbColumn[intIndex].intY_Number = checked((int)Math.Round(Conversions.ToDouble(strValue)));
										break;
									case "count_main_total":
										break;
									case "pitch_band":
										StbColumn[intIndex].intHoop_Pitch = checked((int)Math.Round(Conversions.ToDouble(strValue)));
										break;
									case "count_band_dir_X":
										// The band counts are stored reduced by 2, e.g.
										// count_band_dir_X=4 gives 2.
										StbColumn[intIndex].intNakago_Number_x = checked((int)Math.Round(Conversions.ToDouble(strValue) - 2d));
										break;
									case "count_band_dir_Y":
										StbColumn[intIndex].intNakago_Number_y = checked((int)Math.Round(Conversions.ToDouble(strValue) - 2d));
										break;
								}
							}
						}

						// A tag matches only when the whole line equals it, with no surrounding
						// whitespace. The closing arrangement tag also clears blnWork, so the next
						// header can start a new column.
						switch (strLine)
						{
							case "<StbSecFigure>":
								blnSectionDirect2 = true;
								break;
							case "</StbSecFigure>":
								blnSectionDirect2 = false;
								break;
							case "<StbSecBar_Arrangement>":
								blnSectionDirect1 = true;
								break;
							case "</StbSecBar_Arrangement>":
								blnSectionDirect1 = false;
								blnWork = false;
								break;
						}
					}
					NoReadWork++;
				}
			}
			catch (Exception ex)
			{
				// The message box takes its title from the main form, and return code 1 reports
				// that reading stopped.
				MessageBox.Show(ex.Message, MyProject.Forms.Form1.Text);
				intReturnCode = 1;
				return intReturnCode;
			}
			return intReturnCode;
		}

		/// <summary>
		/// Same dialog, decoding and line scan as Stb_Open_Column, but for &lt;StbSecBeam_RC id=
		/// headers. A section adds one entry for a uniform section, or three for start, center and
		/// end. Each entry merges the header attributes with that position's figure and bar data.
		/// Returns 0, 1 or 2 as the column reader does, or 3 when some section lacked main bar
		/// data.
		/// </summary>
		public static int Stb_Open_Beam()
		{
			int intPos = 0;
			long lngIndex = 0;
			bool blnError;
			bool blnValid;
			bool blnWork;
			bool blnSectionDirect1;
			bool blnSectionDirect2;
			double dblCover_min;
			double dblCover;
			Encoding enc = Encoding.GetEncoding("shift_jis");
			int intReturnCode;

			int ii;
			long jj;
			long NoReadWork;
			int Position;
			string strValue;
			string strFlag;
			string[] Params;
			string[] data;
			OpenFileDialog dialog = new OpenFileDialog();
			blnWork = false;
			blnSectionDirect2 = false;
			blnSectionDirect1 = false;
			intReturnCode = 0;
			blnError = false;
			blnValid = false;
			// Minimum cover applied to every beam cover attribute; foundation beams get this
			// minimum plus 10.
			dblCover_min = 30d;

			try
			{
				dialog.Filter = "STB files(*.stb)|*.stb|All Files(*.*)|*.*";
				dialog.RestoreDirectory = true;
				dialog.ReadOnlyChecked = true;
				dialog.Title = "STBファイル読込";
				DialogResult result = dialog.ShowDialog();

				string strFileName;
				string[] ReadBuffer;

				if (result == DialogResult.OK)
				{
					strFileName = dialog.FileName;
					ReadBuffer = System.IO.File.ReadAllLines(strFileName, enc);
					strAttachiFileName = strFileName;
				}
				else
				{
					return 2;
				}

				NoReadWork = 0;
				while (NoReadWork <= Microsoft.VisualBasic.Information.UBound(ReadBuffer, 1))
				{
					string strLine = ReadBuffer[checked((int) NoReadWork)];
					if (!blnWork)
					{
						Position = Strings.InStr(strLine, "<StbSecBeam_RC id=", CompareMethod.Binary);
						if (Position != 0 | Position != 0)
						{
							// blnValid is reset for each section. It is cleared by missing main
							// bar data, here or in Set_Beam_Arrangement, and only decides whether
							// a uniform section is kept.
							blnValid = true;
							Params = Strings.Split(Strings.Replace(strLine, "\"", "", 1, -1, CompareMethod.Binary), " ", -1, CompareMethod.Binary);

							Stb.StbBeam = (RC_Beam_Array.RC_Beam[]) Utils.CopyArray(Stb.StbBeam, new RC_Beam_Array.RC_Beam[checked(Microsoft.VisualBasic.Information.UBound(Stb.StbBeam, 1) + 1 + 1)]);

							blnWork = true;
							int intCount = Microsoft.VisualBasic.Information.UBound(Params, 1);
							for (ii = 1; ii <= intCount; ii++)
							{
								// workBeam is recreated on every attribute, so after the header it
								// is a fresh four-slot array for this section.
								workBeam = new RC_Beam_Array.RC_Beam[4];
								// lngIndex keeps this section's entry index after the loop; the
								// figure line later reads the header data back from it.
								lngIndex = Microsoft.VisualBasic.Information.UBound(Stb.StbBeam, 1);
								int intIndex = checked((int)lngIndex);
								data = Strings.Split(Params[ii], "=", -1, CompareMethod.Binary);
								switch (data[0])
								{
									case "name":
										StbBeam[intIndex].strName = data[1];
										// With Working_Array.blnCheckState set, an attached
										// debugger stops when this name is read, before floor is
										// prepended.
										if (Working_Array.blnCheckState)
										{
											if (StbBeam[intIndex].strName == "CG11")
											{
												System.Diagnostics.Debugger.Break();
											}
										}
										break;
									case "floor":
										StbBeam[intIndex].strName = data[1] + StbBeam[intIndex].strName;
										break;
									case "isFoundation":
										// The comparison ignores case. Values other than true or
										// false leave strFundation unchanged.
										strFlag = Strings.StrConv(data[1], VbStrConv.Uppercase, 0);
										if (strFlag == "TRUE")
										{
											StbBeam[intIndex].strFundation = "TRUE";
										}
										else if (strFlag == "FALSE")
										{
											StbBeam[intIndex].strFundation = "FALSE";
										}
										break;
									// A value without digits sets the error flag (return 3) and
									// marks the section invalid instead of throwing. Otherwise the
									// diameter, e.g. 25 from D25, is also used for the three other
									// main bar diameter fields.
									case "D_reinforcement_main":
										strValue = Regex.Replace(data[1], "[^0-9]", "");
										if (strValue == "")
										{
											blnError = true;
											blnValid = false;
										}
										else
										{
											StbBeam[intIndex].intUR_Diameter = Conversions.ToInteger(strValue);
											StbBeam[intIndex].intUR_Sub_Diameter = StbBeam[intIndex].intUR_Diameter;
											StbBeam[intIndex].intBR_Sub_Diameter = StbBeam[intIndex].intUR_Diameter;
											StbBeam[intIndex].intBR_Diameter = StbBeam[intIndex].intUR_Diameter;
										}
										break;
									case "D_stirrup":
										strValue = Regex.Replace(data[1], "[^0-9]", "");
										StbBeam[intIndex].intStar_wrap_Diameter = Conversions.ToInteger(strValue);
										break;
									case "D_reinforcement_web":
										strValue = Regex.Replace(data[1], "[^0-9]", "");
										StbBeam[intIndex].intStomach_Diameter = Conversions.ToInteger(strValue);
										break;
									case "D_bar_spacing":
										strValue = Regex.Replace(data[1], "[^0-9]", "");
										StbBeam[intIndex].intWidth_stop_Diameter = Conversions.ToInteger(strValue);
										break;
									case "strength_concrete":
										StbBeam[intIndex].strStrength_concrete = data[1];
										break;
									case "strength_reinforcement_main":
										StbBeam[intIndex].strSyukin_Kind = data[1];
										break;
									case "strength_reinforcement_2nd_main":
										break;
									case "strength_stirrup":
										StbBeam[intIndex].strStar_wrap_Kind = data[1];
										break;
									case "strength_reinforcement_web":
										StbBeam[intIndex].strHara_Kind = data[1];
										break;
									case "strength_bar_spacing":
										StbBeam[intIndex].strHabatome_Kind = data[1];
										break;
									case "depth_cover_left":
										if (Working_Array.blnCheckState && StbBeam[intIndex].strName == "FG5A")
										{
											System.Diagnostics.Debugger.Break();
										}
										// Covers below the minimum are raised. For example, a
										// cover of 25 becomes 30, or 40 when isFoundation came
										// earlier on the line as TRUE. isFoundation has to precede
										// the cover attributes to take effect.
										dblCover = dblCover_min;
										strValue = Regex.Replace(data[1], "[^0-9]", "");
										StbBeam[intIndex].dblKaburi_L = Conversions.ToDouble(strValue);
										if (StbBeam[intIndex].strFundation == "TRUE")
										{
											dblCover += 10d;
										}
										if (StbBeam[intIndex].dblKaburi_L < dblCover)
										{
											StbBeam[intIndex].dblKaburi_L = dblCover;
										}
										break;
									// Same clamp as depth_cover_left: the cover is at least 30, or
									// at least 40 for a foundation beam.
									case "depth_cover_right":
										dblCover = dblCover_min;
										strValue = Regex.Replace(data[1], "[^0-9]", "");
										StbBeam[intIndex].dblKaburi_R = Conversions.ToDouble(strValue);
										if (StbBeam[intIndex].strFundation == "TRUE")
										{
											dblCover += 10d;
										}
										if (StbBeam[intIndex].dblKaburi_R < dblCover)
										{
											StbBeam[intIndex].dblKaburi_R = dblCover;
										}
										break;
									case "depth_cover_top":
										dblCover = dblCover_min;
										strValue = Regex.Replace(data[1], "[^0-9]", "");
										StbBeam[intIndex].dblKaburi_Top = Conversions.ToDouble(strValue);
										if (StbBeam[intIndex].strFundation == "TRUE")
										{
											dblCover += 10d;
										}
										if (StbBeam[intIndex].dblKaburi_Top < dblCover)
										{
											StbBeam[intIndex].dblKaburi_Top = dblCover;
										}
										break;
									case "depth_cover_bottom":
										dblCover = dblCover_min;
										strValue = Regex.Replace(data[1], "[^0-9]", "");
										StbBeam[intIndex].dblKaburi_Botom = Conversions.ToDouble(strValue);
										if (StbBeam[intIndex].strFundation == "TRUE")
										{
											dblCover += 10d;
										}
										if (StbBeam[intIndex].dblKaburi_Botom < dblCover)
										{
											StbBeam[intIndex].dblKaburi_Botom = dblCover;
										}
										break;
								}
							}
						}
					}
					else
					{
						if (blnSectionDirect2)
						{
							Params = Strings.Split(Strings.Replace(strLine, "\"", "", 1, -1, CompareMethod.Binary), " ", -1, CompareMethod.Binary);
							// Each position slot starts from the header data stored at lngIndex,
							// so width, depth and bar counts are added on top of the name,
							// diameters and covers.
							workBeam[1] = StbBeam[checked((int)lngIndex)];
							workBeam[2] = StbBeam[checked((int)lngIndex)];
							workBeam[3] = StbBeam[checked((int)lngIndex)];
							int intCount = Microsoft.VisualBasic.Information.UBound(Params, 1);
							for (ii = 1; ii <= intCount; ii++)
							{
								data = Strings.Split(Params[ii], "=", -1, CompareMethod.Binary);
								strValue = Regex.Replace(data[1], "[^0-9]", "");
								switch (data[0])
								{
									case "width_start":
										workBeam[1].dblWide = Conversions.ToDouble(strValue);
										break;
									case "depth_start":
										workBeam[1].dblHight = Conversions.ToDouble(strValue);
										break;
									case "width_center":
										workBeam[2].dblWide = Conversions.ToDouble(strValue);
										break;
									case "depth_center":
										workBeam[2].dblHight = Conversions.ToDouble(strValue);
										break;
									case "width_end":
										workBeam[3].dblWide = Conversions.ToDouble(strValue);
										break;
									case "depth_end":
										workBeam[3].dblHight = Conversions.ToDouble(strValue);
										break;
									// A uniform section gives width and depth without a position.
									// They go to slot 1, the slot a uniform arrangement stores.
									case "width":
										workBeam[1].dblWide = Conversions.ToDouble(strValue);
										break;
									case "depth":
										workBeam[1].dblHight = Conversions.ToDouble(strValue);
										break;
								}
							}
							blnSectionDirect2 = false;
						}

						if (blnSectionDirect1)
						{
							Params = Strings.Split(Strings.Replace(strLine, "\"", "", 1, -1, CompareMethod.Binary), " ", -1, CompareMethod.Binary);
							// pos is expected as the first attribute, so Params[1] holds e.g.
							// pos=CENTER and the remaining attributes start at index 2.
							Position = Strings.InStr(strLine, "<StbSecBeam_Start_Center_End_Section pos=", CompareMethod.Binary);
							if (Position != 0 | Position != 0)
							{
								data = Strings.Split(Params[1], "=", -1, CompareMethod.Binary);
								// An unknown pos value keeps intPos from the previous position
								// line, so its attributes go to that slot.
								switch (data[1])
								{
									case "START":
										intPos = 0;
										break;
									case "CENTER":
										intPos = 1;
										break;
									case "END":
										intPos = 2;
										break;
								}
								long lngCount = Microsoft.VisualBasic.Information.UBound(Params, 1);
								for (jj = 2; jj <= lngCount; jj++)
								{
									data = Strings.Split(Params[checked((int)jj)], "=", -1, CompareMethod.Binary);
									Set_Beam_Arrangement(data, intPos, ref blnError, ref blnValid);
								}
								// START overwrites the last entry, which is the one the header
								// created; CENTER and END each append one more. E.g. a header that
								// made index 5 ends with START at 5, CENTER at 6 and END at 7.
								// START has to come first, because it writes into whatever entry
								// is last.
								switch (intPos)
								{
									case 0:
										workBeam[1].strPosition = "端部_1";
										StbBeam[Microsoft.VisualBasic.Information.UBound(StbBeam, 1)] = workBeam[1];
										break;
									case 1:
										workBeam[2].strPosition = "中央";
										StbBeam = (RC_Beam_Array.RC_Beam[]) Utils.CopyArray(StbBeam, new RC_Beam_Array.RC_Beam[checked(Microsoft.VisualBasic.Information.UBound(StbBeam, 1) + 1 + 1)]);
										StbBeam[Microsoft.VisualBasic.Information.UBound(StbBeam, 1)] = workBeam[2];
										break;
									case 2:
										workBeam[3].strPosition = "端部_2";
										StbBeam = (RC_Beam_Array.RC_Beam[]) Utils.CopyArray(StbBeam, new RC_Beam_Array.RC_Beam[checked(Microsoft.VisualBasic.Information.UBound(StbBeam, 1) + 1 + 1)]);
										StbBeam[Microsoft.VisualBasic.Information.UBound(StbBeam, 1)] = workBeam[3];
										// END clears the flag, so the lines up to the closing tag
										// are not scanned.
										blnSectionDirect1 = false;
										break;
								}
							}
							else
							{
								Position = Strings.InStr(strLine, "<StbSecBeam_Same_Section", CompareMethod.Binary);
								if (Position != 0 | Position != 0)
								{
									intPos = 0;
									long lngCount = Microsoft.VisualBasic.Information.UBound(Params, 1);
									// This tag has no pos attribute, so attributes start at index
									// 1 and all go to slot 1.
									for (jj = 1; jj <= lngCount; jj++)
									{
										data = Strings.Split(Params[checked((int)jj)], "=", -1, CompareMethod.Binary);
										Set_Beam_Arrangement(data, intPos, ref blnError, ref blnValid);
									}
									workBeam[1].strPosition = "全断面";
									// A valid uniform section replaces the header entry. An
									// invalid one is dropped by shrinking the array by one, e.g.
									// from length 6 to 5, which removes the entry the header
									// added.
									if (blnValid)
									{
										StbBeam[Microsoft.VisualBasic.Information.UBound(StbBeam, 1)] = workBeam[1];
									}
									else
									{
										StbBeam = (RC_Beam_Array.RC_Beam[]) Utils.CopyArray(StbBeam, new RC_Beam_Array.RC_Beam[checked(Microsoft.VisualBasic.Information.UBound(StbBeam, 1) - 1 + 1)]);
									}
								}
							}
						}

						switch (strLine)
						{
							case "<StbSecFigure>":
								blnSectionDirect2 = true;
								break;
							case "</StbSecFigure>":
								blnSectionDirect2 = false;
								break;
							case "<StbSecBar_Arrangement>":
								blnSectionDirect1 = true;
								break;
							case "</StbSecBar_Arrangement>":
								blnSectionDirect1 = false;
								blnWork = false;
								break;
						}
					}
					NoReadWork++;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, MyProject.Forms.Form1.Text);
				// When a debugger is attached, it also stops here after the message is shown.
				if (System.Diagnostics.Debugger.IsAttached)
				{
					System.Diagnostics.Debugger.Break();
				}
				intReturnCode = 1;
				return intReturnCode;
			}
			// Code 3 is returned after the whole file was scanned; the sections already read stay
			// in StbBeam.
			if (blnError)
			{
				return 3;
			}
			return intReturnCode;
		}

		/// <summary>
		/// Writes one bar arrangement attribute into workBeam slot intPos + 1, so positions 0, 1
		/// and 2 map to slots 1, 2 and 3. Keys not listed are ignored.
		/// </summary>
		private static void Set_Beam_Arrangement(string[] data, int intPos, ref bool blnError, ref bool blnValid)
		{
			string strValue;
			int intTarget = checked(intPos + 1);
			switch (data[0])
			{
				case "count_main_top_1st":
					// A zero top main bar count is treated as missing: the error and invalid flags
					// are set, and the count is not stored.
					if (Conversions.ToInteger(data[1]) == 0)
					{
						blnError = true;
						blnValid = false;
					}
					else
					{
						workBeam[intTarget].intUR_Number = Conversions.ToInteger(data[1]);
					}
					break;
				case "count_main_top_2nd":
					workBeam[intTarget].intUR_Sub_Number = Conversions.ToInteger(data[1]);
					break;
				case "count_main_bottom_1st":
					workBeam[intTarget].intBR_Number = Conversions.ToInteger(data[1]);
					break;
				case "count_main_bottom_2nd":
					workBeam[intTarget].intBR_Sub_Number = Conversions.ToInteger(data[1]);
					break;
				case "count_stirrup":
					// count_stirrup is stored reduced by 2, e.g. 4 gives 2.
					workBeam[intTarget].intSub_Star_wrap_Number = checked(Conversions.ToInteger(data[1]) - 2);
					break;
				case "pitch_stirrup":
					strValue = Regex.Replace(data[1], "[^0-9]", "");
					workBeam[intTarget].intStar_wrap_Pitch = Conversions.ToInteger(strValue);
					break;
				case "count_web":
					// count_web is halved and rounded with Math.Round's default to-even rule: 4
					// gives 2, 6 gives 3, 5 gives 2 because 2.5 rounds to 2, and 3 gives 2.
					workBeam[intTarget].intStomach = checked((int)Math.Round(Conversions.ToInteger(data[1]) / 2d));
					break;
				case "count_bar_spacing":
					break;
				case "pitch_bar_spacing":
					strValue = Regex.Replace(data[1], "[^0-9]", "");
					workBeam[intTarget].intWidth_stop_Pitch = Conversions.ToInteger(strValue);
					break;
			}
		}

		/// <summary>
		/// Classifies three widths; the height arguments do not affect the result. It returns 4
		/// when all three widths differ, 2 when only the first differs, 1 when the first equals the
		/// second, and 3 when only the first and third match. E.g. (300,300,350) gives 1,
		/// (300,350,350) gives 2, (300,350,300) gives 3 and (300,350,400) gives 4.
		/// </summary>
		private static int Judgment(double dblWide_1, double dblHight_1, double dblWide_2, double dblHight_2, double dblWide_3, double dblHight_3)
		{
			if (dblWide_1 != dblWide_2 & dblWide_1 != dblWide_3)
			{
				if (dblWide_2 != dblWide_3)
				{
					return 4;
				}
				return 2;
			}
			if (dblWide_1 == dblWide_2)
			{
				return 1;
			}
			if (dblWide_1 == dblWide_3)
			{
				return 3;
			}
			return 0;
		}
	}
}
