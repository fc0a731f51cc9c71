/*
 * Contract each database provider implements, so callers can open connections, build commands and
 * create parameters without naming the driver.
 */
using System.Data;
using System.Data.Common;

namespace AlroTo.Framework.Data
{
	public interface IDatabaseProvider
	{
		IDbConnection NewConnection();
		IDbCommand NewCommand(string command, IDbConnection conn, CommandType type);
        IDataParameter NewParam(string name, object value);
        IDataParameter NewParam(IDbCommand command, string name, object value); 
	}
}
