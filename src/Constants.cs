/*
 * Holds process-wide static settings shared across the client: the service base address and
 * relative endpoint paths, the combined service key, signed-in session values, device identity
 * values and the text of confirmation prompts. Every field is a mutable static, so an assignment
 * made anywhere is seen by every other caller in the process.
 */
using System;

namespace dralaNor
{
    public  class Constants
    {
        public static string App_name = "teldeZa - Print to Fax";
        public static string MainUrl_2 = @"https://www.faxservice.example/live/api_v3/";
        public static string Signin_2 = "user/sign_in";

        public static string device_unlink_2 = "user/device_unlink";
        public static string settings_2 = "user/settings";
        public static string fax_prepare_2 = "outbound/fax_prepare";
        public static string fax_send = "outbound/fax_send";
        public static string fax_status_get = "outbound/fax_status_get";

        public static string API_key_1 = "YOUR_API_KEY_PART_1";
        public static string API_key_2 = "YOUR_API_KEY_PART_2";
        /// <summary>
        /// Built once, when the class is first initialized, from the two parts above; assigning
        /// either part later leaves this value unchanged.
        /// </summary>
        public static string API_key = API_key_1 + API_key_2;
        public static string fileUploadUrl = "https://www.faxservice.example/live/api_v3/outbound/getFileUrl";
        public static string fileAttachUrl = "https://web.faxservice.example/new-fax?attach=";
        public static string user_id = "";
        public static string auth_key = "";

        public static string HardwareId = "";


        public static string AppVersion = "1.0";

        public static Version DeviceVersion = new Version("10.0.15063.413");

        public static bool isLogin = false;
        public static string Login_Email = "";
        public static int code = 0;
        public static string msg_exitApp = "Are you sure you want to Exit the App ?";
        public static string msg_logout = "Are you sure you want to logout ?";

    }
}
