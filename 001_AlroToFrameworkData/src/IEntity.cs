using System;
using System.Collections.Generic;
using System.Data;

namespace AlroTo.Framework.Data
{
	/// <summary>
	/// Interface que todas as entidades DO do projeto devem implementar.
	/// </summary>
	/// 
	public interface IEntity
	{
		/// <summary>
		///  Retorna o nome da tabela da entidade.
		/// </summary>
		/// <returns>Retorna o nome da tabela da entidade.</returns>
		string GetTableName();

		//Retorna o nome do Indice
		string GetIndexName();

		/// <summary>
		///  Retorna a lista com o nome de todas os campos da entidade.
		/// </summary>
		/// <returns>List<string> - Retorna a lista com o nome de todas os campos da entidade.</returns>
		List<string> GetFieldsName();

		/// <summary>
		///  Preenche a lista informada com o nome de todas os campos da entidade.
		/// </summary>
		void GetFieldsName(List<string>fields);

		/// <summary>
		/// Obtém o valor do atributo como string.
		/// </summary>
		/// <param name="FieldName">Nome do campo desejado.</param>
		/// <returns>string - Valor do atributo como string.</returns>
		string GetMemberValueAsString(string FieldName);

		/// <summary>
		///  Define os valores dos atributos da entidade para os valores do IDataReader.
		/// </summary>
		/// <param name="values">IDataReader - Contem os valores para setar os atributos da entidade.</param>
		void SetMembers(IDataReader values);

		/// <summary>
		///  Retorna o ID da entidade.
		/// </summary> 
		long? GetIndexValue();

		/// <summary>
		/// Obtém o nome da sequencia utilizada para autopopular o campo do locId.
		/// </summary>
		/// <returns>string - O nome da sequencia usada para a tabela.</returns>
		String GetSequenceName();

		/// <summary>
		///  Define um novo ID para a entidade.
		/// </summary>
		/// <param name="ID">long - Novo ID da entidade.</param> 
		void SetNewID(long ID);

		/// <summary>
		///  Retorna os campos que foram modificados manualmente.
		/// </summary>
		List<string> GetChangedFields();

		/// <summary>
		///  Para uso exclusivamente do DAO. Inicializa a entidade.
		/// </summary>
		void BeginInit();

		/// <summary>
		///  Para uso exclusivamente do DAO. Finaliza a inicialização da entidade.
		/// </summary>
		void EndInit();
	}
}
