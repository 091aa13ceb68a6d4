/*
 * Converts database-style row values into ints, strings and decimals, treating null and DBNull as
 * missing. Each converter first asks IsNullValue, then falls back to 0 or an empty string when the
 * value is missing or conversion throws. Exceptions are logged through MqEventLog rather than
 * rethrown.
 */
using System;
using MqUtilsNET;

namespace DradaTor
{
    class MqCenUtilsTemp
    {
        #region IfNull
        /// <summary>
        /// makes sure a null value is not passed
        /// </summary>
        /// <param name="rowVal">value</param>
        /// <returns>value or zero</returns>
        public static int IfNullL(object rowVal)
        {
            int retval = 0;
            try
            {
                if (!IsNullValue(rowVal))
                {
                    // Parses the value's text, so a boxed int 5 or the string "5" gives 5. Text
                    // such as "5.5", or a number outside int range, throws, and the method logs it
                    // and returns 0.
                    retval = int.Parse(rowVal.ToString());
                }
                return retval;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return retval;
            }
        }

        /// <summary>
        /// this function kills a null value
        /// </summary>
        /// <param name="rowVal"></param>
        /// <returns></returns>
        public static string IfNull(object rowVal)
        {
            string retval = "";
            try
            {
                if (!IsNullValue(rowVal))
                {
                    retval = rowVal.ToString();
                }
                return retval;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return retval;
            }
        }

        /// <summary>
        /// this function like the others kills nulls
        /// </summary>
        /// <param name="rowVal"></param>
        /// <returns></returns>
        public static decimal IfNullCurrency(object rowVal)
        {
            decimal retval = 0;
            try
            {
                bool gotNum = false;
                if (!IsNullValue(rowVal))
                {
                    try
                    {
                        // This unboxing succeeds only when the object is exactly a boxed decimal.
                        // Any other type throws, the empty catch swallows it, and gotNum stays
                        // false.
                        retval = (decimal)rowVal;
                        gotNum = true;
                    }
                    catch { }
                    if (!gotNum)
                    {
                        // The fallback only works for a boxed double. A boxed int or float throws
                        // here and reaches the outer catch, which logs and returns 0.
                        double dTemp = (double)rowVal;
                        retval = Convert.ToDecimal(dTemp);
                    }
                }
                return retval;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return retval;
            }
        }
        #endregion

        public static bool IsNullValue(object rowVal)
        {
            try
            {
                bool currVal = false;
                if (rowVal == null)
                {
                    currVal = true;
                }
                else if (rowVal is System.DBNull)
                {
                    currVal = true;
                }
                return currVal;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                // If an unexpected exception occurs, the value is reported as not null.
                return false;
            }
        }
    }
}
