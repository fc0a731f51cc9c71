namespace AlroTo.Framework.Core
{
	/// <summary>
	/// Values shared by the whole program.
	/// </summary>
	public static class ConfigVars
	{
		/// <summary>
		/// The DebugMode setting, "true" or "false".
		/// </summary>
		public static bool DebugMode
		{
			get
			{
				bool debug;
				return bool.TryParse(Settings.GetString("DebugMode"), out debug) && debug;
			}
		}

		public static string DefaultConnectionString;
	}
}
