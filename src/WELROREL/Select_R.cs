using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace WELROREL
{
	[StandardModule]
	internal sealed class Select_R
	{
		public static double b(int intType, int intSize)
		{
			double result;
			// Unknown category codes return 0.
			switch (intType)
			{
			case 0:
			case 1:
			{
				int num = intSize;
				if (num <= 16)
				{
					result = 3.0;
					return result;
				}
				// Sizes 17, 18, 39, 40 and anything above 41 match no range here and fall through
				// to 0.
				if (num >= 19 && num <= 38)
				{
					result = 4.0;
					return result;
				}
				if (num == 41)
				{
					result = 5.0;
					return result;
				}
				break;
			}
			case 2:
				result = 5.0;
				return result;
			}
			result = 0.0;
			return result;
		}
	}
}
