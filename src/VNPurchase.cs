using System;

namespace DradaTor
{
	class VNPurchase
	{
		/// <returns>The date moved on by a number of months</returns>
		public static DateTime GetNextDate(int iMonths, DateTime dtDate)
		{
			return dtDate.AddMonths(iMonths);
		}
	}
}
