using System;
using System.Data.SqlClient;

using Dapper;

/// <summary>
/// Writes one row per query execution. When a transaction is given, it must belong to conn.
/// </summary>
public static class DbLogger
{
    // Method to log entries to tVT_Log
    public static void LogToDb(SqlConnection conn, string queryName, long elapsedMs, string error, bool success, SqlTransaction sqlTransaction = null)
    {
        string insertLogQuery = @"
            INSERT INTO tVT_Log (adFieldDA, acFieldSA, anFieldNA, acFieldSC, acFieldSD)
            VALUES (@adFieldDA, @acFieldSA, @anFieldNA, @acFieldSC, @acFieldSD)";
        // Dapper binds the anonymous object's properties to the @ parameters by name. success is
        // stored as the text "True" or "False".
        conn.Execute(insertLogQuery, new
        {
            adFieldDA = DateTime.Now,  // Current timestamp
            acFieldSA = queryName,     // Query name
            anFieldNA = elapsedMs,     // Execution time in milliseconds
            acFieldSC = error,       // Error message (null if no error)
            acFieldSD = success.ToString()         // Success status (true/false)
        }, sqlTransaction);         // Transaction (null if not using a transaction)
    }
}
