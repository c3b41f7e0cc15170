// Stand-in for SQLite.Net-PCL (namespaces SQLite.Net, SQLite.Net.Attributes, SQLite.Net.Interop): maps the public
// read-write properties of a class (minus [Ignore]) to a table named after the class; storage is Microsoft.Data.Sqlite.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;

namespace SQLite.Net.Attributes
{
	[AttributeUsage(AttributeTargets.Property)] public class PrimaryKeyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Property)] public class AutoIncrementAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Property)] public class IgnoreAttribute : Attribute { }
}

namespace SQLite.Net.Interop
{
	/// <summary>
	/// Only None exists here, and CreateTable ignores the flag, whereas SQLite.Net's CreateFlags
	/// also offers implicit primary keys, implicit indexes and autoincrement keys.
	/// </summary>
	public enum CreateFlags { None = 0 }
}

namespace SQLite.Net
{
	public class SQLiteConnection : IDisposable
	{
		internal class TableMapping
		{
			public string Name;
			public PropertyInfo[] Columns;
			public PropertyInfo PK;
			public bool AutoInc;
			public string ColumnList => string.Join(", ", Columns.Select(c => "\"" + c.Name + "\""));
		}

		static readonly ConcurrentDictionary<Type, TableMapping> Mappings = new ConcurrentDictionary<Type, TableMapping>();
		readonly SqliteConnection _db;

		/// <summary>
		/// Takes only a path, whereas SQLite.Net-PCL's constructor also takes an ISQLitePlatform.
		/// </summary>
		public SQLiteConnection(string databasePath)
		{
			_db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString());
			_db.Open();
		}

