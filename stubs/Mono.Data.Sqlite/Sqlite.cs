// Stand-in for Mono.Data.Sqlite (the Mono/Xamarin ADO.NET provider for SQLite), which no package
// registry serves. It gives the names the app uses and hands all work on to Microsoft.Data.Sqlite.
using System;
using System.Text.RegularExpressions;

namespace Mono.Data.Sqlite
{
	public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
	{
		// Microsoft.Data.Sqlite rejects the Mono key "Version=3"; Mono did not pool connections,
		// so pooling is turned off to let a closed file be deleted or reopened at once.
		public SqliteConnection(string aConnectionString)
			: base(Regex.Replace(aConnectionString, @"(^|;)\s*Version\s*=\s*3\s*(?=;|$)", "", RegexOptions.IgnoreCase).Trim(';') + ";Pooling=False")
		{
		}

		public new SqliteCommand CreateCommand()
		{
			return new SqliteCommand("", this);
		}
	}

	public class SqliteCommand : Microsoft.Data.Sqlite.SqliteCommand
	{
		public SqliteCommand(string aCommandText, SqliteConnection aConnection) : base(aCommandText, aConnection)
		{
		}
	}
}
