/*
 * Sends the mails the program builds (invoices, orders, accounting reports, error reports) with
 * their attachments through the company's own SMTP settings (CompanyModel: SmtpClient, EmailPort,
 * Email as sender and user name, EmailPassword), by System.Net.Mail.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using Pos_dk.Helper;
using Pos_dk.Models;

namespace Pos_dk.Services.Email
{
    public class EmailService
    {
        /// <summary>
        /// Sends one mail to <paramref name="toEmail"/> (several addresses may be separated by ',')
        /// with the files of <paramref name="attachments"/>. The body is sent as HTML when it
        /// holds HTML tags (the e-mail texts are edited as HTML), otherwise as plain text.
        /// Returns true when the SMTP server accepted the mail; errors are logged and give false.
        /// </summary>
        public async Task<bool> Email_send(string toEmail, List<string> attachments, string body, string subject)
        {
            CompanyModel company = GlobalInfo.CompanyInfo;
            try
            {
                using (MailMessage mail = new MailMessage())
                {
                    mail.From = new MailAddress(company.Email.Trim(), company.Navn ?? company.Email.Trim());
                    mail.To.Add(toEmail);
                    mail.Subject = subject ?? string.Empty;
                    mail.Body = body ?? string.Empty;
                    mail.IsBodyHtml = IsHtml(mail.Body);
                    mail.BodyEncoding = System.Text.Encoding.UTF8;
                    mail.SubjectEncoding = System.Text.Encoding.UTF8;

                    foreach (string file in attachments)
                        mail.Attachments.Add(new Attachment(file));

                    int port = company.EmailPort > 0 ? company.EmailPort : 587;
                    using (SmtpClient smtp = new SmtpClient(company.SmtpClient.Trim(), port))
                    {
                        smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                        smtp.UseDefaultCredentials = false;
                        smtp.Credentials = new NetworkCredential(company.Email.Trim(), company.EmailPassword ?? string.Empty);
                        // Port 25 is the plain relay port; every other port (587 and the like) asks for TLS.
                        smtp.EnableSsl = port != 25;
                        smtp.Timeout = 100000;

                        await smtp.SendMailAsync(mail);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Email_send", "EmailService", ex.Message);
                return false;
            }
        }

        private static bool IsHtml(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            int open = text.IndexOf('<');
            return open >= 0 && text.IndexOf('>', open) > open;
        }
    }
}
