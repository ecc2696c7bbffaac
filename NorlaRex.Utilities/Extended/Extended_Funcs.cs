/*
 * Converts values to and from database field form: the bool and nullable DateTime extensions give
 * an object for a parameter, with DBNull standing for a missing date. The o methods read a field
 * back, mapping DBNull to false or to a null date. DoubleEx rounds a double to the nearest
 * integer, sending halves to the even neighbour.
 */
using System;
using System.Web.UI.WebControls;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace NorlaRex.Utilities.Extended
{
    public static class BoolEx
    {
        public static object AssignCheckDBNull(this bool str)
        {
            return (str);
        }
        public static bool o(dynamic obj)
        {
            var retval = false;
            if (System.DBNull.Value.Equals(obj))
                retval = false;
            else
                retval = (bool)obj;
            return (retval);
        }
    }

    public static class DateTimeEx
    {
        public static object AssignCheckDBNull(this DateTime? data)
        {
            // A null DateTime? gives an empty string from ToString, so that case yields
            // DBNull.Value.
            var str = data.ToString();
            if (string.IsNullOrEmpty(str))
            {
                return DBNull.Value;
            }
            else
            {
                return data;
            }
        }
        public static DateTime? o(dynamic dyn)
        {
            DateTime? retVal = new DateTime?();
            if (!System.DBNull.Value.Equals(dyn))
                retVal = (DateTime?)dyn;
            return (retVal);
        }
    }

    public static class DoubleEx
    {
        //Arrondi à l'entier supérieur ou inférieur
        public static int Arrondi(this double dbl)
        {
            // Truncation picks the branch: 2.5 truncates to 2, even, 0.5 is not above 0.5, gives
            // 2; 3.5 truncates to 3, odd, gives 4; -3.5 gives -4.
            if (((int)dbl) % 2 == 0)
            {   // Pair
                if (Math.Abs(dbl - (int)dbl) > 0.5)
                    return (int)dbl + Math.Sign(dbl);
                else
                    return (int)dbl;
            }
            else
            {   // Impair
                if (Math.Abs(dbl - (int)dbl) >= 0.5)
                    return (int)dbl + Math.Sign(dbl);
                else
                    return (int)dbl;
            }
        }
    }

    class GenericEx
    {
        public object ConvertToDBField<T>(T FieldType, dynamic dyn)
        {
            return (true);
        }
    }
}
