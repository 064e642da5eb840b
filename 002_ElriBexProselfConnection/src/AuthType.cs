/*
 * Names three authentication schemes, basic, NTLM and Kerberos, valued 0 to 2.
 */
namespace ElriBex.Proself.Connection
{
	public enum AuthType
	{
		basic,
		NTLM,
		Kerberos
	}
}
