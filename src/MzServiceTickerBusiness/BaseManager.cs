/*
 * Maps each entity type to the SQLite table of the same name and each writable property to a
 * column, building the SQL text by reflection. Reads go through List, which turns the where and
 * order filters into a parameterized SELECT and fills new objects through FromDatabaseValue;
 * GetById is List filtered on Id. Writes go through Execute, which binds each chosen property as
 * @Name after ToDatabaseValue. Every call opens and disposes its own connection through
 * OpenConnection, so no connection or transaction is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;

using Mono.Data.Sqlite;

using MzCommon.ApplicationContext;
using MzDataAccess;

namespace MzServiceTickerBusiness
{
    /// <summary>
    /// Gerenciador genérico: cada entidade é uma tabela de mesmo nome e cada propriedade uma coluna.
    /// </summary>
    public class BaseManager<T> where T : class, new()
    {
        /// <summary>
        /// Stored dates use this text form. As strings, values in it sort in time order, which the
        /// &gt;= and &lt;= filters rely on. Fractions of a second are dropped on write.
        /// </summary>
        private const string DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Built once for each closed type T. Every public writable property, inherited ones
        /// included, is read and written as a column, so each one needs a matching column in the
        /// table.
        /// </summary>
        private static readonly PropertyInfo[] Columns = typeof(T).GetProperties().Where(property => property.CanWrite).ToArray();
        /// <summary>
        /// The type name in double quotes, which is SQLite's form for a quoted identifier.
        /// </summary>
        private static readonly string Table = "\"" + typeof(T).Name + "\"";

        #region Read

        public List<T> List(DataWhereFilter whereFilter = null, object fieldFilter = null, DataOrderByFilter orderByFilter = null, int firstRecord = -1, int maxRecords = -1)
        {
            using (SqliteConnection connection = OpenConnection())
            using (SqliteCommand command = connection.CreateCommand())
            {
                string sql = "SELECT * FROM " + Table;

                if (whereFilter != null)
                {
                    // Each item adds one condition, joined with AND, and one positional parameter.
                    // For the Track report's three items the text becomes WHERE "RfidCollPointId"
                    // = @p0 AND "TrackDateTime" >= @p1 AND "TrackDateTime" <= @p2.
                    for (int i = 0; i < whereFilter.FilterItens.Count; i++)
                    {
                        DataWhereFilter.DataWhereFilterItem item = whereFilter.FilterItens[i];
                        sql += (i == 0 ? " WHERE \"" : " AND \"") + item.Field + "\" " + GetSqlOperator(item.Operator) + " @p" + i;
                        // The value is converted the same way stored values were, so a DateTime is
                        // compared as text in DATE_TIME_FORMAT.
                        command.Parameters.AddWithValue("@p" + i, ToDatabaseValue(item.Value));
                    }
                }

                if (orderByFilter != null && orderByFilter.FilterItens.Count > 0)
                {
                    sql += " ORDER BY " + string.Join(", ", orderByFilter.FilterItens.Select(item => "\"" + item.Field + "\""
                        + (item.Direction == DataOrderByFilter.DataOrderByFilterDirection.Descending ? " DESC" : " ASC")));
                }

                // With the default maxRecords of -1 this gives LIMIT -1, which SQLite treats as no
                // limit, and a negative firstRecord becomes OFFSET 0. For example, firstRecord 20
                // and maxRecords 10 return rows 21 to 30 of the ordered result.
                sql += " LIMIT " + maxRecords + " OFFSET " + Math.Max(firstRecord, 0);

                command.CommandText = sql;

                List<T> list = new List<T>();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        T obj = new T();
                        foreach (PropertyInfo column in Columns)
                        {
                            // Each property is read from the row by its own name and converted
                            // back to its declared type.
                            column.SetValue(obj, FromDatabaseValue(reader[column.Name], column.PropertyType));
                        }
                        list.Add(obj);
                    }
                }

                return list;
            }
        }

        public T GetById(int id)
        {
            DataWhereFilter whereFilter = new DataWhereFilter();
            whereFilter.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "Id", DataWhereFilter.DataWhereFilterOperator.Equals, id);
            // Null when no row has that Id.
            return List(whereFilter).FirstOrDefault();
        }

        #endregion

        #region Write

        /// <summary>
        /// Stamps the creator and time when T has those properties, inserts every column except Id,
        /// and writes the new row id back into obj. T must have an Id property.
        /// </summary>
        public virtual void Create(T obj, string username)
        {
            SetIfPresent(obj, "CreatedBy", username);
            SetIfPresent(obj, "CreateDateTime", DateTime.Now);

            PropertyInfo[] columns = Columns.Where(column => column.Name != "Id").ToArray();
            // The row id is selected in the same command because each Execute opens a fresh
            // connection, and last_insert_rowid only reports inserts made on its own connection.
            string sql = "INSERT INTO " + Table + " (" + string.Join(", ", columns.Select(column => "\"" + column.Name + "\""))
                + ") VALUES (" + string.Join(", ", columns.Select(column => "@" + column.Name)) + "); SELECT last_insert_rowid();";

            object id = Execute(sql, obj, columns, true);
            typeof(T).GetProperty("Id").SetValue(obj, Convert.ToInt32(id));
        }

        /// <summary>
        /// Writes every column except Id from obj over the row with the given id, stamping the last
        /// changer and time. Columns that obj leaves empty, such as CreatedBy on a newly built
        /// object, are overwritten as well, so obj should start from the stored row.
        /// </summary>
        public virtual void Update(int id, T obj, bool force = false)
        {
            SetIfPresent(obj, "LastChangedBy", ApplicationContextHelper.GetApplicationUser());
            SetIfPresent(obj, "LastChangeDateTime", DateTime.Now);
            // Set before binding so that @Id carries the id argument rather than whatever obj
            // held.
            typeof(T).GetProperty("Id").SetValue(obj, id);

            string sql = "UPDATE " + Table + " SET "
                + string.Join(", ", Columns.Where(column => column.Name != "Id").Select(column => "\"" + column.Name + "\" = @" + column.Name))
                + " WHERE \"Id\" = @Id";

            // All columns are bound, Id included, because the WHERE clause needs @Id even though
            // the SET list skips it.
            Execute(sql, obj, Columns, false);
        }

        public void DeleteById(int id)
        {
            T obj = new T();
            typeof(T).GetProperty("Id").SetValue(obj, id);
            // Only Id is bound. The rest of the blank object is never read.
            Execute("DELETE FROM " + Table + " WHERE \"Id\" = @Id", obj, Columns.Where(column => column.Name == "Id").ToArray(), false);
        }

        #endregion

        #region Database

        private static SqliteConnection OpenConnection()
        {
            SqliteConnection connection = new SqliteConnection(
                ConfigurationManager.ConnectionStrings[ApplicationContextHelper.GetApplicationName()].ConnectionString);
            connection.Open();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA foreign_keys = ON";
                command.ExecuteNonQuery();
            }
            return connection;
        }

        private static object Execute(string sql, T obj, PropertyInfo[] parameters, bool scalar)
        {
            using (SqliteConnection connection = OpenConnection())
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                foreach (PropertyInfo parameter in parameters)
                {
                    command.Parameters.AddWithValue("@" + parameter.Name, ToDatabaseValue(parameter.GetValue(obj)));
                }

                // The scalar path returns the id selected after the INSERT. The other path returns
                // the affected row count as an object.
                return scalar ? command.ExecuteScalar() : command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Lets entities without audit fields, such as Track and Log, share Create and Update,
        /// because a missing property is simply skipped.
        /// </summary>
        private static void SetIfPresent(T obj, string propertyName, object value)
        {
            PropertyInfo property = typeof(T).GetProperty(propertyName);
            if (property != null)
            {
                property.SetValue(obj, value);
            }
        }

        /// <summary>
        /// Any operator other than the two range operators, Equals included, becomes =.
        /// </summary>
        private static string GetSqlOperator(DataWhereFilter.DataWhereFilterOperator filterOperator)
        {
            switch (filterOperator)
            {
                case DataWhereFilter.DataWhereFilterOperator.GreaterEqualThan:
                    return ">=";
                case DataWhereFilter.DataWhereFilterOperator.LessEqualThan:
                    return "<=";
                default:
                    return "=";
            }
        }

        /// <summary>
        /// Enums and booleans are stored as integers, dates as sortable text.
        /// </summary>
        private static object ToDatabaseValue(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            // An enum is stored as its integer value and a bool as 1 or 0.
            if (value is Enum || value is bool)
            {
                return Convert.ToInt32(value);
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString(DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
            }

            return value;
        }

        /// <summary>
        /// Reverses ToDatabaseValue for the property's type, unwrapping Nullable first.
        /// </summary>
        private static object FromDatabaseValue(object value, Type type)
        {
            Type targetType = Nullable.GetUnderlyingType(type) ?? type;

            if (value == null || value is DBNull)
            {
                // NULL gives the default of a plain value type, such as 0, false or
                // DateTime.MinValue. It gives null for Nullable and reference properties.
                return targetType == type && type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (targetType.IsEnum)
            {
                return Enum.ToObject(targetType, Convert.ToInt32(value));
            }
            if (targetType == typeof(bool))
            {
                // Any nonzero integer reads as true.
                return Convert.ToInt64(value) != 0;
            }
            if (targetType == typeof(DateTime))
            {
                return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }

            // Other values are converted to the property's type; for example, an integer read back
            // as long is narrowed to fit an int property.
            return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
