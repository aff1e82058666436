/*
 * Supplies the registered user's name and converts names to and from an escaped form used for file
 * names.
 */
using Utilities;

namespace Paratext
{
	/// <summary>
	/// Information about the current user of Paratext.
	/// </summary>
	public class ParatextUser
	{
		/// <summary>
		/// The full name of the current user.
		/// </summary>
		public static string UserName
		{
			get
			{
				return RegistrationInfo.GetRegistrationName();
			}
		}

		/// <summary>
		/// The safe form of the full name of the current user. This is what is used for filenames.
		/// </summary>
		public static string SafeUserName
		{
			get
			{
				return SafeNameFromName(UserName);
			}
		}

		/// <summary>
		/// The safe form of a name. This is what is used for filenames.
		/// </summary>
		/// <param name="name">the name to make safe</param>
		/// <returns>the resulting safe name</returns>
		public static string SafeNameFromName(string name)
		{
			// The six bracket characters are escaped using '#' as the escape character;
			// StringUtils.EscapeString decides the exact escaped form.
			return StringUtils.EscapeString(name, '#', new char[] { '(', ')', '[', ']', '{', '}' });
		}

		/// <summary>
		/// The unsafe form of the safe name. This is what should be shown to the user.
		/// Note: in a few cases, the name of the user is stored in translation notes
		/// </summary>
		/// <param name="safeName">the safe name to convert to unsafe form</param>
		/// <returns>the resulting unsafe name</returns>
		public static string NameFromSafeName(string safeName)
		{
			// Reverses SafeNameFromName; it must use the same '#' escape character to restore the
			// original name.
			return StringUtils.UnescapeString(safeName, '#');
		}
	}
}
