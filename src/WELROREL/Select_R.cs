/*
 * Maps a type code and a size to a value, returning 0.0 for any combination not matched below.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace WELROREL
{
	[StandardModule]
	internal sealed class Select_R
	{
		public static double b(int intType, int intSize)
		{
			switch (intType)
			{
			case 0:
			case 1:
			{
				if (intSize <= 16)
				{
					return 3.0;
				}
				if (intSize >= 19 && intSize <= 38)
				{
					return 4.0;
				}
				if (intSize == 41)
				{
					return 5.0;
				}
				// Types 0 and 1 with sizes 17, 18, 39, 40 or above 41 reach here and get 0.0.
				break;
			}
			case 2:
				return 5.0;
			}
			return 0.0;
		}
	}
}
