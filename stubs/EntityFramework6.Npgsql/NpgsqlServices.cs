// Stand-in for the EntityFramework6.Npgsql package (EF6's PostgreSQL provider), which no registry here serves.
// EF's own SQL Server provider writes each command; this class rewrites its SQL for PostgreSQL and runs it
// through Npgsql. operators.sql, loaded with the schema, lets PostgreSQL compare the 0 and 1 that EF writes
// with boolean columns.
namespace Npgsql
{
    using System;
    using System.Data.Common;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Core.Common.CommandTrees;
    using System.Data.Entity.SqlServer;
    using System.Text.RegularExpressions;

    public class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();
        private const string ManifestToken = "2008";

        /// <summary>
        /// Gives a fixed token whatever the connection, unlike the EntityFramework6.Npgsql
        /// provider, which takes it from the PostgreSQL server's version.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return ManifestToken;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SqlProviderServices.Instance.GetProviderManifest(ManifestToken);
        }

        /// <summary>
        /// Gets SQL from EF's SQL Server provider and rewrites the text, unlike
        /// EntityFramework6.Npgsql, which generates PostgreSQL SQL from the command tree itself.
        /// </summary>
        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            DbCommand sqlServerCommand = SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
            var command = new NpgsqlCommand(ToPostgreSql(sqlServerCommand.CommandText));
            foreach (DbParameter parameter in sqlServerCommand.Parameters)
            {
                command.Parameters.Add(new NpgsqlParameter(parameter.ParameterName, parameter.Value) { DbType = parameter.DbType });
            }
            return new CommandDefinition(command);
        }

        public static string ToPostgreSql(string sql)
        {
            // an identity insert reads its key back
            sql = Regex.Replace(sql, @"\s*SELECT \[(\w+)\]\s+FROM [\s\S]*scope_identity\(\)\s*$",
                m => " RETURNING \"" + m.Groups[1].Value.ToLowerInvariant() + "\" AS \"" + m.Groups[1].Value + "\"");
            sql = sql.Replace("[dbo].", "");
            sql = Regex.Replace(sql, @"\[([^\]]+)\]", m => "\"" + m.Groups[1].Value.ToLowerInvariant() + "\"");
            sql = Regex.Replace(sql, @"\bas (bit|datetime2|varbinary\(\w+\))\)", m => "as " + PostgreSqlType(m.Groups[1].Value) + ")", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"^DELETE ", "DELETE FROM ", RegexOptions.Multiline);
            sql = Regex.Replace(sql, @"^INSERT ", "INSERT INTO ", RegexOptions.Multiline);
            Match top;
            while ((top = Regex.Match(sql, @"SELECT (DISTINCT )?TOP \(([^)]+)\) ", RegexOptions.RightToLeft)).Success)
            {
                int end = EndOfSelect(sql, top.Index + top.Length);
                sql = sql.Substring(0, end) + " LIMIT " + top.Groups[2].Value + sql.Substring(end);
                sql = sql.Remove(top.Index, top.Length).Insert(top.Index, "SELECT " + top.Groups[1].Value);
            }
            return sql;
        }

        private static string PostgreSqlType(string sqlServerType)
        {
            switch (sqlServerType.ToLowerInvariant())
            {
                case "bit":
                    return "boolean";
                case "datetime2":
                    return "timestamp";
                default:
                    return "bytea";
            }
        }

        // where the SELECT that starts before `from` ends: at the parenthesis that closes around it, or at the end
        private static int EndOfSelect(string sql, int from)
        {
            int depth = 0;
            for (int i = from; i < sql.Length; i++)
            {
                if (sql[i] == '(')
                {
                    depth++;
                }
                else if (sql[i] == ')' && depth-- == 0)
                {
                    return i;
                }
            }
            return sql.Length;
        }

        private class CommandDefinition : DbCommandDefinition
        {
            public CommandDefinition(NpgsqlCommand prototype) : base(prototype, command => ((NpgsqlCommand)command).Clone())
            {
            }
        }
    }
}
