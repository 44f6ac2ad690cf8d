/*
 * Sends one HTML email over SMTP and reports the outcome as a bool. SendMail builds the message,
 * adds an optional file attachment, and sets credentials only when a password is given. Once the
 * send is attempted, it disposes what it created and deletes the attached file, whether or not
 * sending worked.
 */
using System;
using System.Web;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Data.SqlClient;
using System.Net.Mail;
using System.IO;
using System.Web.Configuration;
using System.Data.Odbc;
using WELTAZO;

public static class Mail
{
    public static bool SendMail(string fromAddress, string toAddress, string subject, string body, string host, int port, string Password, string filePath = null)
	{
        bool result = false;
		MailMessage msg = new MailMessage();
		msg.From = new MailAddress(fromAddress);
		msg.To.Add(toAddress);
		msg.Subject = subject;
		msg.IsBodyHtml = true; 
		Attachment attachment = null;
        // A null or empty filePath means no attachment. Otherwise the file is opened here, before
        // the try, so a missing file throws to the caller instead of returning false.
        if (!string.IsNullOrEmpty(filePath))
        {
            attachment = new Attachment(filePath);
            msg.Attachments.Add(attachment);
        }
        msg.Body = body;
		SmtpClient client = new SmtpClient(host,port);
        if(!string.IsNullOrEmpty(Password))
        {            
            // fromAddress is also used as the login name.
            client.Credentials = new System.Net.NetworkCredential(fromAddress, Password);
        }
		try
		{
			client.Send(msg);
            result = true;
		}
		catch (Exception)
		{
            // Any send error is swallowed and reported only as false.
            result = false;			
		}
		finally
		{
			if (attachment != null) 
			{
				// Disposing first closes the file handle so File.Delete can remove the file; the
				// caller's file is deleted even when sending failed.
				attachment.Dispose();
				System.IO.File.Delete(filePath);
			}
			msg.Dispose();			
			client.Dispose();
		} 
        return result;
	}
}
