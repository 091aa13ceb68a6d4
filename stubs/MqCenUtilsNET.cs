// Stand-in for MqCenUtilsNET (Census's value helpers): a database value, or the type's empty value for NULL
// (and for text that does not parse), as DradaTor.MqCenUtilsTemp does.
using System;

namespace MqCenUtilsNET
{
	public static class MqCenUtils
	{
		public static string IfNull(object value)
		{
			return value == null || value is DBNull ? "" : value.ToString();
		}

		public static int IfNullL(object value)
		{
			int iValue;
			int.TryParse(IfNull(value), out iValue);
			return iValue;
		}

		public static decimal IfNullCurrency(object value)
		{
			decimal dValue;
			decimal.TryParse(IfNull(value), out dValue);
			return dValue;
		}

		public static DateTime IfNullDate(object value)
		{
			DateTime dtValue;
			DateTime.TryParse(IfNull(value), out dtValue);
			return dtValue;
		}
	}
}
