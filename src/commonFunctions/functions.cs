/*
 * Helpers for request signing, password hashing, reading processor, OS and app version, restoring
 * saved login state, loading images and checking the network. Signatures are HMAC-SHA256 keyed
 * with Constants.API_key over API_key, HardwareId and, except for auto-login, user_id, so those
 * values must be set before signing. Several methods write into Constants as a side effect, which
 * is how their results reach the request code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace dralaNor.commonFunctions
{
    public class functions
    {
        /*API call Signature*/
        public static string GetSignature()
        {
            // Base64 of a 32-byte HMAC, so 44 characters; user_id is read at call time, so the
            // signature changes once a login stores a new id.
            return HmacSha256(Constants.API_key + Constants.HardwareId + Constants.user_id);
        }

        /*API call Signature*/
        public static string GetSignature_AutoLogin()
        {
            // Leaves out user_id, matching the auto-login header set that sends no user_id.
            return HmacSha256(Constants.API_key + Constants.HardwareId);
        }

        public static string HmacSha256(string value)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            // ASCII encoding turns any non-ASCII character into '?' before hashing, in both key
            // and message.
            byte[] keyByte = encoding.GetBytes(Constants.API_key);
            byte[] messageBytes = encoding.GetBytes(value);

            using (HMACSHA256 hmacsha256 = new HMACSHA256(keyByte))
            {
                byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                return Convert.ToBase64String(hashmessage);
            }
        }

        public static string MD5Hash(string value)
        {
            // Each byte becomes two lowercase hex digits ("x2" pads 5 to "05"), so the result is
            // always 32 characters.
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(value);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    builder.Append(hashBytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Reads the Windows device family version through reflection on the WinRT AnalyticsInfo
        /// type and stores it in Constants.DeviceVersion.
        /// </summary>
        public static void GetWindowsOS_WINRT()
        {
            // get AnalyticsInfo type
            Type analyticsInfoType = Type.GetType("Windows.System.Profile.AnalyticsInfo, Windows, ContentType=WindowsRuntime");

            // get AnalyticsVersionInfo type
            Type analyticsVersionInfoType = Type.GetType("Windows.System.Profile.AnalyticsVersionInfo, Windows, ContentType=WindowsRuntime");


            // get VersionInfo property
            PropertyInfo versionInfoProperty = analyticsInfoType.GetRuntimeProperty("VersionInfo");
            // VersionInfo is static, so no instance is passed.
            object versionInfo = versionInfoProperty.GetValue(null);

            // get DeviceFamilyVersion property
            PropertyInfo deviceFamilyVersionProperty = analyticsVersionInfoType.GetRuntimeProperty("DeviceFamilyVersion");
            object versionString = deviceFamilyVersionProperty.GetValue(versionInfo);

            // parse version string to a number
            long version;
            // If the text is not a number, Constants.DeviceVersion keeps its earlier value.
            if (!long.TryParse(versionString.ToString(), out version))
            {
                return;
            }

            // convert version number to Version
            Version v = new Version((ushort)(version >> 48), (ushort)(version >> 32), (ushort)(version >> 16), (ushort)version);

            // Each 16-bit part of the number becomes one version field, the ushort casts dropping
            // higher bits: parts 10, 0, 19045, 0 give 10.0.19045.0.
            Constants.DeviceVersion = v;

        }

        /// <summary>
        /// Returns the WMI ProcessorId, the last one if there are several, and sets
        /// Constants.AppVersion only on success. Any exception, such as a processor without
        /// ProcessorId, returns "" and leaves AppVersion unset.
        /// </summary>
        public static string DeviceID()
        {

            try
            {
                string id = "";
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor"))
                using (ManagementObjectCollection processors = searcher.Get())
                {
                    foreach (ManagementObject processor in processors)
                    {
                        id = processor["ProcessorId"].ToString();
                        processor.Dispose();
                    }
                }

                Constants.AppVersion = System.Windows.Forms.Application.ProductVersion;
                return id;

            }
            catch (Exception)
            {

            }

            return "";
        }
        public static void getUserData()
        {
            // Copies saved login settings into Constants, so this must run before requests that
            // read user_id or auth_key.
            Constants.user_id = Properties.Settings.Default.user_id;
            Constants.auth_key = Properties.Settings.Default.auth_key;
            Constants.Login_Email = Properties.Settings.Default.Login_Email;
            // Both branches leave Constants.isLogin equal to the saved value.
            if (Properties.Settings.Default.isLogin == true)
            {
                Constants.isLogin = Properties.Settings.Default.isLogin;
            }
            else
            {
                Constants.isLogin = false;
            }
        }

        /// <summary>
        /// Loads each image from a copy of its file's bytes, so that the files can be deleted
        /// while the images are in use.
        /// </summary>
        public static List<Image> ConvertPathsToImages(List<string> paths)
        {
            List<Image> images = new List<Image>();
            foreach (string path in paths)
            {
                // An exception on any path escapes, and images already loaded are not returned.
                images.Add(Image.FromStream(new MemoryStream(File.ReadAllBytes(path))));
            }
            return images;
        }

        public static async Task<Boolean> isNetworkAvailable()
        {
            // Runs on a pool thread; when offline, the modal warning is shown there and false is
            // returned only after the user closes it.
            return await Task.Run(() =>
            {
                // True when any network interface is up; it does not test whether the service can
                // be reached.
                bool isAvailable = NetworkInterface.GetIsNetworkAvailable();
                if (isAvailable)
                {
                    return true;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(("This application requires an active internet connection." +
                      "Please connect to internet and try again."), "No network", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    return false;
                }

            });
        }

    }
}
