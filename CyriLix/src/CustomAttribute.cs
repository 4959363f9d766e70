using System;
using System.Text;

namespace CyriLix
{
    /// <summary>
    /// Name=Value pair associated with the digital license.
    /// </summary>
    /// <include file='Comments.xml' path='CLASSES/CustomAttr/InVersion/*'/>
    public class CustomAttribute 
    {
        /// <summary>
        /// Separates name from value in ToString and in the single-string constructor. Both must
        /// use the same character for an attribute to read back as written.
        /// </summary>
        private const char delim = '\xFF';

        private string key;
        private string val;

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get {return key;}
            set {key = value;}
        }
        /// <summary>
        /// Value
        /// </summary>
        public string Value
        {
            get {return val;}
            set {val = value;}
        }

        /// <summary>
        /// Creates new custom attribute
        /// </summary>
        public CustomAttribute()
        {
        }
        /// <summary>
        /// Creates new custom attribute
        /// </summary>
        /// <param name="k">Name</param>
        /// <param name="v">Value</param>
        public CustomAttribute(string k, string v)
        {
            key = k;
            val = v;
        }
        /// <summary>
        /// Creates new custom attribute
        /// </summary>
        /// <param name="k">Name and(or) value delimited by \xFF character in the string.</param>
        public CustomAttribute(string k)
        {
            // Only exactly two parts count as name and value. With no delimiter, or with a name or
            // value that itself holds it, the whole string becomes the name and the value is
            // empty.
            string [] values = k.Split(delim);
            if (values != null && values.Length == 2)
            {
                key = values[0];
                val = values[1];
            }
            else
            {
                key = k;
                val = "";
            }
        }

        /// <summary>
        /// Converts class instance to string. Method is used mostly internally
        /// by licensing engine.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A null name yields an empty string. A null value is written as nothing, so it reads
            // back as "".
            if (key == null)
                return "";
            StringBuilder sb = new StringBuilder();
            sb.Append(key);
            sb.Append(delim);
            sb.Append(val);
            return sb.ToString();
        }

        /// <summary>
        /// Compares attributes
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override bool Equals(object o)
        {
            if (o is CustomAttribute)
            {
                CustomAttribute x = (CustomAttribute)o;
                // Ordinal string comparison. Two null names or values compare equal.
                if (x.key == key && x.val == val)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Redefined to get rid of compiler warning
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode ();
        }
    }
}