		internal static TableMapping Map(Type type) => Mappings.GetOrAdd(type, t =>
		{
			var cols = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanRead && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<IgnoreAttribute>() == null).ToArray();
			var pk = cols.FirstOrDefault(p => p.GetCustomAttribute<PrimaryKeyAttribute>() != null);
			return new TableMapping { Name = t.Name, Columns = cols, PK = pk, AutoInc = pk?.GetCustomAttribute<AutoIncrementAttribute>() != null };
		});

		static string SqlType(Type t)
		{
			t = Nullable.GetUnderlyingType(t) ?? t;
			if (t == typeof(string)) return "varchar";
			if (t == typeof(byte[])) return "blob";
			if (t == typeof(double) || t == typeof(float)) return "float";
			if (t.IsEnum || t == typeof(int) || t == typeof(long) || t == typeof(bool) || t == typeof(DateTime)) return "integer";
			// Types such as Guid, decimal, short, byte and TimeSpan throw here, whereas SQLite.Net
			// maps them to columns.
			throw new NotSupportedException("Don't know about " + t);
		}

		static object ToDb(object v)
		{
			if (v == null) return DBNull.Value;
			if (v is Enum) return Convert.ToInt64(v);
			if (v is DateTime d) return d.Ticks;
			if (v is bool b) return b ? 1L : 0L;
			return v;
		}

		internal static object FromDb(object v, Type t)
		{
			if (v == null || v is DBNull) return t.IsValueType ? Activator.CreateInstance(t) : null;
			t = Nullable.GetUnderlyingType(t) ?? t;
			if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(v));
			if (t == typeof(DateTime)) return new DateTime(Convert.ToInt64(v));
			if (t == typeof(bool)) return Convert.ToInt64(v) != 0;
			if (t == typeof(byte[])) return v;
			return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
		}

		SqliteCommand Command(string sql, object[] args)
		{
			var cmd = _db.CreateCommand();
			var n = 0;
			cmd.CommandText = Regex.Replace(sql, @"\?", m => "@p" + ++n);
			for (var i = 0; i < args.Length; i++)
				cmd.Parameters.AddWithValue("@p" + (i + 1), ToDb(args[i]));
			return cmd;
		}

		public int Execute(string sql, params object[] args)
		{
			lock (_db) using (var cmd = Command(sql, args)) return cmd.ExecuteNonQuery();
		}

		internal object Scalar(string sql, object[] args)
		{
			lock (_db) using (var cmd = Command(sql, args)) return cmd.ExecuteScalar();
		}

		public SQLiteCommand CreateCommand(string sql, params object[] args) => new SQLiteCommand(this, sql, args);

		public int CreateTable<T>(CreateFlags createFlags = CreateFlags.None) => CreateTable(typeof(T), createFlags);

		public int CreateTable(Type type, CreateFlags createFlags = CreateFlags.None)
		{
			var m = Map(type);
			var cols = m.Columns.Select(c => "\"" + c.Name + "\" " + SqlType(c.PropertyType) + (c == m.PK ? " primary key" + (m.AutoInc ? " autoincrement" : "") : ""));
			// An existing table is left as it is, whereas SQLite.Net's CreateTable adds columns
			// for properties the class has gained since the table was created.
			return Execute("create table if not exists \"" + m.Name + "\" (" + string.Join(", ", cols) + ")");
		}

		public TableQuery<T> Table<T>() where T : new() => new TableQuery<T>(this);

		internal List<KeyValuePair<long, T>> Rows<T>() where T : new()
		{
			var m = Map(typeof(T));
			var rows = new List<KeyValuePair<long, T>>();
			lock (_db)
				using (var cmd = Command("select rowid, " + m.ColumnList + " from \"" + m.Name + "\"", new object[0]))
				using (var r = cmd.ExecuteReader())
					while (r.Read())
					{
						var o = new T();
						for (var i = 0; i < m.Columns.Length; i++)
							m.Columns[i].SetValue(o, FromDb(r.GetValue(i + 1), m.Columns[i].PropertyType));
						rows.Add(new KeyValuePair<long, T>(r.GetInt64(0), o));
					}
			return rows;
		}

		public int Insert(object obj) => Insert(obj, "");

		public int InsertOrReplace(object obj) => Insert(obj, " or replace");

		int Insert(object obj, string extra)
		{
			var m = Map(obj.GetType());
			// A plain insert leaves the autoincrement key to SQLite; "or replace" writes the key as it is.
			var cols = extra == "" && m.AutoInc ? m.Columns.Where(c => c != m.PK).ToArray() : m.Columns;
			var sql = "insert" + extra + " into \"" + m.Name + "\" (" + string.Join(", ", cols.Select(c => "\"" + c.Name + "\"")) + ") values (" + string.Join(", ", cols.Select(c => "?")) + ")";
			lock (_db)
			{
				var n = Execute(sql, cols.Select(c => c.GetValue(obj)).ToArray());
				if (m.AutoInc)
					m.PK.SetValue(obj, FromDb(Scalar("select last_insert_rowid()", new object[0]), m.PK.PropertyType));
				return n;
			}
		}

		TableMapping MapWithPK(object obj)
		{
			var m = Map(obj.GetType());
			if (m.PK == null) throw new NotSupportedException("Cannot update or delete " + m.Name + ": it has no PK");
			return m;
		}

		public int Update(object obj)
		{
			var m = MapWithPK(obj);
			var cols = m.Columns.Where(c => c != m.PK).ToArray();
			var args = cols.Select(c => c.GetValue(obj)).Concat(new[] { m.PK.GetValue(obj) }).ToArray();
			return Execute("update \"" + m.Name + "\" set " + string.Join(", ", cols.Select(c => "\"" + c.Name + "\" = ?")) + " where \"" + m.PK.Name + "\" = ?", args);
		}

		public int Delete(object obj)
		{
			var m = MapWithPK(obj);
			return Execute("delete from \"" + m.Name + "\" where \"" + m.PK.Name + "\" = ?", m.PK.GetValue(obj));
		}

		public void Dispose() => _db.Dispose();
	}

	public class SQLiteCommand
	{
		readonly SQLiteConnection _conn;
		readonly string _sql;
		readonly object[] _args;

		internal SQLiteCommand(SQLiteConnection conn, string sql, object[] args)
		{
			_conn = conn;
			_sql = sql;
			_args = args;
		}

		public T ExecuteScalar<T>() => (T)SQLiteConnection.FromDb(_conn.Scalar(_sql, _args), typeof(T));
	}

	/// <summary>The rows of a table (all, or those passing Where), read when enumerated; LINQ runs over the objects.</summary>
	public class TableQuery<T> : IEnumerable<T> where T : new()
	{
		readonly SQLiteConnection _conn;
		readonly Func<T, bool> _where;

		internal TableQuery(SQLiteConnection conn, Func<T, bool> where = null)
		{
			_conn = conn;
			_where = where;
		}

		IEnumerable<KeyValuePair<long, T>> Rows() => _conn.Rows<T>().Where(r => _where == null || _where(r.Value));

		public IEnumerator<T> GetEnumerator() => Rows().Select(r => r.Value).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public TableQuery<T> Where(Expression<Func<T, bool>> predExpr)
		{
			// The predicate is compiled and run in memory on every row read, whereas SQLite.Net
			// turns it into a SQL where clause.
			var pred = predExpr.Compile();
			return new TableQuery<T>(_conn, _where == null ? pred : o => _where(o) && pred(o));
		}

		public T FirstOrDefault() => Enumerable.FirstOrDefault(this);

		public int Delete(Expression<Func<T, bool>> predExpr)
		{
			var pred = predExpr.Compile();
			var table = SQLiteConnection.Map(typeof(T)).Name;
			// Matching rows are read into memory and deleted one by one by rowid, whereas
			// SQLite.Net sends a single delete with a where clause.
			return Rows().Where(r => pred(r.Value)).Sum(r => _conn.Execute("delete from \"" + table + "\" where rowid = ?", r.Key));
		}
	}
}
