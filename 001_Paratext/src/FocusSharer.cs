/*
 * Shares the current scripture reference between this program and others on the same machine.
 * Setting ReferenceString or Reference stores the text as the default value of a per-user registry
 * key and broadcasts a registered window message naming the focus type. It can also steer open
 * Bible windows in an external library application through COM automation. In the other direction,
 * the class installs itself as an application message filter; when the broadcast arrives, it
 * rereads the key and raises ReferenceReceived if the stored text differs from its own. The
 * constructor is private, so only the shared Instance exists.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Paratext
{
	/// <summary>
	/// This class is responsible for being the notification point that informs
	/// other applications running on the machine what the current scripture focus
	/// is within this application.
	/// </summary>
	public class FocusSharer : IMessageFilter
	{
		#region Embedded Classes
		[DllImport("user32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern uint RegisterWindowMessage(string lpString);
		[DllImport("user32.dll", EntryPoint="PostMessageA", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern uint PostMessage(int hWnd, uint Msg, int wParam, int lParam);
		#endregion

		#region Properties
		private string reference = "";
		#endregion

		#region Construction & Initialization
		private FocusSharer()
		{
			// RegisterWindowMessage returns the same id to every process that registers the same
			// string, which lets senders and receivers agree on the message without a fixed
			// number.
			Application.AddMessageFilter(this) ;
			focusMessage = RegisterWindowMessage(SFFOCUSMESSAGE);
		}

		public event EventHandler ReferenceReceived;
		#endregion

		#region Interface Implementations

		/// <summary>
		/// Any ScriptureReferenceType string in the form "chap/verse"
		/// where: chap is either ch, chap or chapter, with an optional "." and then
		/// a value.  V is either v, verse or vs, again followed by an optional "." and 
		/// a value.  An example is "chapter 2 verse.3."
		/// </summary>
		public string ReferenceString
		{
			get
			{
				return reference;
			}
			set
			{
				// The text is stored and shared as given, with no parsing or versification change,
				// unlike the Reference setter.
				reference = value;
				SendContext(FocusTypes.ScriptureReferenceFocus, reference);
			}
		}

		/// <summary>
		/// Reads parse the stored text with English versification and return null on a parse error.
		/// Writes copy the given reference and convert it to English versification, so the shared
		/// string is always in that scheme whatever the caller used.
		/// </summary>
		public VerseRef Reference
		{
			get
			{
				VerseRef result = new VerseRef();
				result.Versification = ScrVers.English; // This version is unencumbered
				try
				{
					result.Parse(reference);
					return result;
				}
				catch (VerseRefException)
				{
					return null;
				}
			}
			set
			{
				VerseRef temp = new VerseRef(value);
				temp.ChangeVersification(ScrVers.English); // This version is unencumbered
				reference = temp.ToString();
				SendContext(FocusTypes.ScriptureReferenceFocus, reference);
			}
		}

		/// <summary>
		/// If true, focus is sent also to Libronix using OLE Automation
		/// so that Bibles in Libronix will be updated.
		/// </summary>
		public bool SendToLibronix
		{
			get
			{
				return sendToLibronix;
			}
			set
			{
				sendToLibronix = value;
			}
		}

		/// <summary>
		/// Send a VerseRef string to the shared registry area and signal
		/// other applications that they should reference it.
		/// </summary>
		/// <param name="focusType"></param>
		/// <param name="value"></param>
		private void SendContext(FocusTypes focusType, string value)
		{
			if (focusType != FocusTypes.ScriptureReferenceFocus)
				return;
			// The key is opened, not created; if it does not already exist, nothing is written,
			// broadcast or sent to the library.
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\SantaFe\\Focus\\ScriptureReference", true);
			if (key == null)
				return;
			key.SetValue("", value);
			key.Close();
			// wParam carries the focus type so receivers can ignore other kinds; lParam is unused.
			PostMessage(HWND_BROADCAST, focusMessage, (int)focusType, 0);
			if (sendToLibronix)
				SendLibronixVerseRef(value);
		}

		/// <summary>
		/// Convert the reference string into a Libronix verse reference, and
		/// make OLE calls into Libronix to update itself.
		/// </summary>
		/// <param name="value"></param>
		private void SendLibronixVerseRef(string value)
		{
			string lRef = FormatLibronixReference(value);
			if (lRef == "")
				return;
			try
			{
				// GetActiveObject throws when the application is not running; the exception lands
				// in the catch below and leaves the call a silent no-op. Only windows whose Type
				// is "resource" and whose active data type starts with "bible", in any letter
				// case, are moved.
				object objLbx = Marshal.GetActiveObject("LibronixDLS.LbxApplication");
				GetMember(objLbx, "Application");
				object windows = GetMember(objLbx, "windows");
				int count = (int)GetMember(windows, "count");
				for (int i = 0; i < count; i++)
				{
					object window = GetMember(windows, "Item", i);
					string type = GetMember(window, "Type") as string;
					if (type == "resource")
					{
						object info = GetMember(window, "Info");
						object objDataType = GetMember(info, "ActiveDataType");
						if ((objDataType is string) && ((string)objDataType
							).ToLower().StartsWith("bible"))
						{
							GetMember(info, "GoToReference", lRef);
						}
					}
				}
			}
			catch (Exception)
			{
				// Most likely, Libronix isn't installed or it isn't running.
			}
		}
		/// <summary>
		/// Makes a late-bound call through reflection, so the COM object can be driven without a
		/// type library. The flags let the same helper invoke a method or read a property, with
		/// args passed as its arguments or index.
		/// </summary>
		private object GetMember(object target, string name, params object[] args)
		{
			return target.GetType().InvokeMember( name,
				System.Reflection.BindingFlags.InvokeMethod |
				System.Reflection.BindingFlags.GetProperty |
				System.Reflection.BindingFlags.DeclaredOnly |
				System.Reflection.BindingFlags.NonPublic |
				System.Reflection.BindingFlags.Public |
				System.Reflection.BindingFlags.Instance,
				null,
				target,
				args);
		}

		/// <summary>
		/// Retreive a shared VerseRef value from the registry and trigger
		/// a ScriptureRefrence New event based on it.
		/// </summary>
		/// <param name="focusType"></param>
		private void ReceiveContext(FocusTypes focusType)
		{
			if (focusType != FocusTypes.ScriptureReferenceFocus)
				return;
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\SantaFe\\Focus\\ScriptureReference");
			if (key == null)
				return;
			string value =  key.GetValue("") as string;
			key.Close();
			if (value == null)
				return;
			// SendContext updates reference before broadcasting, so the echo of this program's own
			// message finds the same text and raises no event.
			if (value != reference)
			{
				reference = value;
				if (ReferenceReceived != null)
					ReferenceReceived(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// This is the message that occurs on the message queue that
		/// this program is handling.  This allows the Scripture References
		/// to relink into synch oif they get unsynched
		/// </summary>
		/// <param name="m"></param>
		/// <returns></returns>
		public bool PreFilterMessage(ref Message m)
		{
			if (m.Msg == focusMessage)
				ReceiveContext((FocusTypes)m.WParam.ToInt32());
			// Returning false lets the message continue to normal dispatch, so other filters and
			// windows still see it.
			return false;
		}
		#endregion

		#region Other Methods
		/// <summary>
		/// Returns "" when the text does not parse as a reference, or the parsed reference is not
		/// valid or its book number is 87 or more, which stops SendLibronixVerseRef before any COM
		/// call. Numbers below 40 pass through
		/// unchanged, 40 to 66 shift up by 21, and 67 to 86 are mapped one by one. For example,
		/// book 45, chapter 3, verse 16 gives "bible.66.3.16", and book 79 becomes book 55.
		/// </summary>
		private string FormatLibronixReference(string data)
		{
			int libronixBook;

			VerseRef reference = new VerseRef();
			reference.Versification = ScrVers.English; // This version is unencumbered
			try
			{
				reference.Parse(data);
			}
			catch (VerseRefException)
			{
				return "";
			}
			if (!reference.Valid)
				return "";

			if (reference.BookNum > 87)
				return "";
			if (reference.BookNum < 40)
				libronixBook = reference.BookNum;
			else if ((reference.BookNum > 39) &&
				(reference.BookNum < 67))
			{
				libronixBook = reference.BookNum + 21;
			}
			else if (reference.BookNum == 67)
				libronixBook = 40;
			else if (reference.BookNum == 68)
				libronixBook = 41;
			else if (reference.BookNum == 69)
				libronixBook = 42;
			else if (reference.BookNum == 70)
				libronixBook = 43;
			else if (reference.BookNum == 71)
				libronixBook = 44;
			else if (reference.BookNum == 72)
				libronixBook = 45;
			else if (reference.BookNum == 73)
				libronixBook = 46;
			else if (reference.BookNum == 74)
				libronixBook = 47;
			else if (reference.BookNum == 75)
				libronixBook = 48;
			else if (reference.BookNum == 76)
				libronixBook = 49;
			else if (reference.BookNum == 77)
				libronixBook = 50;
			else if (reference.BookNum == 78)
				libronixBook = 51;
			else if (reference.BookNum == 79)
				libronixBook = 55;
			else if (reference.BookNum == 80)
				libronixBook = 57;
			else if (reference.BookNum == 81)
				libronixBook = 52;
			else if (reference.BookNum == 82)
				libronixBook = 56;
			else if (reference.BookNum == 83)
				libronixBook = 53;
			else if (reference.BookNum == 84)
				libronixBook = 54;
			else if (reference.BookNum == 85)
				libronixBook = 58;
			else if (reference.BookNum == 86)
				libronixBook = 59;
			else
				return "";
			return string.Format("bible.{0}.{1}.{2}", 
				libronixBook, reference.Chapter, reference.Verse);
		}
		#endregion

		#region Data members
		// The only place that can be updated.
		public static readonly FocusSharer Instance = new FocusSharer();
		/// <summary>
		/// As the PostMessage target, this Win32 value addresses every top-level window.
		/// </summary>
		private const int HWND_BROADCAST = 0xFFFF;
		public const string SFFOCUSMESSAGE = "SantaFeFocus";
		/// <summary>
		/// The constructor sets this message id, and PreFilterMessage compares every incoming
		/// message against it.
		/// </summary>
		private uint focusMessage;
		private bool sendToLibronix;
		#endregion
	} // End of FocusSender Class
}
