/*
 * Asks the connected SQL Server for its edition through an output parameter. It reports whether
 * the server is Azure SQL by comparing the returned text to "SQL Azure" without regard to case.
 * Each call runs one query.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.Data;

namespace DalleRio.Application
{
    public static class DatabaseFacadeExtensions
    {
        public static bool IsSqlAzure(this DatabaseFacade database)
        {
            var parameter = new SqlParameter("edition", SqlDbType.NVarChar)
            {
                Size = 128,
                Direction = ParameterDirection.Output
            };
            _ = database.ExecuteSqlRaw("SELECT @edition = CAST(SERVERPROPERTY('Edition') AS NVARCHAR)", parameter);
            return parameter.Value.ToString().Equals("SQL Azure", StringComparison.OrdinalIgnoreCase);
        }
    }
}
