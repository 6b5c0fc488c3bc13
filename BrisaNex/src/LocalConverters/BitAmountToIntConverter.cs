/*
 * Maps each listed BitAmount value to its position, 1 to 9, in the switch's order, so bits167
 * gives 1 and bits431 gives 9.
 */
using BrisaNex.Infrastructure.GeneratingKey;

namespace BrisaNex.LocalConverters
{
	public static class BitAmountToIntConverter
	{
		#region Methids

		public static int ConvertToInt(this BitAmount count)
		{
			switch (count)
			{
				case BitAmount.bits167:
					return 1;
				case BitAmount.bits173:
					return 2;
				case BitAmount.bits179:
					return 3;
				case BitAmount.bits191:
					return 4;
				case BitAmount.bits233:
					return 5;
				case BitAmount.bits257:
					return 6;
				case BitAmount.bits307:
					return 7;
				case BitAmount.bits367:
					return 8;
				case BitAmount.bits431:
					return 9;

				// Any unlisted value, including an int cast to BitAmount outside the defined
				// members, returns 6, the same as bits257, rather than throwing.
				default:
					return 6;
			}
		}

		#endregion
	}
}
