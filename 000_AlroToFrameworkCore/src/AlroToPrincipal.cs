using System.Security.Principal;

namespace AlroTo.Framework.Core
{
	/// <summary>
	/// The user on whose behalf the DAOs act.
	/// </summary>
	public class AlroToPrincipal : GenericPrincipal
	{
		public AlroToPrincipal(IIdentity identity, string[] roles) : base(identity, roles) {}
	}
}
