/*
 * Recipients and attachments collect in two lists until SendMailPopup copies them into unmanaged
 * arrays of Simple MAPI records, calls MAPISendMail and frees the arrays in its finally block.
 * Nothing clears the lists, so calling SendMailPopup again sends the same recipients and files
 * plus any added since.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace PRIRONOR
{
	/// <summary>
	/// Hands a message to the system mail program (Simple MAPI, mapi32.dll): recipients and
	/// attachments are collected, SendMailPopup opens the program's send window with them.
	/// </summary>
	public class MAPI
	{
		private readonly List<MapiRecipDesc> Recipients = new List<MapiRecipDesc>();
		private readonly List<string> Attachments = new List<string>();

		private const int MAPI_LOGON_UI = 0x00000001;
		private const int MAPI_DIALOG = 0x00000008;
		private const int MAPI_TO = 1;
		private const int MAPI_USER_ABORT = 1;

		public bool AddRecipientTo(string email)
		{
			if (string.IsNullOrWhiteSpace(email)) return false;
			// The address gets the "SMTP:" prefix and the bare text is also used as the display
			// name; a blank entry is not added and returns false.
			Recipients.Add(new MapiRecipDesc() { recipClass = MAPI_TO, name = email, address = "SMTP:" + email });
			return true;
		}

		public void AddAttachment(string fileName)
		{
			// Blank file names are skipped without notice.
			if (!string.IsNullOrWhiteSpace(fileName)) Attachments.Add(fileName);
		}

		/// <summary>
		/// Opens the mail program's send window; 0 on success, a negative number when it failed
		/// or was cancelled (the MAPI error code, negated).
		/// </summary>
		public int SendMailPopup(string subject, string body)
		{
			var msg = new MapiMessage() { subject = subject, noteText = body };
			IntPtr recips = IntPtr.Zero, files = IntPtr.Zero;
			try
			{
				// Records sit back to back, so with three recipients the third starts at 2 *
				// recipSize from recips.
				int recipSize = Marshal.SizeOf(typeof(MapiRecipDesc));
				if (Recipients.Count > 0)
				{
					recips = Marshal.AllocHGlobal(recipSize * Recipients.Count);
					for (int i = 0; i < Recipients.Count; i++) Marshal.StructureToPtr(Recipients[i], recips + i * recipSize, false);
					msg.recips = recips;
					msg.recipCount = Recipients.Count;
				}
				int fileSize = Marshal.SizeOf(typeof(MapiFileDesc));
				if (Attachments.Count > 0)
				{
					files = Marshal.AllocHGlobal(fileSize * Attachments.Count);
					for (int i = 0; i < Attachments.Count; i++)
						Marshal.StructureToPtr(new MapiFileDesc() { position = -1, path = Attachments[i], name = Path.GetFileName(Attachments[i]) }, files + i * fileSize, false);
					msg.files = files;
					msg.fileCount = Attachments.Count;
				}

				// MAPI_DIALOG opens the send window and MAPI_LOGON_UI lets MAPI ask for a logon;
				// no session or owner window is passed.
				int error = MAPISendMail(IntPtr.Zero, IntPtr.Zero, msg, MAPI_DIALOG | MAPI_LOGON_UI, 0);
				// Any nonzero code n comes back as -|n|, so a user abort (1) returns -1.
				return error == 0 ? 0 : -Math.Abs(error == MAPI_USER_ABORT ? MAPI_USER_ABORT : error);
			}
			finally
			{
				// DestroyStructure releases the strings StructureToPtr allocated for each record
				// before the block itself is freed.
				if (recips != IntPtr.Zero)
				{
					for (int i = 0; i < Recipients.Count; i++) Marshal.DestroyStructure(recips + i * Marshal.SizeOf(typeof(MapiRecipDesc)), typeof(MapiRecipDesc));
					Marshal.FreeHGlobal(recips);
				}
				if (files != IntPtr.Zero)
				{
					for (int i = 0; i < Attachments.Count; i++) Marshal.DestroyStructure(files + i * Marshal.SizeOf(typeof(MapiFileDesc)), typeof(MapiFileDesc));
					Marshal.FreeHGlobal(files);
				}
			}
		}

		[DllImport("MAPI32.DLL")]
		private static extern int MAPISendMail(IntPtr sess, IntPtr hwnd, MapiMessage message, int flg, int rsv);

		/// <summary>
		/// A class rather than a struct, so the message is passed to MAPISendMail by reference;
		/// field order must match the native layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private class MapiMessage
		{
			public int reserved;
			public string subject;
			public string noteText;
			public string messageType;
			public string dateReceived;
			public string conversationID;
			public int flags;
			public IntPtr originator;
			public int recipCount;
			public IntPtr recips;
			public int fileCount;
			public IntPtr files;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private class MapiFileDesc
		{
			public int reserved;
			public int flags;
			public int position;
			public string path;
			public string name;
			public IntPtr type;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private class MapiRecipDesc
		{
			public int reserved;
			public int recipClass;
			public string name;
			public string address;
			public int eIDSize;
			public IntPtr entryID;
		}
	}
}
