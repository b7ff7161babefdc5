/*
 * Declares platform email: whether sending is possible, two overloads that open a draft for one or
 * several recipients with attachments, and CreateTestMessage3.
 */
using System.Collections.Generic;

namespace TodoXaml
{
	public interface IEmailService
	{
		bool CanSend { get; }
		void ShowDraft(string subject, string body, bool html, string to, IEnumerable<string> attachments);
		void ShowDraft(string subject, string body, bool html, string[] to, string[] cc, string[] bcc, IEnumerable<string> attachments);
		string CreateTestMessage3(string emailTo, string pwd, List<Params> __params);
	}
}
