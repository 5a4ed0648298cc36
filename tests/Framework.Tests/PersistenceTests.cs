/*
 * Exercises the static persistence API against a live database: new storage ids are distinct
 * GUIDs, values overwrite and read back, null arguments throw, and failures arrive wrapped in
 * ApplicationException. The failure test temporarily swaps the shared static connection, so it
 * must restore it for the other tests.
 */
using System;
using System.Data.SqlClient;
using Xunit;
using static Framework.Persistence;

namespace Framework.Tests
{
	public class PersistenceTests
	{
		[Fact]
		public void CreatePersistentStorageGivesANewGuid()
		{
			string id = CreatePersistentStorage("::1");
			Assert.True(Guid.TryParse(id, out _));
			Assert.NotEqual(id, CreatePersistentStorage("::1"));
			// A thousand concurrent creations must complete without throwing.
			System.Threading.Tasks.Parallel.For(0, 1000, i => CreatePersistentStorage("::1"));
		}

		[Fact]
		public void PersistedObjectsReadBack()
		{
			string id = CreatePersistentStorage("::1");
			Assert.True(PersistObject(id, "name", "Ada"));
			Assert.True(PersistObject(id, "city", "Oslo"));
			Assert.True(PersistObject(id, "name", "Grace"));
			Assert.Equal("Grace", GetPersistentObject(id, "name"));
			Assert.Equal("Oslo", GetPersistentObject(id, "city"));
			// A key never stored reads back as an empty string, not null.
			Assert.Equal("", GetPersistentObject(id, "age"));
			// Writing under an id that was never created reports false rather than throwing.
			Assert.False(PersistObject(Guid.NewGuid().ToString(), "name", "Ada"));
		}

		[Fact]
		public void NullArgumentsThrow()
		{
			foreach (Action call in new Action[] { () => CreatePersistentStorage(null), () => PersistObject(null, "name", "Ada"),
				() => PersistObject("id", null, "Ada"), () => GetPersistentObject(null, "name"), () => GetPersistentObject("id", null) })
				Assert.Throws<NullReferenceException>(call);
		}

		[Fact]
		public void FailuresAreWrapped()
		{
			var error = Assert.ThrowsAny<ApplicationException>(() => PersistObject("id", "name", "Ada"));
			Assert.Equal("Error during PersistObject", error.Message);
			Assert.Equal("SQL Error during PersistObject", error.InnerException.Message);
			Assert.Equal(8169, Assert.IsType<SqlException>(error.InnerException.InnerException).Number);
			// Keep the shared connection so the finally block can restore it; other tests depend
			// on it.
			SqlConnection server = conn;
			conn = new SqlConnection("Server=127.0.0.1,1;Connect Timeout=1");
			try
			{
				error = Assert.ThrowsAny<ApplicationException>(() => CreatePersistentStorage("::1"));
				Assert.Equal("Error during CreatePersistentStorage", error.Message);
				Assert.IsType<SqlException>(error.InnerException);
			}
			finally
			{
				conn = server;
			}
		}
	}
}
