// Stand-in for the PetaPoco micro-ORM (not served here): the Database members that the scanning
// app's Data/Db.cs and ServiceImpl call, over plain ADO.NET (used with System.Data.SQLite).
// Parameters are positional (@0, @1, ...); columns map to properties by name, ignoring case.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace PetaPoco
{
    public interface IQuery
    {
        List<T> Fetch<T>(string sql, params object[] args);
    }

    public interface IDatabase : IQuery
    {
        T SingleOrDefault<T>(string sql, params object[] args);

        object Insert(string tableName, string primaryKeyName, bool autoIncrement, object poco);

        int Update(string tableName, string primaryKeyName, object poco);
    }

    public class Database : IDatabase, IDisposable
    {
        private readonly DbConnection _connection;
        private DbTransaction _transaction;
        private int _transactionDepth;

        public Database(string connectionString, DbProviderFactory factory)
        {
            _connection = factory.CreateConnection();
            _connection.ConnectionString = connectionString;
            _connection.Open();
        }

        #region Transactions

        /// <summary>
        /// Nested calls join the outer transaction; only the outermost Complete commits.
        /// </summary>
        public void BeginTransaction()
        {
            if (_transactionDepth++ == 0)
            {
                _transaction = _connection.BeginTransaction();
            }
        }

        public void CompleteTransaction()
        {
            if (_transaction != null && --_transactionDepth == 0)
            {
                _transaction.Commit();
                EndTransaction();
            }
        }

        public void AbortTransaction()
        {
            if (_transaction != null)
            {
                _transaction.Rollback();
                EndTransaction();
            }
        }

        private void EndTransaction()
        {
            _transaction.Dispose();
            _transaction = null;
            _transactionDepth = 0;
        }

        /// <summary>
        /// A transaction still open here is rolled back.
        /// </summary>
        public void Dispose()
        {
            if (_transaction != null)
            {
                AbortTransaction();
            }
            _connection.Dispose();
        }

        #endregion

        #region Reads

        public List<T> Fetch<T>(string sql, params object[] args)
        {
            var result = new List<T>();
            using (var cmd = CreateCommand(sql, args))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add((T)Poco.Read(typeof(T), reader, 0, reader.FieldCount));
                }
            }
            return result;
        }

        /// <summary>
        /// Each row fills a T1 from its leading columns and a T2 from the rest: the split comes at
        /// the first column that T1 has no property for. The T2 is then set on T1's property of
        /// type T2, if it has one.
        /// </summary>
        public List<T1> Fetch<T1, T2>(string sql, params object[] args)
        {
            var result = new List<T1>();
            using (var cmd = CreateCommand(sql, args))
            using (var reader = cmd.ExecuteReader())
            {
                var split = 0;
                while (split < reader.FieldCount && Poco.Property(typeof(T1), reader.GetName(split)) != null)
                {
                    split++;
                }
                var join = typeof(T1).GetProperties().FirstOrDefault(p => p.PropertyType == typeof(T2) && p.CanWrite);

                while (reader.Read())
                {
                    var first = Poco.Read(typeof(T1), reader, 0, split);
                    var second = Poco.Read(typeof(T2), reader, split, reader.FieldCount);
                    join?.SetValue(first, second);
                    result.Add((T1)first);
                }
            }
            return result;
        }

        public T SingleOrDefault<T>(string sql, params object[] args)
        {
            var rows = Fetch<T>(sql, args);
            if (rows.Count > 1)
            {
                throw new InvalidOperationException("Sequence contains more than one element");
            }
            return rows.FirstOrDefault();
        }

        public T FirstOrDefault<T>(string sql, params object[] args)
        {
            return Fetch<T>(sql, args).FirstOrDefault();
        }

        public T ExecuteScalar<T>(string sql, params object[] args)
        {
            using (var cmd = CreateCommand(sql, args))
            {
                var value = cmd.ExecuteScalar();
                if (typeof(T) == typeof(object))
                {
                    return (T)value;
                }
                return (T)Poco.Convert(value, typeof(T));
            }
        }

        public int Execute(string sql, params object[] args)
        {
            using (var cmd = CreateCommand(sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region Writes

        /// <summary>
        /// With autoIncrement the key column is left out and the new rowid is written back onto the
        /// poco's key property and returned; otherwise the key is inserted as given and returned.
        /// </summary>
        public object Insert(string tableName, string primaryKeyName, bool autoIncrement, object poco)
        {
            var values = Poco.Values(poco)
                .Where(v => !autoIncrement || !string.Equals(v.Key, primaryKeyName, StringComparison.OrdinalIgnoreCase))
                .ToList();
            var sql = $"INSERT INTO {tableName} ({string.Join(", ", values.Select(v => v.Key))}) VALUES ({string.Join(", ", values.Select((v, i) => "@" + i))})";
            Execute(sql, values.Select(v => v.Value).ToArray());

            if (!autoIncrement)
            {
                return values.FirstOrDefault(v => string.Equals(v.Key, primaryKeyName, StringComparison.OrdinalIgnoreCase)).Value;
            }

            var id = ExecuteScalar<object>("SELECT last_insert_rowid()");
            var key = Poco.Property(poco.GetType(), primaryKeyName);
            if (key != null && key.CanWrite)
            {
                key.SetValue(poco, Poco.Convert(id, key.PropertyType));
            }
            return id;
        }

        public int Update(string tableName, string primaryKeyName, object poco)
        {
            return Update(tableName, primaryKeyName, poco, null);
        }

        /// <summary>
        /// Sets every column of the poco but the key; the key value is primaryKeyValue, or when that
        /// is null the poco's own key property.
        /// </summary>
        public int Update(string tableName, string primaryKeyName, object poco, object primaryKeyValue)
        {
            var values = Poco.Values(poco);
            var key = primaryKeyValue ?? values.First(v => string.Equals(v.Key, primaryKeyName, StringComparison.OrdinalIgnoreCase)).Value;
            var set = values.Where(v => !string.Equals(v.Key, primaryKeyName, StringComparison.OrdinalIgnoreCase)).ToList();
            var sql = $"UPDATE {tableName} SET {string.Join(", ", set.Select((v, i) => $"{v.Key}=@{i}"))} WHERE {primaryKeyName}=@{set.Count}";
            return Execute(sql, set.Select(v => v.Value).Concat(new[] { key }).ToArray());
        }

        /// <summary>
        /// The table is named after the poco's type and keyed by the type name plus "Id".
        /// </summary>
        public int Update(object poco)
        {
            var type = poco.GetType();
            return Update(type.Name, type.Name + "Id", poco);
        }

        /// <summary>
        /// Runs "UPDATE {T's name} " followed by the given SQL.
        /// </summary>
        public int Update<T>(Sql sql)
        {
            return Execute($"UPDATE {typeof(T).Name} {sql.SQL}", sql.Arguments);
        }

        public int Delete(string tableName, string primaryKeyName, object poco)
        {
            var key = Poco.Values(poco).First(v => string.Equals(v.Key, primaryKeyName, StringComparison.OrdinalIgnoreCase)).Value;
            return Execute($"DELETE FROM {tableName} WHERE {primaryKeyName}=@0", key);
        }

        /// <summary>
        /// Inserts (auto-increment) when the poco's key holds its default value, else updates.
        /// </summary>
        public void Save(string tableName, string primaryKeyName, object poco)
        {
            var key = Poco.Property(poco.GetType(), primaryKeyName);
            var value = key.GetValue(poco);
            var isNew = value == null || (key.PropertyType.IsValueType && value.Equals(Activator.CreateInstance(key.PropertyType)));
            if (isNew)
            {
                Insert(tableName, primaryKeyName, true, poco);
            }
            else
            {
                Update(tableName, primaryKeyName, poco);
            }
        }

        #endregion

        /// <summary>
        /// A single object[] argument is taken as the argument list itself.
        /// </summary>
        private DbCommand CreateCommand(string sql, object[] args)
        {
            var cmd = _connection.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = _transaction;
            if (args != null && args.Length == 1 && args[0] is object[] inner)
            {
                args = inner;
            }
            for (var i = 0; i < (args?.Length ?? 0); i++)
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@" + i;
                p.Value = Poco.ToDb(args[i]);
                cmd.Parameters.Add(p);
            }
            return cmd;
        }
    }
}
