/*
 * Builds a URL query string from an object's public properties. Null input gives null and an
 * object without properties gives an empty string; otherwise the result is "?" followed by
 * name=value pairs joined by "&".
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace VetWebApi.Helpers
{
    public static class PropertyHelper
    {
        public static string GenerateProperties(object data)
        {
            if (data == null)
            {
                return null;
            }

            var mylist = data.GetType().GetProperties();
            var posted = new Dictionary<string, object>();
            var result = string.Empty;

            foreach (var p in mylist)
            {
                var value = p.GetValue(data, null);
                posted.Add(p.Name, value);

                if (!string.IsNullOrEmpty(result))
                {
                    result += "&";
                }
                else
                {
                    result = "?";
                }

                // Nullable DateTime values are written as yyyy-MM-dd and strings are URL-encoded,
                // while names and other types use ToString as is, and a null value leaves the
                // value empty. Example: Id=5, Name="a b" gives ?Id=5&Name=a+b.
                if (p.PropertyType == typeof(DateTime?) && value != null)
                {
                    value = DateTime.Parse(value.ToString()).ToString("yyyy-MM-dd");
                }

                if (p.PropertyType == typeof(string) && value != null)
                {
                    value = HttpUtility.UrlEncode(value.ToString());
                }

                result += p.Name + "=" + (value != null ? value.ToString() : null);
            }

            return result;
        }
    }
}
