using System;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace MetatOGGer
{
	/// <summary>
	/// Entry point of the application.
	/// </summary>
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			// This catches exceptions on non-UI threads; ThreadException below catches those from
			// Windows Forms message handling.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
			Application.EnableVisualStyles();
			// The language chosen in the menu takes effect here, at the next start.
			if (Properties.Settings.Default.Language.Length != 0)
				Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Properties.Settings.Default.Language);
			Application.Run(new MainForm());
		}
		static void Application_ThreadException(object sender, ThreadExceptionEventArgs e) {
			SendBugReport(e.Exception);
		}
		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
			SendBugReport((Exception)e.ExceptionObject);
		}
		/// <summary>
		/// Sends the bug report.
		/// </summary>
		/// <param name="ex">The ex.</param>
		static void SendBugReport(Exception ex) {
			// Test for network
			if (NetworkInterface.GetIsNetworkAvailable()) {
				StringBuilder msg = new StringBuilder();
				msg.AppendLine("Message :").AppendLine(ex.Message);
				msg.AppendLine().AppendLine("Source :").AppendLine(ex.Source);
				msg.AppendLine().AppendLine("Stack Trace :").AppendLine(ex.StackTrace);
				if (ex.InnerException != null) {
					msg.AppendLine().AppendLine("Inner Message :").AppendLine(ex.InnerException.Message);
					msg.AppendLine().AppendLine("Inner Source :").AppendLine(ex.InnerException.Source);
					msg.AppendLine().AppendLine("Inner Stack Trace :").AppendLine(ex.InnerException.StackTrace);
				}
				MailMessage mail = new MailMessage();
				MailAddress reportAddress = new MailAddress("bugreport@mail.example", "MetatOGGer");
				mail.To.Add(reportAddress);
				mail.From = reportAddress;
				// To know the version
				mail.Subject = string.Format("[MetatOGGer {0}] Unhandled Exception", Assembly.GetExecutingAssembly().GetName().Version);
				mail.Body = msg.ToString();
				mail.Priority = MailPriority.High;
				SmtpClient client = new SmtpClient("smtp.free.fr");
				// This sends synchronously from the failing thread; an SMTP exception raised
				// here is ignored so the handler itself does not throw.
				try {
					client.Send(mail);
				} catch (SmtpException) {
				}
			} else
				// With no network to send the report, the error is shown instead of dropped
				MessageBox.Show(ex.Message, "MetatOGGer", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
