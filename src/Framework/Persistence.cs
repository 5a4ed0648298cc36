/*
 * Stores and reads string values keyed by a session id and an item name through three stored
 * procedures; CreatePersistentStorage produces the session id from a caller IP. Each method builds
 * its own connection from the shared connection string, runs one scalar call, and closes the
 * connection in finally. Null arguments are rejected before any database work. Every other failure
 * comes out wrapped in ObravelException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace Framework
{
	public static class Persistence
	{
		/// <summary>
		/// Read from the FRAMEWORK_CONNECTION environment variable when the class is first used.
		/// The methods only copy its ConnectionString and never open this instance.
		/// </summary>
		public static SqlConnection conn = new SqlConnection(Environment.GetEnvironmentVariable("FRAMEWORK_CONNECTION"));


		///
		///  Create new time-limited persistent storage location (guid)
		///
		public static string CreatePersistentStorage(string ip)
		{
			// Thrown before the try, so null input reaches the caller unwrapped, unlike database
			// failures.
			if (ip == null)
				throw new NullReferenceException(MethodBase.GetCurrentMethod().Name + ": ip parameter cannot be null");
			
			try
			{
				// init vars
				const string sp = "p_NewSession";
				string sessionid = "";

				SqlConnection conn = new SqlConnection(Persistence.conn.ConnectionString);
				// Opened outside the inner try, so an Open failure skips the SQL-specific wrap and
				// is wrapped only once, by the outer catch.
				conn.Open();
				try
				{
					// create stored procedure command object            
					SqlCommand cmd = new SqlCommand(sp, conn);
					cmd.CommandType = CommandType.StoredProcedure;

					// add sp params
					cmd.Parameters.AddWithValue("@ipaddress", ip);

				 	// Convert.ToString turns a null scalar into an empty string, so the caller
				 	// gets "" rather than null when no id comes back.
				 	sessionid = Convert.ToString(cmd.ExecuteScalar());

				}
				catch (SqlException ex)
				{
					throw new Utilities.ObravelException(ex, "SQL Error during " + MethodBase.GetCurrentMethod().Name);
				}
				finally
				{
					conn.Close();
				}
				return sessionid;

			}
			catch (Exception ex)
			{
				// This also catches the ObravelException thrown above, so an SqlException arrives
				// nested two levels deep.
				throw new Utilities.ObravelException(ex, "Error during " + MethodBase.GetCurrentMethod().Name);
			}
		}

		public static bool PersistObject(string sessionId, string item, string itemValue)
		{
			if (sessionId == null) throw new NullReferenceException("PersistObject: sessionId parameter cannot be null");
			if (item == null) throw new NullReferenceException("PersistObject: item parameter cannot be null");
			
			try
			{
				// init vars
				const string sp = "p_StorePersistentData";
				bool ret = false;

				SqlConnection conn = new SqlConnection(Persistence.conn.ConnectionString);
				conn.Open();
				try
				{
					// create stored procedure command object            
					SqlCommand cmd = new SqlCommand(sp, conn);
					cmd.CommandType = CommandType.StoredProcedure;

					// add sp params
					cmd.Parameters.AddWithValue("@sessionid", sessionId);
					cmd.Parameters.AddWithValue("@sessionitem", item);
					cmd.Parameters.AddWithValue("@sessionitemvalue", itemValue);
					// Only a scalar of exactly 1 means success. A result of 0 or 2, or a null
					// result (which Convert turns into 0), returns false.
					ret = (Convert.ToInt32(cmd.ExecuteScalar()) == 1);

				}
				catch (SqlException ex)
				{
					throw new Utilities.ObravelException(ex, "SQL Error during " + MethodBase.GetCurrentMethod().Name);
				}
				finally
				{
					conn.Close();
				}
				return ret;

			}
			catch (Exception ex)
			{
				throw new Utilities.ObravelException(ex, "Error during " + MethodBase.GetCurrentMethod().Name);
			}
		}

		public static string GetPersistentObject(string sessionId, string item)
		{
			if (sessionId == null) throw new NullReferenceException("GetPersistentObject: sessionId parameter cannot be null");
			if (item == null) throw new NullReferenceException("GetPersistentObject: item parameter cannot be null");

			try
			{
				// init vars
				string ret = "";
				const string sp = "p_GetPersistentObjectData";

				SqlConnection conn = new SqlConnection(Persistence.conn.ConnectionString);
				conn.Open();
				try
				{
					// create stored procedure command object            
					SqlCommand cmd = new SqlCommand(sp, conn);
					cmd.CommandType = CommandType.StoredProcedure;

					// add sp params
					cmd.Parameters.AddWithValue("@sessionid", sessionId);
					cmd.Parameters.AddWithValue("@sessionitem", item);
					// Gives an empty string when the procedure returns no value, so a missing item
					// and a stored empty string look the same.
					ret = Convert.ToString(cmd.ExecuteScalar());

				}
				catch (SqlException ex)
				{
					throw new Utilities.ObravelException(ex, "SQL Error during " + MethodBase.GetCurrentMethod().Name);
				}
				finally
				{
					conn.Close();
				}
				return ret;

			}
			catch (Exception ex)
			{
				throw new Utilities.ObravelException(ex, "Error during " + MethodBase.GetCurrentMethod().Name);
			}
		}
	}
}
