/*
 * Wraps Dapper's Query<T> so that, after rows are mapped, every public string property of each
 * result object that can be both read and written is trimmed in place; null strings stay null.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using static Dapper.SqlMapper;

namespace VetWebApi.Dapper
{
    /// <summary>
    /// This is extended to Trim all string properties in objects
    /// </summary>
    public static class DapperExtensions
    {
       /// <summary>
       /// Executes a query and automatically trims any string result.
       /// </summary>
        public static IEnumerable<T> Query<T>(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null,
            bool buffered = true, int? commandTimeout = null, CommandType? commandType = null)
        {
            // global:: is needed because inside the VetWebApi.Dapper namespace a bare Dapper would
            // resolve to this namespace.
            var results = global::Dapper.SqlMapper.Query<T>(cnn, sql, param, transaction, buffered, commandTimeout, commandType);
            // ToList loads all rows even when buffered is false, since the trimming walks the
            // whole list.
            return TrimStrings<T>(results.ToList());
        }

        

        private static IEnumerable<T> TrimStrings<T>(IList<T> objects)
        {
            // Only properties of T itself are touched, so for a scalar T such as string nothing
            // matches and values come back untrimmed. Example: a property holding "  Rex " becomes
            // "Rex".
            var stringProperties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.PropertyType == typeof(string) && x.CanRead && x.CanWrite);

            foreach (var property in stringProperties)
            {
                foreach (var o in objects)
                {
                    // Trim the strings
                    var trimmed = ((string)property.GetValue(o)).SafeTrim();
                    // And write them back
                    property.SetValue(o, trimmed);
                }
            }

            return objects;
        }

        private static string SafeTrim(this string source)
        {
            if (source == null)
                return null;

            return source.Trim();
        }
    }
}
