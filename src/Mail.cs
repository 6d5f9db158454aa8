/*
 * Builds and sends one e-mail through a given SMTP server with System.Web.Mail, returning a status
 * or error string instead of throwing.
 */
using System;
using System.Web.Mail;
using System.Text;

namespace Welsano
{
	public class Mail
	{
		public Mail ()
		{
			Console.WriteLine ("Loading MAIL.");
		}

		public string SendMail (StringBuilder Contenu, string Subject, string MailTo, string MailFrom, string SMTPServer, bool InHTML)
		{
			string retour = string.Empty;
			MailMessage ElMail = null;
			Encoding iso = Encoding.GetEncoding ("iso-8859-1");
			try {
				ElMail = new MailMessage ();
				ElMail.Body = Contenu.ToString ();
				ElMail.BodyEncoding = iso;
				if (InHTML)
					ElMail.BodyFormat = MailFormat.Html; 
				else
					ElMail.BodyFormat = MailFormat.Text;
				ElMail.Subject = Subject;
				ElMail.From = MailFrom;
				ElMail.To = MailTo;
				// SmtpServer is a static property, so this setting applies process-wide to any
				// later SmtpMail.Send.
				SmtpMail.SmtpServer = SMTPServer;
				SmtpMail.Send (ElMail);
				retour = "Mail sent to " + MailTo;
			} catch (Exception exp) {
				// Any failure, including a null Contenu, becomes this text with the full exception
				// details, so callers must inspect the returned string to detect errors.
				retour = "Error in Sendmail function - Details : " + exp.ToString ();
			} finally {
				ElMail = null;
				iso = null;
			}
			return retour;
		}
	}
}
