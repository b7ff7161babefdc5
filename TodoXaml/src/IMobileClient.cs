/*
 * Declares Azure Mobile Services sign-in through a chosen provider, and sign-out.
 */
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;

namespace TodoXaml
{
	public interface IMobileClient
	{
		Task<MobileServiceUser> Authorize (MobileServiceAuthenticationProvider provider);
		void Logout ();
	}
}
