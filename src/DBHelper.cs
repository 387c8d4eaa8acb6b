/*
 * Adjusts DataTable contents in place and turns a dynamic property bag into SqlCommand parameters.
 * setCmdParamsFromObject adds one '@'-prefixed parameter per key and picks the conversion from the
 * value's runtime type and the key's name. Date keys go through DateTimeHelper.setDateTimeValue.
 * ToDBNull turns null into DBNull.Value, and StringToDBNull does the same for null or empty
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

public class DBHelper
{
    /// <summary>
    /// Trims string cells in place and returns the same table; DBNull cells are skipped so they
    /// stay null, and non-string columns are left untouched.
    /// </summary>
    public static DataTable trimTable(DataTable dt)
    {
        foreach (DataRow dr in dt.Rows)
        {
            foreach (DataColumn dc in dt.Columns)
            {
                if (dc.DataType == typeof(string) && !dr.IsNull(dc))
                {
                    dr[dc] = dr[dc].ToString().Trim();
                }
            }
        }

        return dt;
    }

    public static DataTable replaceDateTimeColumnWithTimeStamp(DataTable dt)
    {
        // The columns are copied to a list first because adding to dt.Columns while enumerating it
        // would throw; each DateTime column gains a string column named with a 'new' suffix, so
        // adDate gets adDatenew.
        foreach (DataColumn dc in dt.Columns.Cast<DataColumn>().ToList())
        {
            if (dc.DataType == typeof(System.DateTime))
            {
                dt.Columns.Add(dc.ColumnName + "new", typeof(string));  
            }
        }

        return dt;
    }

    public static bool HasColumn(DataTable data, string columnName)
    {
        if (data == null || string.IsNullOrEmpty(columnName))
        {
            return false;
        }
        foreach (DataColumn column in data.Columns)
        {
            // Uses a case-insensitive ordinal match, so 'acname' finds a column named acName.
            if (columnName.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    public static DataTable changeDate(DataTable dt)
    {
        return dt;
    }




    /// <summary>
    /// Returns DBNull.Value when value is null. The reason is that the SqlClient cannot handle
    /// values that are null
    /// </summary>
    public static object ToDBNull(object value)
    {
        if (null != value)
            return value;
        return DBNull.Value;
    }

    public static object StringToDBNull(string value)
    {
        // Empty strings become DBNull too, so an empty value can never reach the database as ''.
        if (String.IsNullOrEmpty(value))
            return DBNull.Value;

        return value;
    }

    /// <summary>
    /// Maps an ExpandoObject to a SQL command parameters
    /// </summary>
    /// <param name="original">sql command</param>
    /// <param name="customObject">expando Object (c# object that has both json object parameters and dynamic member functions like 
    /// getLocalizedString etc.)</param>
    public static void setCmdParamsFromObject(SqlCommand original, dynamic customObject)
    {
        // Unless the object implements IDictionary<string, object>, as ExpandoObject does, this
        // throws InvalidCastException before any parameter is added.
        IDictionary<string, object> expandoDict = (IDictionary<string, object>)customObject;

        foreach (var entry in expandoDict)
        {
            try
            {
                // A null value makes GetType throw, and the catch then adds that key as DBNull;
                // values of types not listed here, such as bool, get no parameter at all.
                if (entry.Value.GetType() == typeof(System.String))
                {
                    // depends on Json library - but datetime fields must be parsed as strings and then converted
                    if (entry.Key.StartsWith("ad"))
                    {
                        // Keys starting with 'ad' are treated as dates, and this is checked before
                        // 'List', so 'adList' counts as a date. 'UTC1700000000' becomes local
                        // time, '' yields null and so DBNull, and non-numeric text throws and ends
                        // as DBNull.
                        original.Parameters.AddWithValue("@" + entry.Key, DBHelper.ToDBNull(DateTimeHelper.setDateTimeValue((System.String)entry.Value, null)));
                    }
                    else if (entry.Key.Contains("List"))
                    {
                        string notEncodedString = (System.String)entry.Value;
                        // Turns the two characters backslash and r into a real carriage return.
                        notEncodedString = notEncodedString.Replace(@"\r", "\r");
                        original.Parameters.AddWithValue("@" + entry.Key, DBHelper.StringToDBNull(notEncodedString));
                    }
                    else
                    {
                        original.Parameters.AddWithValue("@" + entry.Key, DBHelper.StringToDBNull(((System.String)entry.Value)));
                    }
                }
                else if (entry.Value.GetType() == typeof(System.Int32))
                {
                    // depends on Json library
                    original.Parameters.AddWithValue("@" + entry.Key, DBHelper.ToDBNull(entry.Value));
                }
                else if (entry.Value.GetType() == typeof(System.Int64))
                {
                    // depends on Json library
                    original.Parameters.AddWithValue("@" + entry.Key, DBHelper.ToDBNull(entry.Value));
                }
                else if (entry.Value.GetType() == typeof(System.Double))
                {
                    // depends on Json library
                    original.Parameters.AddWithValue("@" + entry.Key, DBHelper.ToDBNull(entry.Value));
                }
                else if (entry.Value.GetType() == typeof(System.Decimal))
                {
                    // depends on Json library
                    original.Parameters.AddWithValue("@" + entry.Key, DBHelper.ToDBNull(entry.Value));
                }
            }
            catch (Exception)
            {
                // Any failure while converting or adding falls back to DBNull, so the failing key
                // still gets a parameter.
                original.Parameters.AddWithValue("@" + entry.Key, DBNull.Value);
            }
        }
    }

}
