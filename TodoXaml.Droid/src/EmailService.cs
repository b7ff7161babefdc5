/*
 * Implements IEmailService: the draft methods never show a composer, and CreateTestMessage3 sends
 * the reminder directly through SmtpClient, taking host, port, sender and subject from the Params
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using Xamarin.Forms;

[assembly: Dependency(typeof(TodoXaml.EmailService))]
namespace TodoXaml
{
    /// <summary>
    /// Sends the password reminder over SMTP, with the server named by the mail_* Params rows.
    /// </summary>
    public class EmailService : IEmailService
    {
        public bool CanSend { get { return true; } }

        public void ShowDraft(string subject, string body, bool html, string to, IEnumerable<string> attachments)
        {
            // Wraps the one recipient in an array, with empty cc and bcc lists.
            ShowDraft(subject, body, html, new[] { to }, new string[0], new string[0], attachments);
        }

        public void ShowDraft(string subject, string body, bool html, string[] to, string[] cc, string[] bcc, IEnumerable<string> attachments)
        {
            throw new NotSupportedException("No mail composer on this device");
        }

        /// <summary>
        /// "OK" once the message is sent, else the error's text.
        /// </summary>
        public string CreateTestMessage3(string emailTo, string pwd, List<Params> __params)
        {
            try
            {
                // Takes the first ParamsValue whose ParamsTypeId matches; a missing name yields
                // null.
                Func<string, string> param = name => __params.Where(p => p.ParamsTypeId == name).Select(p => p.ParamsValue).FirstOrDefault();
                // Convert.ToInt32 turns a null port into 0 and throws on non-numeric text; the
                // client and the message are disposed even when Send throws.
                using (var client = new SmtpClient(param("mail_host"), Convert.ToInt32(param("mail_port"))))
                using (var message = new MailMessage(param("mail_from"), emailTo, param("mail_subject"), "Tu contraseña es: " + pwd))
                {
                    client.Send(message);
                }
                return "OK";
            }
            catch (Exception ex)
            {
                // Every failure, whether port parsing or sending, comes back as text, so only the
                // exact result OK means the message went out.
                return ex.Message;
            }
        }
    }
}
