/*
 * Shares an ISharableObject's picture and/or text by copying it to the clipboard, saving it to a
 * file, or mailing it (email or text message). The dialog reads the last ShareAction saved for the
 * object, shows it in editable fields, builds a new ShareAction from them on Send and passes it to
 * ProcessShare. ProcessShare asks the object for its image and text and then branches on the share
 * type; email and text messages both go through SendMail. The ShareAction is saved back to
 * MTSettings only when the share succeeds.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// Something the user can share (a window, an alert): its picture, its text and the names the
	/// share files and messages carry.
	/// </summary>
	public interface ISharableObject
	{
		Image GetShareImage(ShareAction shareParams);
		string GetShareText(ShareAction shareParams);
		ShareFlags SupportedSharing { get; }
		string ShareFileBaseName { get; }
		string ShareContentIdentifier { get; }
		string ShareCaptionText { get; }
	}

	/// <summary>
	/// The share dialog (Show) and the sending of a share (ProcessShare): clipboard, file, email
	/// and text message. Mail goes out through the SMTP host of the sending account's provider
	/// (EmailServerSettings), or through MTSettings.SMTPRelay when that is set.
	/// </summary>
	public class ShareSelector : Form
	{
		private readonly ISharableObject SharedObject;
		private readonly Control ParentControl;
		private readonly ComboBox cbType = new ComboBox();
		private readonly CheckBox cbImage = new CheckBox();
		private readonly CheckBox cbText = new CheckBox();
		private readonly TextBox txtTo = new TextBox();
		private readonly TextBox txtFrom = new TextBox();
		private readonly TextBox txtSubject = new TextBox();
		private readonly TextBox txtMessage = new TextBox();
		private readonly Button btSend = new Button();
		private readonly Button btCancel = new Button();

		private ShareSelector(Control parent, ISharableObject sharedObject, ShareAction shareAction, ShareTypes shareType, ShareTypes excludeTypes)
		{
			ParentControl = parent;
			SharedObject = sharedObject;

			// The caption falls back from ShareCaptionText to ShareFileBaseName, then to an empty
			// string.
			Text = "Share " + (sharedObject?.ShareCaptionText ?? sharedObject?.ShareFileBaseName ?? "");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			ClientSize = new Size(360, 300);

			// The list keeps the fixed order Clipboard, File, Email, SMS and drops any type set in
			// the excludeTypes mask. For example, excluding SMS leaves three entries.
			var types = new[] { ShareTypes.Clipboard, ShareTypes.File, ShareTypes.Email, ShareTypes.SMS }.Where(X => (X & excludeTypes) == 0).ToArray();
			cbType.DropDownStyle = ComboBoxStyle.DropDownList;
			foreach (var t in types) cbType.Items.Add(t);

			int y = 10;
			AddRow("Share to:", cbType, ref y);
			cbImage.Text = "Picture"; cbText.Text = "Text";
			cbImage.SetBounds(100, y, 100, 20); cbText.SetBounds(200, y, 100, 20);
			Controls.Add(cbImage); Controls.Add(cbText); y += 28;
			AddRow("From:", txtFrom, ref y);
			AddRow("To:", txtTo, ref y);
			AddRow("Subject:", txtSubject, ref y);
			txtMessage.Multiline = true;
			AddRow("Message:", txtMessage, ref y, 90);

			btSend.Text = "Send"; btCancel.Text = "Cancel";
			btSend.SetBounds(190, ClientSize.Height - 34, 75, 24);
			btCancel.SetBounds(275, ClientSize.Height - 34, 75, 24);
			btCancel.DialogResult = DialogResult.Cancel;
			btSend.Click += BtSend_Click;
			Controls.Add(btSend); Controls.Add(btCancel);
			AcceptButton = btSend; CancelButton = btCancel;

			// With no action passed in, the last saved action for this object and type is used, or
			// a new default one.
			if (shareAction == null) shareAction = MTSettings.GetLastShareAction(sharedObject, shareType) ?? new ShareAction();
			if (shareType != ShareTypes.Unknown) shareAction.ShareType = shareType;
			// An excluded or unknown type selects the first offered type. If every type is
			// excluded, nothing is selected and Send does nothing.
			cbType.SelectedItem = types.Contains(shareAction.ShareType) ? shareAction.ShareType : (types.Length > 0 ? (object)types[0] : null);
			var supported = sharedObject?.SupportedSharing ?? ShareFlags.None;
			cbImage.Enabled = (supported & ShareFlags.SupportsImage) != 0;
			cbText.Enabled = (supported & (ShareFlags.SupportsText | ShareFlags.SupportsTextShort)) != 0;
			cbImage.Checked = cbImage.Enabled && shareAction.IsSetImage;
			// Text starts checked whenever the picture is not, so a text-capable object never
			// opens with nothing chosen.
			cbText.Checked = cbText.Enabled && (shareAction.IsSetText || !cbImage.Checked);
			txtFrom.Text = shareAction.SendAccount ?? MTSettings.AppUserEmail;
			// One box serves both address kinds; BtSend_Click writes it back to AddressTOSMS or
			// AddressTO to match the chosen type.
			txtTo.Text = shareAction.ShareType == ShareTypes.SMS ? shareAction.AddressTOSMS : shareAction.AddressTO;
			txtSubject.Text = shareAction.TextSubject ?? sharedObject?.ShareCaptionText;
			txtMessage.Text = shareAction.TextMessage;
		}

		/// <summary>
		/// Labels sit at x=10 and controls at x=100, 250 wide. y advances by the height plus 6, so
		/// a default 22-high row moves y by 28.
		/// </summary>
		private void AddRow(string label, Control ctl, ref int y, int height = 22)
		{
			var lbl = new Label() { Text = label, AutoSize = false };
			lbl.SetBounds(10, y + 3, 85, 18);
			ctl.SetBounds(100, y, 250, height);
			Controls.Add(lbl); Controls.Add(ctl);
			y += height + 6;
		}

		private void BtSend_Click(object sender, EventArgs e)
		{
			if (cbType.SelectedItem == null) return;

			var sa = new ShareAction();
			sa.ShareType = (ShareTypes)cbType.SelectedItem;
			sa.IsSetImage = cbImage.Checked;
			sa.IsSetText = cbText.Checked;
			sa.SendAccount = txtFrom.Text.Trim();
			if (sa.ShareType == ShareTypes.SMS) sa.AddressTOSMS = txtTo.Text.Trim(); else sa.AddressTO = txtTo.Text.Trim();
			sa.TextSubject = txtSubject.Text;
			sa.TextMessage = txtMessage.Text;

			// The password comes from the ShareSites entry whose SiteID matches the sender's
			// server settings. When nothing matches, the default pair has a null Value and no
			// password is set.
			if (sa.ShareType == ShareTypes.Email || sa.ShareType == ShareTypes.SMS)
			{
				var serverSettings = EmailServerSettings.GetEmailSettingsForAddress(sa.SendAccount);
				var smtpUser = serverSettings == null ? default : MTSettings.ShareSites.FirstOrDefault(X => X.Value.SiteID == serverSettings.ID);
				if (smtpUser.Value != null) sa.EmailPassword = smtpUser.Value.Password;
			}

			// On failure the dialog stays open with the user's entries so they can be corrected.
			if (ProcessShare(sa, SharedObject, ParentControl))
			{
				MTSettings.SetLastShareAction(SharedObject, sa);
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		/// <summary>
		/// Opens the share dialog at the given screen point.
		/// </summary>
		public static void Show(Control parent, Point location, ISharableObject sharedObject, ShareAction shareAction, bool modal, ShareTypes shareType, ShareTypes excludeTypes, string caption, bool topMost)
		{
			if (sharedObject == null) return;

			// Opening is wrapped in a delegate so it can be posted to the parent's UI thread. In
			// that case Show returns before the window appears.
			Action open = () =>
			{
				var win = new ShareSelector(parent, sharedObject, shareAction, shareType, excludeTypes);
				if (!string.IsNullOrWhiteSpace(caption)) win.Text = caption;
				win.Location = location;
				win.TopMost = topMost;
				// Without a parent the dialog is always modal.
				if (modal || parent == null) win.ShowDialog(parent?.FindForm());
				else win.Show(parent.FindForm());
			};

			if (parent != null && parent.InvokeRequired) parent.BeginInvoke(open);
			else open();
		}

		/// <summary>
		/// Sends one share. Returns false, after telling the user, when the share is incomplete
		/// or sending failed.
		/// </summary>
		public static bool ProcessShare(ShareAction sa, ISharableObject sharedObject, Control parent = null)
		{
			if (sa == null || sharedObject == null) return false;

			try
			{
				string text = null;
				Image image = null;
				if (sa.IsSetImage) image = sharedObject.GetShareImage(sa);
				// Text is also fetched when no image came back, so a picture-only share whose
				// image is null still sends text.
				if (sa.IsSetText || image == null) text = sharedObject.GetShareText(sa);

				switch (sa.ShareType)
				{
					case ShareTypes.Clipboard:
						Action copy = () =>
						{
							var data = new DataObject();
							if (text != null) data.SetText(text);
							if (image != null) data.SetImage(image);
							// Passing true keeps the data on the clipboard after the application
							// exits. The copy is run on the parent's thread when the caller is on
							// another one.
							Clipboard.SetDataObject(data, true);
						};
						if (parent != null && parent.InvokeRequired) parent.Invoke(copy); else copy();
						return true;

					case ShareTypes.File:
						string folder = string.IsNullOrWhiteSpace(sa.FileLocation) ? MTSettings.UserSavePath : sa.FileLocation;
						// A generated name is the base name, an underscore, the local time as
						// yyyyMMdd_HHmmss and the action's file extension.
						string fileName = string.IsNullOrWhiteSpace(sa.FileName) ? $"{sharedObject.ShareFileBaseName}_{DateTime.Now:yyyyMMdd_HHmmss}{sa.GetFileExtension()}" : sa.FileName;
						string path = Path.Combine(folder, fileName);
						Directory.CreateDirectory(folder);
						// The picture is always written as PNG. Otherwise the text is written as
						// UTF-8, or an empty file when there is no text.
						if (image != null && sa.IsSetImage) image.Save(path, ImageFormat.Png);
						else File.WriteAllText(path, text ?? "", Encoding.UTF8);
						// The name actually used is recorded in the action, which the dialog then
						// saves.
						sa.FileName = fileName;
						return true;

					case ShareTypes.Email:
						return SendMail(sa, sa.AddressTO, sharedObject, text, image);

					case ShareTypes.SMS:
						return SendMail(sa, sa.AddressTOSMS, sharedObject, text, image);

					default:
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, $"Sharing to {sa.ShareType} is not available.");
						return false;
				}
			}
			catch (Exception ex)
			{
				// Any exception is shown to the user and logged with the action's description, and
				// the share counts as failed.
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, "Sharing failed: " + ex.Message, null, ex, sa.LogDesc);
				return false;
			}
		}

		private static bool SendMail(ShareAction sa, string addressTO, ISharableObject sharedObject, string text, Image image)
		{
			// Both the sender and at least one recipient are required before any server lookup.
			if (string.IsNullOrWhiteSpace(addressTO) || string.IsNullOrWhiteSpace(sa.SendAccount))
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, "Sharing needs a sending account and an address to send to.");
				return false;
			}

			var serverSettings = EmailServerSettings.GetEmailSettingsForAddress(sa.SendAccount);
			string host = serverSettings?.Host;
			int port = serverSettings?.Port ?? 0;
			bool ssl = serverSettings?.EnableSsl ?? false;
			// A relay overrides the provider's server. It is read as "host" or "host:port", port
			// 25 is used when no port part is given, and SSL is turned off.
			if (!string.IsNullOrWhiteSpace(MTSettings.SMTPRelay))
			{
				var hp = MTSettings.SMTPRelay.Split(':');
				host = hp[0];
				port = hp.Length > 1 ? hp[1].TryParse(25) : 25;
				ssl = false;
			}
			if (string.IsNullOrWhiteSpace(host))
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, $"No mail server is known for {sa.SendAccount}.");
				return false;
			}

			using (var msg = new MailMessage())
			{
				msg.From = new MailAddress(sa.SendAccount);
				// Recipients may be separated by commas or semicolons, and empty pieces are
				// skipped; "a@x; b@y," gives two addresses.
				foreach (var to in addressTO.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
					msg.To.Add(to.Trim());
				// A blank subject falls back to the object's caption.
				msg.Subject = string.IsNullOrWhiteSpace(sa.TextSubject) ? sharedObject.ShareCaptionText : sa.TextSubject;
				var body = new StringBuilder();
				// The body holds the user's message, then the share text, each on its own line;
				// either is left out when blank.
				if (!string.IsNullOrWhiteSpace(sa.TextMessage)) body.AppendLine(sa.TextMessage);
				if (!string.IsNullOrWhiteSpace(text)) body.AppendLine(text);
				msg.Body = body.ToString();
				MemoryStream imageStream = null;
				if (image != null)
				{
					imageStream = new MemoryStream();
					// Text messages get a JPEG and email gets a PNG. The attachment is named from
					// the base name plus the action's extension.
					image.Save(imageStream, sa.ShareType == ShareTypes.SMS ? ImageFormat.Jpeg : ImageFormat.Png);
					// The stream is rewound so the attachment is read from its start.
					imageStream.Position = 0;
					msg.Attachments.Add(new Attachment(imageStream, sharedObject.ShareFileBaseName + sa.GetFileExtension()));
				}

				using (var smtp = new SmtpClient(host, port))
				{
					smtp.EnableSsl = ssl;
					// Credentials are attached only when a password is known; otherwise the server
					// is contacted without a login.
					if (!string.IsNullOrEmpty(sa.EmailPassword)) smtp.Credentials = new NetworkCredential(sa.SendAccount, sa.EmailPassword);
					smtp.Send(msg);
				}
				imageStream?.Dispose();
			}

			// A trace line is written only when logging level 10 is enabled.
			if (MTLogging.Level(10)) Trace.WriteLine($"ShareSelector - sent {sa.ShareType} to {addressTO} through {host}:{port}", "~INF~");
			return true;
		}
	}
}
