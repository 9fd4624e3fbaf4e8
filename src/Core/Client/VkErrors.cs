namespace GARRITIX.Core.Client
{
	/// <summary>
	/// Error codes of VK's API that WebClient tells apart.
	/// </summary>
	public static class VkErrors
	{
		/// <summary>
		/// "User authorization failed", which VK also answers when the token was given to another
		/// ip address.
		/// </summary>
		public const int USER_AUTHORIZATION_FAILED = 5;

		public const int TOO_MANY_REQUESTS_PER_SECOND = 6;
	}
}
