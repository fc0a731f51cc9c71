using System.Data.Common;
using AlroTo.Framework.Core;

namespace AlroTo.Framework.Data.DAO
{
	/// <summary>
	/// Common contract for DAOs: they receive their manager and expose the last executed command.
	/// </summary>
	public interface DaoInterface
	{
		// Seta o manager.
		void setManager(IManager manager);
		
		// Retorna o último comando executado.
		string GetLastExecutedCommand();

        // Limpa o último comando executado.
		void ClearLastExecutedCommand();
    }

    /// <summary>
    /// Define os métodos que um manager deve ter para utilização nos Dao's
    /// </summary>
    public interface IManager : DaoInterface
    {
        void OpenConnection();
        void CloseConnection();
        /// <summary>
        /// Commit or rollback must follow each begin, on the same manager.
        /// </summary>
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
        bool ConnectionIsOpen();
        AlroToPrincipal Principal { get; }
        /// <summary>
        /// Sets the user on whose behalf the DAOs act, read back through Principal.
        /// </summary>
        void SetPrincipal(AlroToPrincipal principal);
    }
}
