/*
 * Holds a list of field ID/value entries, built from CMqField objects or by parsing a URL-encoded
 * delimited string, and writes them back as "id=value" text. Load replaces the whole list, and Add
 * appends to it. Lookups go by caption, or in GetValue by numeric ID when the key parses as an
 * integer. Errors in Load and GetValue are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Web;
using MqDBTools404;


namespace DradaTor.Temp2019
{
    public class FieldValueCollection
    {
        /// <summary>
        /// Splits each "id=value" piece in Parse.
        /// </summary>
        static char equal = '=';
        private List<FieldValue> _lstFldValues;
        private Hashtable m_FldVals;

        public FieldValueCollection()
        {
            _lstFldValues = new List<FieldValue>();
        }

        public int Count
        {
            get { return _lstFldValues.Count; }
        }

        /// <summary>
        /// A null field is ignored without notice, and the entry's GlobalID comes from the field's
        /// original caption.
        /// </summary>
        public void Add(CMqField oFld, object Value)
        {
            if (oFld != null)
            {
                FieldValue oFieldVal = new FieldValue();
                oFieldVal.GlobalID = oFld.OriginalFieldCaption;
                oFieldVal.ID = oFld.FieldID;
                oFieldVal.Value = Value;
                _lstFldValues.Add(oFieldVal);
            }
        }

        /// <summary>
        /// Appends as given, with no check for duplicate IDs or captions.
        /// </summary>
        public void Add(List<FieldValue> fieldValues)
        {
            _lstFldValues.AddRange(fieldValues);
        }

        public bool Exists(string fldGID)
        {
            // Compares with the current culture and ignores case, so "Name" matches "NAME".
            return _lstFldValues.Exists(x => string.Equals(x.GlobalID, fldGID, StringComparison.CurrentCultureIgnoreCase));
        }

        public FieldValue Find(string fldGID)
        {
            // Returns the first entry that matches, or null if none does.
            return _lstFldValues.Find(x => string.Equals(x.GlobalID, fldGID, StringComparison.CurrentCultureIgnoreCase));
        }

        public string ToStringIDs()
        {
            string[] arrFldVals = new string[_lstFldValues.Count];
            MqUtilsNET.VNString oStr = new MqUtilsNET.VNString();
            for (int i = 0; i < _lstFldValues.Count; i++)
            {
                FieldValue oFldVal = _lstFldValues[i];
                // For example, ID 5 with value "x" becomes "5=" followed by the encoded "x";
                // entries are then joined with ';'.
                arrFldVals[i] = oFldVal.ID + "=" + MqUtilsNET.VNString.PropStringEncode(oFldVal.Value.ToString());
            }

            return String.Join(";", arrFldVals);
        }

        public bool Load(string sFldVals, char sDelim)
        {
            try
            {
                // Decoding happens before splitting. When Parse finds no valid pair it returns
                // null, which leaves an empty list.
                _lstFldValues = Parse(System.Web.HttpUtility.UrlDecode(sFldVals), sDelim) ?? new List<FieldValue>();
                return true;
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
                return false;
            }
        }
        private static List<FieldValue> Parse(string arguments, char seperator)
        {
            List<FieldValue> lstFldVal = null;
            string[] sFldValues = arguments.Split(seperator);
            foreach (string sFldVal in sFldValues)
            {
                // Pieces that do not split into exactly two parts, such as "7" or "a=b=c", are
                // skipped.
                string[] idFldValue = sFldVal.Split(equal);
                if (idFldValue.Length == 2)
                {
                    // A non-numeric ID makes Convert.ToInt32 throw, and Load catches that.
                    // GlobalID is not set here, so caption lookups never match parsed entries.
                    FieldValue oFldVal = new FieldValue() { ID = Convert.ToInt32(idFldValue[0]), Value = idFldValue[1] };
                    if (lstFldVal == null)
                    {
                        lstFldVal = new List<FieldValue>();
                    }
                    lstFldVal.Add(oFldVal);
                }
            }
            return lstFldVal;
        }



        public string GetValue(string sFieldGID)
        {
            string Value = string.Empty;
            try
            {
                FieldValue oFldVal = null;
                int idField = 0;
                // "12" matches ID 12; any other key is compared with GlobalID exactly and with
                // case. If nothing matches, an empty string is returned.
                if (Int32.TryParse(sFieldGID, out idField))
                {
                    oFldVal = _lstFldValues.Where(fld => fld.ID == idField).FirstOrDefault();
                    if (oFldVal != null)
                    {
                        Value = oFldVal.Value.ToString();
                    }
                }
                else
                {
                    oFldVal = _lstFldValues.Where(fld => fld.GlobalID == sFieldGID).FirstOrDefault();
                    if (oFldVal != null)
                    {
                        Value = oFldVal.Value.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
            }

            return Value;
        }
    }
}
