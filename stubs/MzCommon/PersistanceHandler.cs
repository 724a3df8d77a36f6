// Stand-in for the maker's MzCommon library (MzCommon.PersistanceHandler), which cannot be had:
// creates the SQLite database named by the application's connection string from
// <app path>/App_Data/<app name>.sql when its tables are not there yet.
using System;
using System.Configuration;
using System.IO;

using Mono.Data.Sqlite;

using MzCommon.ApplicationContext;

namespace MzCommon.PersistanceHandler
{
    public static class PersistanceHandlerHelper
    {
        public static void Initializer()
        {
            string applicationName = ApplicationContextHelper.GetApplicationName();
            string connectionString = ConfigurationManager.ConnectionStrings[applicationName].ConnectionString;

            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'";
                    if (Convert.ToInt64(command.ExecuteScalar()) > 0)
                    {
                        return;
                    }

                    command.CommandText = File.ReadAllText(ApplicationContextHelper.GetApplicationPath() + "/App_Data/" + applicationName + ".sql");
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
