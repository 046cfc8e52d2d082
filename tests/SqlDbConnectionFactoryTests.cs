using System;
using System.Data.SqlServerCe;
using System.IO;
using BELNEREN.ALVIVIA.DatabaseStore;
using Xunit;

namespace BELNEREN.Tests
{
	public class SqlDbConnectionFactoryTests
	{
		[Fact]
		public void CreatesTheFileRunsItsCreateStatementsAndHandsOutOneOpenConnectionPerThread()
		{
			// A fresh folder per run means the file cannot exist yet, so the first call has to
			// create it and run the create statements.
			string lsFolder = Path.Combine(Path.GetTempPath(), "sqldb-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(lsFolder);
			string lsFile = Path.Combine(lsFolder, "store.sdf");
			int lnCreateRuns = 0;
			CSQLDBConnectionFactory.DBObjectCreateStatements ldCreate = toConn =>
			{
				lnCreateRuns++;
				SqlCeCommand loCreate = toConn.CreateCommand();
				loCreate.CommandText = "CREATE TABLE Store (Name nvarchar(100))";
				loCreate.ExecuteNonQuery();
			};
			try
			{
				SqlCeConnection loFirst = CSQLDBConnectionFactory.GetInstance.GetOpenSqlCeConnection(lsFile, ldCreate);
				SqlCeConnection loSecond = CSQLDBConnectionFactory.GetInstance.GetOpenSqlCeConnection(lsFile, ldCreate);

				Assert.True(File.Exists(lsFile));
				// On one thread the same file gives back the same open connection. The second call
				// also does not run the create statements again, which the count of one below
				// checks.
				Assert.Same(loFirst, loSecond);
				Assert.Equal(1, lnCreateRuns);
				// Open, and the table from the create statements is there.
				SqlCeCommand loInsert = loSecond.CreateCommand();
				loInsert.CommandText = "INSERT INTO Store (Name) VALUES (@Name)";
				loInsert.Parameters.AddWithValue("@Name", "a");
				Assert.Equal(1, loInsert.ExecuteNonQuery());
				// The connection is closed before the finally block deletes the folder holding its
				// file.
				loFirst.Close();
			}
			finally
			{
				Directory.Delete(lsFolder, true);
			}
		}

		[Fact]
		public void AFailedSchemaLeavesNoFileSoTheNextCallCreatesItAgain()
		{
			string lsFolder = Path.Combine(Path.GetTempPath(), "sqldb-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(lsFolder);
			string lsFile = Path.Combine(lsFolder, "store.sdf");
			try
			{
				Assert.Throws<InvalidOperationException>(() => CSQLDBConnectionFactory.GetInstance.GetOpenSqlCeConnection(lsFile,
					toConn => { throw new InvalidOperationException("schema"); }));
				// When the create statements throw, no file is left behind. The next call
				// therefore starts from scratch and runs its own statements.
				Assert.False(File.Exists(lsFile));
				SqlCeConnection loConn = CSQLDBConnectionFactory.GetInstance.GetOpenSqlCeConnection(lsFile, toConn =>
				{
					SqlCeCommand loCreate = toConn.CreateCommand();
					loCreate.CommandText = "CREATE TABLE Store (Name nvarchar(100))";
					loCreate.ExecuteNonQuery();
				});
				SqlCeCommand loInsert = loConn.CreateCommand();
				loInsert.CommandText = "INSERT INTO Store (Name) VALUES ('a')";
				Assert.Equal(1, loInsert.ExecuteNonQuery());
				loConn.Close();
			}
			finally
			{
				Directory.Delete(lsFolder, true);
			}
		}
	}
}
