using System;
using System.Text;
using ElleTro.Library;
using System.Windows.Forms;
using NetLoc;

namespace Paratext
{
    /// <summary>
    /// Manages the product registration
    /// </summary>
    /// 
    public class RegistrationInfo
    {
        // this will be true only for Paratext
        public static bool AllowP6RegistrationCode = false;

        // Has the P7 registration expiry warning been given.
        static bool registrationExpiringWarningGiven = false;

        /// <summary>
        /// Reads registration codes from the registry
        /// </summary>
        /// <returns></returns>
        public static string GetRegistrationName()
        {
            string input = RegistryU.GetString(@"HKEY_LOCAL_MACHINE\SOFTWARE\ScrChecks\1.0\Registration_Name\");
            return (input != null) ? input : "";
        }
        /// <summary>
        /// Reads registration codes from the registry
        /// </summary>
        /// <returns></returns>
        public static string GetRegistrationCode()
        {
            string input = RegistryU.GetString(@"HKEY_LOCAL_MACHINE\SOFTWARE\ScrChecks\1.0\Registration_Code\");
            return (input != null) ? input : "";
        }

        /// <summary>
        /// Sets the registration name in the registry
        /// </summary>
        public static void SetRegistrationName(string name)
        {
            RegistryU.SetVal(@"HKEY_LOCAL_MACHINE\SOFTWARE\ScrChecks\1.0\Registration_Name\", name);
        }

        /// <summary>
        /// Sets the registration code in the registry
        /// </summary>
        public static void SetRegistrationCode(string code)
        {
            RegistryU.SetVal(@"HKEY_LOCAL_MACHINE\SOFTWARE\ScrChecks\1.0\Registration_Code\", code);
        }

        /// <summary>
        /// Validates a registration code with a name
        /// </summary>
        public static bool ValidateRegistrationCode(string name, string code)
        {
            // First, check for a Paratext 7 style code.
            string aCode = CalculateRegistrationCode(name, RegistrationCodeType.Paratext70);
            if (code.Replace(" ", "") == aCode.Replace(" ", ""))
            {
                return true; // code is good
            }

            // If we're not Paratext, and there is no Paratext 7 code, then we don't allow any of the following
            // fallback codes.
            DateTime currentTime = DateTime.Now;
            DateTime p6RegistrationCodeExpiryDate = new DateTime(2009, 8, 31);
            DateTime p6RegistrationCodeWarningDate = new DateTime(2009, 7, 22);

            if (!AllowP6RegistrationCode)
            {
                // Show expiry warnings and give it one last crack at Paratext6 style codes on the day or two before the expiry date.
                if (currentTime >= p6RegistrationCodeWarningDate && !registrationExpiringWarningGiven)
                {
                    registrationExpiringWarningGiven = true;
                    MessageBox.Show(Localizer.Str("You must register Paratext 7 in order to continue using this program.") + " "
                        + Localizer.Str("You can register Paratext 7 on the web at www.registration.example/Register.html or if you have no web access by sending an email to registration@registration.example.") + " "
                        + Localizer.Str("After 31 Aug 2009 this program will no longer work until you enter the new registration code."));
                }

                // Having failed for both Paratext 7, and possibly (we're not doing) Paratext 6 codes, we now fail if we expire the Paratext 6 code.
                if (currentTime > p6RegistrationCodeExpiryDate)
                {
                    return false;
                }
            }

            // For either Paratext (February 24, 2008), or for other programs in the window before they use the Paratext 7 Code
            // we test again, with Paratext 6 codegen.  At time of writing this fallback code was available in this for for
            // Paratext and for SendReceive, but not the others during the testing stage.
            aCode = CalculateRegistrationCode(name, RegistrationCodeType.Paratext61);
            return (code.Replace(" ", "") == aCode.Replace(" ", ""));
        }

        /// <summary>
        /// Determines whether users are allowed to access resource/overview materials.
        /// </summary>
        /// <returns></returns>
        public static bool AllowAccessToResources()
        {
            return (!GetRegistrationName().Trim().ToLower().EndsWith(" nr"));
        }

        enum RegistrationCodeType { Paratext61 = 1, Paratext70 = 2 }

        private static string CalculateRegistrationCode(string name, RegistrationCodeType codeType)
        {
            switch (codeType)
            {
                case RegistrationCodeType.Paratext61:
                    return BasicCalculateRegistrationCode(name);

                default:
                    return BasicCalculateRegistrationCode(name + name);
            }
        }

        private static string BasicCalculateRegistrationCode(string name)
        {
            if (name.Length < 12)
            {
                // pad it out with magic string "nowisthetime".
                name = name + "nowisthetime".Substring(0, 12 - name.Length);
            }

            int[] a = new int[12];
            int j = 0;
            for (int i = 1; i <= name.Length; i++)
            {
                char c1 = name[i - 1];
                c1 = ((c1 >= 'a') && (c1 <= 'z') ? c1.ToString().ToUpper()[0] : c1);
                if (c1 >= 'A' && c1 <= 'Z')
                {
                    c1 = (char)(c1 ^ (i + 7)); // encrypt the name entry.
                    a[j] = (a[j] + c1 / 8) & 7;
                    a[j + 1] = (a[j + 1] + c1) & 7;
                    j += 2;
                    if (j > 11) j = 0;
                }
            }
            string result = "";
            result += ((char)(a[7] + 49));
            result += ((char)(a[1] + 49));
            result += ((char)(a[10] + 49));
            result += ((char)(a[8] + 49));
            result += ' ';
            result += ((char)(a[3] + 49));
            result += ((char)(a[11] + 49));
            result += ((char)(a[2] + 49));
            result += ((char)(a[4] + 49));
            result += ' ';
            result += ((char)(a[6] + 49));
            result += ((char)(a[0] + 49));
            result += ((char)(a[9] + 49));
            result += ((char)(a[5] + 49));
            return result;
        }
    }
}
