/*
 * Parses one tab-separated settings row into a layer operation and splits its text column into
 * attribute values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Consulting.C3D.Genio2D
{
    /// <summary>
    /// One letter per operation code in the settings file; Commands handles every code except F.
    /// </summary>
    public enum OperationTypeEnum { A, B, C, D, E, F, G }

    public class LayerOperationItem
    {
        public string StringCodeMask { get; set; }
        public string LayerName { get; set; }
        public string BlockName { get; set;}
        public string TextString { get; set; }
        public OperationTypeEnum OperationType { get; set; }
        public string OperationValue { get; set; }

        public LayerOperationItem(string inputString)
        {
            // Columns are 0 mask, 1 layer, 3 block, 4 operation code, 5 text and 6 value. Column 2
            // is not read, and a row with fewer than seven columns throws.
            string[] vals = inputString.Split('\t');
            this.StringCodeMask = vals[0];
            this.LayerName = vals[1];
            this.BlockName = vals[3];
            this.TextString = vals[5];
            string myControlOperation = vals[4];
            // Enum.Parse is case-sensitive here, so the code must be one of the letters A to G as
            // written; anything else throws.
            this.OperationType = (OperationTypeEnum)Enum.Parse(typeof(OperationTypeEnum), myControlOperation);
            this.OperationValue = vals[6];
        }

        public List<string> GetStringValues()
        {
            List<string> retval = new List<string>();
            if (this.TextString.Trim() != "")
            {
                if (this.TextString.Contains(","))
                {
                    // Only the whole string is trimmed, not each piece, so "a, b" yields "a" and "
                    // b".
                    retval = TextString.Trim().Split(',').ToList();
                }
                else
                {
                    retval.Add(this.TextString.Trim());
                }
            }

            return retval;
        }
    }
}
