using System;
using System.Data.SqlClient;
using Microsoft.Win32;

namespace Common
{
    public static class RegistryUtil
    {
        /// <summary>
        /// Registry key that holds the address of this installation's SQL Server.
        /// </summary>
        public const string KeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\VetWebApi";

        /// <summary>
        /// Connection to the SQL Server named by the DataSource value of KeyName. With
        /// sqlAuthentication the caller supplies the SQL login; otherwise Windows
        /// authentication is used.
        /// </summary>
        public static SqlConnectionStringBuilder GetConnectionStringBuilderFromRegistry(bool sqlAuthentication)
        {
            var dataSource = Registry.GetValue(KeyName, "DataSource", null) as string;
            if (String.IsNullOrEmpty(dataSource))
            {
                throw new InvalidOperationException("The registry value " + KeyName + "\\DataSource is not set.");
            }
            return new SqlConnectionStringBuilder { DataSource = dataSource, IntegratedSecurity = !sqlAuthentication };
        }
    }
}
