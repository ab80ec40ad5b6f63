/*
 * Stores order records locally in a SQLite file through Mono.Data.Sqlite. The table layout, the
 * upsert and the row mapping are all built by reflection over OrderItem's properties, so the class
 * and the table must keep the same names. Each call opens its own connection through Open, which
 * also creates the table when it is absent, and disposes the connection when done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Mono.Data.Sqlite;

using MelreRo.FenneVex.Domain;
using MelreRo.FenneVex.Domain.Model;

namespace MelreRo.FenneVex.Infrastructure
{
    /// <summary>
    /// 本地流水：DbPath 处的 SQLite 库，OrderWater 表每个 OrderItem 属性一列，OrderId 为主键
    /// </summary>
    public class OrderWaterRepository
    {
        /// <summary>
        /// The order GetProperties returns does not matter, because every statement names its
        /// columns explicitly and all of them come from this one array.
        /// </summary>
        private static readonly PropertyInfo[] Columns = typeof(OrderItem).GetProperties();

        /// <summary>
        /// 按 OrderId 插入或更新；条目中为 null 的字段保留库中原值
        /// </summary>
        private static readonly string UpsertSql = string.Format(
            "INSERT INTO OrderWater ({0}) VALUES ({1}) ON CONFLICT(OrderId) DO UPDATE SET {2}",
            string.Join(",", Columns.Select(p => p.Name)),
            string.Join(",", Columns.Select(p => "@" + p.Name)),
            string.Join(",", Columns.Select(p => string.Format("{0}=COALESCE(excluded.{0},{0})", p.Name))));

        /// <summary>
        /// 批量写入，一个事务；返回写入的行数
        /// </summary>
        public int AddOrUpdateOrderWaterItemBatch(List<OrderItem> items)
        {
            using (SqliteConnection connection = Open())
            using (SqliteTransaction transaction = connection.BeginTransaction())
            {
                // Every item runs the same upsert and Sum adds up the changed-row counts, so three
                // items give 3.
                int rows = items.Sum(item => Command(connection, UpsertSql, item).ExecuteNonQuery());
                // Without this Commit, disposing the transaction rolls it back, so a failure
                // midway leaves none of the batch written.
                transaction.Commit();
                return rows;
            }
        }

        public OrderItem GetOrderWaterItem(string orderId)
        {
            // The anonymous object supplies the @OrderId parameter; when no row matches, the
            // result is null.
            return Read("OrderId = @OrderId", new { OrderId = orderId }).FirstOrDefault();
        }

        /// <summary>
        /// AddTime 在 [startTime, endTime] 内的流水，按时间排序
        /// </summary>
        public List<OrderItem> GetOrderWaterList(int startTime, int endTime)
        {
            // BETWEEN includes both ends, and rows with a null AddTime never match.
            return Read("AddTime BETWEEN @StartTime AND @EndTime ORDER BY AddTime", new { StartTime = startTime, EndTime = endTime });
        }

        /// <summary>
        /// The where text is joined into the SQL as is, so callers pass fixed clauses and put every
        /// value in values.
        /// </summary>
        private List<OrderItem> Read(string where, object values)
        {
            List<OrderItem> list = new List<OrderItem>();
            using (SqliteConnection connection = Open())
            using (SqliteDataReader reader = Command(connection, "SELECT * FROM OrderWater WHERE " + where, values).ExecuteReader())
            {
                while (reader.Read())
                {
                    OrderItem item = new OrderItem();
                    foreach (PropertyInfo column in Columns)
                    {
                        object value = reader[column.Name];
                        // A NULL column leaves the property at its default of null.
                        if (value != DBNull.Value)
                        {
                            // SQLite returns INTEGER as long and REAL as double. ChangeType cannot
                            // target a Nullable type, so the value is converted to the underlying
                            // int or float; a long 5, for example, becomes int 5.
                            column.SetValue(item, Convert.ChangeType(value, Nullable.GetUnderlyingType(column.PropertyType) ?? column.PropertyType));
                        }
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        private SqliteConnection Open()
        {
            // DbPath is taken relative to the program directory.
            SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GlobalCacheService.Instance.ProgramConfig.DbPath));
            connection.Open();
            // OrderId becomes TEXT PRIMARY KEY, other strings TEXT, float? REAL, and every other
            // type INTEGER. The statement runs on every open and does nothing when the table
            // already exists.
            Command(connection, string.Format("CREATE TABLE IF NOT EXISTS OrderWater ({0})", string.Join(",", Columns.Select(p => p.Name
                + (p.Name == "OrderId" ? " TEXT PRIMARY KEY" : p.PropertyType == typeof(string) ? " TEXT" : p.PropertyType == typeof(float?) ? " REAL" : " INTEGER")))), null).ExecuteNonQuery();
            return connection;
        }

        /// <summary>
        /// values 的每个属性作为同名参数
        /// </summary>
        private static SqliteCommand Command(SqliteConnection connection, string sql, object values)
        {
            SqliteCommand command = new SqliteCommand(sql, connection);
            // A null values object adds no parameters, as with the CREATE statement.
            foreach (PropertyInfo property in values == null ? new PropertyInfo[0] : values.GetType().GetProperties())
            {
                // Null property values are sent as DBNull so they are stored as NULL, which the
                // upsert's COALESCE turns into keeping the old value.
                command.Parameters.AddWithValue("@" + property.Name, property.GetValue(values) ?? DBNull.Value);
            }
            return command;
        }
    }
}
