namespace BriteLio.Service.Controllers.v1
{
	public partial class SystemController : BaseApiController
	{
		/// <summary>
		/// Returns true when the object exists, contains the key and the key's value is not null
		/// </summary>
		private static bool ContainsKeyAndIsNotNull(dynamic obj, string key)
		{
			// Short-circuit order matters: ContainsKey is bound at runtime, so a null obj would
			// throw first.
			return obj != null && obj.ContainsKey(key) && obj[key] != null;
		}
	}
}
