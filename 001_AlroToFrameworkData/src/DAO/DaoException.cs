/*
 * Exception raised by the data layer, carrying a message and the underlying cause.
 */
using System;

namespace AlroTo.Framework.Data.DAO
{
	public class DaoException : Exception
	{
		public DaoException(string message, Exception inner) : base(message, inner) {}
	}
}
