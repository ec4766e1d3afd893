/*
 * Runs a query on a given connection and collects the first column of every row as ints, leaving
 * the connection open or closed as it found it. Values are bound in order as @p0, @p1 and so on.
 */
namespace RalmeZa.Service
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    // Runs SQL whose first column is an id on the connection that a controller hands in.
    internal static class SqlIds
    {
        public static List<int> Query(DbConnection connection, string sql, params object[] values)
        {
            // Only a connection this method opens is closed again, so a caller holding one open
            // keeps it open.
            bool wasClosed = connection.State == ConnectionState.Closed;
            if (wasClosed)
            {
                connection.Open();
            }
            try
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                    {
                        DbParameter parameter = command.CreateParameter();
                        // The names p0, p1, … follow the order of values and match @p0, @p1 in the
                        // SQL text.
                        parameter.ParameterName = "p" + i;
                        parameter.Value = values[i];
                        command.Parameters.Add(parameter);
                    }
                    var ids = new List<int>();
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Convert.ToInt32 accepts any numeric column type, such as a bigint
                            // id; a DBNull value throws.
                            ids.Add(Convert.ToInt32(reader[0]));
                        }
                    }
                    return ids;
                }
            }
            finally
            {
                // Runs even when the query throws, so a connection opened here is not left open.
                if (wasClosed)
                {
                    connection.Close();
                }
            }
        }
    }
}
