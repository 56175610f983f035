// Stand-in for SQL Server's client (System.Data.SqlClient), which can't be had here: only the members that
// SqlWebDAVEngine calls. Each command's SQL is handed on unchanged to SQLite through Mono's provider
// Mono.Data.Sqlite, which machine.config registers for DbProviderFactories. A connection opened inside a
// TransactionScope joins it, as Mono.Data.Sqlite's connections do.
using System;
using System.Data.Common;

namespace System.Data.SqlClient
{
	/// <summary>
	/// A connection to the SQLite database named by the connection string.
	/// </summary>
	public sealed class SqlConnection : IDisposable
	{
		private DbConnection connection;

		public SqlConnection(string connectionString)
		{
			connection = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection();
			connection.ConnectionString = connectionString;
		}

		public void Open()
		{
			connection.Open();
		}

		public SqlCommand CreateCommand()
		{
			return new SqlCommand(connection.CreateCommand());
		}

		public void Dispose()
		{
			connection.Dispose();
		}
	}

	/// <summary>
	/// A command whose SQL runs on SQLite.
	/// </summary>
	public sealed class SqlCommand
	{
		private DbCommand command;
		private SqlParameterCollection parameters;

		internal SqlCommand(DbCommand command)
		{
			this.command = command;
			parameters = new SqlParameterCollection(command);
		}

		public string CommandText
		{
			get { return command.CommandText; }
			set { command.CommandText = value; }
		}

		public SqlParameterCollection Parameters
		{
			get { return parameters; }
		}

		public SqlDataReader ExecuteReader()
		{
			return new SqlDataReader(command.ExecuteReader());
		}

		public int ExecuteNonQuery()
		{
			return command.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// The parameters of a command.
	/// </summary>
	public sealed class SqlParameterCollection
	{
		private DbCommand command;

		internal SqlParameterCollection(DbCommand command)
		{
			this.command = command;
		}

		public SqlParameter Add(SqlParameter parameter)
		{
			DbParameter sqliteParameter = command.CreateParameter();
			sqliteParameter.ParameterName = parameter.ParameterName;
			// The value is copied into a provider parameter when added, unlike SqlClient, whose
			// collection keeps the SqlParameter object itself.
			sqliteParameter.Value = parameter.Value;
			command.Parameters.Add(sqliteParameter);
			return parameter;
		}
	}

	/// <summary>
	/// A named parameter value.
	/// </summary>
	public sealed class SqlParameter
	{
		private string parameterName;
		private object value;

		public SqlParameter(string parameterName, object value)
		{
			this.parameterName = parameterName;
			this.value = value;
		}

		public string ParameterName
		{
			get { return parameterName; }
		}

		public object Value
		{
			get { return value; }
		}
	}

	/// <summary>
	/// Reads the rows of a query.
	/// </summary>
	public sealed class SqlDataReader : IDisposable
	{
		private DbDataReader reader;

		internal SqlDataReader(DbDataReader reader)
		{
			this.reader = reader;
		}

		public bool Read()
		{
			return reader.Read();
		}

		public bool GetBoolean(int i)
		{
			return reader.GetBoolean(i);
		}

		public DateTime GetDateTime(int i)
		{
			return reader.GetDateTime(i);
		}

		public string GetString(int i)
		{
			return reader.GetString(i);
		}

		public int GetInt32(int i)
		{
			return reader.GetInt32(i);
		}

		public long GetBytes(int i, long dataIndex, byte[] buffer, int bufferIndex, int length)
		{
			return reader.GetBytes(i, dataIndex, buffer, bufferIndex, length);
		}

		public void Dispose()
		{
			reader.Dispose();
		}
	}
}
