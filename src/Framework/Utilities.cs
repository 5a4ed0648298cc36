/*
 * Defines ObravelException, the application exception that the persistence methods use to wrap
 * their errors; it carries a message and an optional inner exception.
 */
using System;
using System.Security.Permissions;

namespace Framework
{
	class Utilities
	{
		public class ObravelException : System.ApplicationException
		{
			/// <summary>
			/// The user and strategy ids are accepted but not stored.
			/// </summary>
			public ObravelException(int i_user_id, int i_strategy_id, System.Exception InnerEx, string s_error_msg) 
				: base(s_error_msg, InnerEx)
			{
			}

			public ObravelException(System.Exception InnerEx, string s_error_msg) : base(s_error_msg, InnerEx)
			{

			}
			public ObravelException(string s_error_msg)
				: base(s_error_msg)
			{
			}
		}
	}
}
