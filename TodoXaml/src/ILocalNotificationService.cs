/*
 * Declares local notifications raised from a message and title, from a string list, or with an
 * action.
 */
using System.Collections.Generic;

namespace TodoXaml
{
	public interface ILocalNotificationService
	{
		void CreateLocalNotification(string message, string title);
		void CreateLocalNotification(List<string> storeFound);
		void CreateLocalNotificationGen(string message, string title, string action);
	}
}
