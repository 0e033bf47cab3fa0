/*
 * Sends the app's requests to a remote service and returns each reply as parsed JSON. Each wrapper
 * builds a list of form values and a list of connection details (URL, timeout in minutes, method)
 * and passes both to one of two senders. A sender adds identity and signature headers, turns the
 * values into a JSON object, encrypts it through Aesd with the shared key and iv, and posts it as
 * a single "data" form field. The reply's "data" field is decrypted the same way and returned, or
 * null if sending or reading fails. The plain sender reads Constants.auth_key and user_id, which
 * auto_login fills, while two file methods upload a PDF as multipart form data outside the
 * encrypted path.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace dralaNor.commonFunctions
{
    public class API_calls
    {
        /// <summary>
        /// IV passed with key to every Aesd call; the same array serves for encrypting requests and
        /// decrypting replies, so the service must use the same value.
        /// </summary>
        private static byte[] iv = new byte[16];
        
        /// <summary>
        /// Shared hasher used only to build key; static field initializers run in textual order, so
        /// it exists before key at the bottom of the class is computed.
        /// </summary>
        private static SHA256 SHA256 = SHA256.Create();

        /// <summary>
        /// Sender for login: values[0] chooses the headers, so a non-empty first value (the email
        /// in login_api) adds user_id and the full signature, and an empty one signs with api key
        /// and device only. values needs at least one entry, or indexing throws.
        /// </summary>
        public static object API_call2_0auto_login(List<KeyValuePair<string, string>> values, List<KeyValuePair<string, string>> APIDetail)
        {
            object data = null;
            // Only the first match of each detail is used; a missing URL, method_Type or time_out
            // throws here, before the try, so that error reaches the caller instead of a null
            // result.
            List<string> url = APIDetail.Where(kvp => kvp.Key == "URL").Select(kvp => kvp.Value).ToList();
            List<string> method_Type = APIDetail.Where(kvp => kvp.Key == "method_Type").Select(kvp => kvp.Value).ToList();
            List<string> time_out = APIDetail.Where(kvp => kvp.Key == "time_out").Select(kvp => kvp.Value).ToList();

            List<KeyValuePair<string, string>> header;
            if (values[0].Value != "")
            {
                
                header = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("api_key", Constants.API_key),
                    new KeyValuePair<string, string>("language", "english"),
                    new KeyValuePair<string, string>("os", "Windows"),
                    new KeyValuePair<string, string>("os_version", Constants.DeviceVersion.ToString()),
                    new KeyValuePair<string, string>("app_version", Constants.AppVersion),
                    new KeyValuePair<string, string>("device_id", Constants.HardwareId),
                    new KeyValuePair<string, string>("user_id", Constants.user_id),
                    new KeyValuePair<string, string>("signature", functions.GetSignature())
                };
            }
            else
            {
                header = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("api_key", Constants.API_key),
                    new KeyValuePair<string, string>("language", "english"),
                    new KeyValuePair<string, string>("os", "Windows"),
                    new KeyValuePair<string, string>("os_version", Constants.DeviceVersion.ToString()),
                    new KeyValuePair<string, string>("app_version", Constants.AppVersion),
                    new KeyValuePair<string, string>("device_id", Constants.HardwareId),
                    new KeyValuePair<string, string>("signature", functions.GetSignature_AutoLogin())
                };
            }
            
            HttpClient httpClient = new HttpClient();
            HttpRequestMessage request;
            // HttpMethod.Post.ToString() gives "POST", which lowers to "post"; any other text
            // gives GET, yet the form body below is still attached.
            if (method_Type[0].ToLower().Contains("post"))
            {
                request = new HttpRequestMessage(HttpMethod.Post, url[0]);
            }
            else
            {
                request = new HttpRequestMessage(HttpMethod.Get, url[0]);
            }
            // time_out counts minutes: "1" becomes 00:01:00. Non-numeric text throws out of the
            // method.
            httpClient.Timeout = new TimeSpan(0, Convert.ToInt16(time_out[0]), 0);
            // Sends the body at once rather than waiting for a 100-Continue reply.
            request.Headers.ExpectContinue = false;
            for (int i = 0; i < header.Count; i++)
            {
                request.Headers.Add(header[i].Key, header[i].Value);
            }
            // Keys must be unique, since JObject.Add throws on a duplicate property name.
            JObject payload = new JObject();
            foreach (var value in values)
            {
                payload.Add(value.Key, value.Value);
            }
            // The JSON text is encrypted with the key derived from API_key; FormUrlEncodedContent
            // encodes the escaped result again when the request is sent.
            string encryptedData = Aesd.EncryptString(payload.ToString(), key, iv);
            string escapedData = Uri.EscapeDataString(encryptedData);

            List<KeyValuePair<string, string>> formFields = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("data", escapedData)
                };

            request.Content = new FormUrlEncodedContent(formFields);
            // The task is not awaited here; its .Result inside the try waits for it, so timeouts
            // and network failures land in the catch and give null.
            Task<HttpResponseMessage> response = httpClient.SendAsync(request);


            try
            {
                Task<string> feedbackString = response.Result.Content.ReadAsStringAsync();
                JObject reply = JObject.Parse(feedbackString.Result);
                string encryptedReply = (string)reply["data"];
                // The reply must be a JSON object with a string "data"; the decrypted text is
                // parsed, re-serialized and deserialized, so callers receive a JObject typed as
                // object and re-parse its ToString.
                JObject decryptedReply = JObject.Parse(Aesd.DecryptString(encryptedReply, key, iv));
                data = JsonConvert.DeserializeObject(decryptedReply.ToString());
                if (data != null)
                {
                    
                    return data;
                }
            }
            catch (Exception)
            {
                
            }
            finally
            {
                // Runs on every path, including the early return, so each call uses and releases
                // its own client.
                httpClient.Dispose();
            }
            return data;
        }



        /// <summary>
        /// Same steps as API_call2_0auto_login, but headers carry auth_key instead of api_key and
        /// always include user_id and GetSignature. values is never indexed, so an empty list is
        /// allowed and sends "{}".
        /// </summary>
        public static object API_call2_0(List<KeyValuePair<string, string>> values, List<KeyValuePair<string, string>> APIDetail)
        {
            object data = null;
            List<string> url = APIDetail.Where(kvp => kvp.Key == "URL").Select(kvp => kvp.Value).ToList();
            List<string> method_Type = APIDetail.Where(kvp => kvp.Key == "method_Type").Select(kvp => kvp.Value).ToList();
            List<string> time_out = APIDetail.Where(kvp => kvp.Key == "time_out").Select(kvp => kvp.Value).ToList();

            // Constants.auth_key and user_id are read at call time; before a login they hold what
            // getUserData or auto_login last stored.
            List<KeyValuePair<string, string>> header = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("auth_key", Constants.auth_key),
                        new KeyValuePair<string, string>("language", "english"),
                        new KeyValuePair<string, string>("os", "Windows"),
                        new KeyValuePair<string, string>("os_version", Constants.DeviceVersion.ToString()),
                        new KeyValuePair<string, string>("app_version", Constants.AppVersion),
                        new KeyValuePair<string, string>("device_id", Constants.HardwareId),
                        new KeyValuePair<string, string>("user_id", Constants.user_id),
                        new KeyValuePair<string, string>("signature", functions.GetSignature())
                    };


            HttpClient httpClient = new HttpClient();
            HttpRequestMessage request;
            if (method_Type[0].ToLower().Contains("post"))
            {
                request = new HttpRequestMessage(HttpMethod.Post, url[0]);
            }
            else
            {
                request = new HttpRequestMessage(HttpMethod.Get, url[0]);
            }
            httpClient.Timeout = new TimeSpan(0, Convert.ToInt16(time_out[0]), 0);
            request.Headers.ExpectContinue = false;
            for (int i = 0; i < header.Count; i++)
            {
                request.Headers.Add(header[i].Key, header[i].Value);
            }
            JObject payload = new JObject();
            foreach (var value in values)
            {
                payload.Add(value.Key, value.Value);
            }
            string encryptedData = Aesd.EncryptString(payload.ToString(), key, iv);
            string escapedData = Uri.EscapeDataString(encryptedData);

            List<KeyValuePair<string, string>> formFields = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("data", escapedData)
                };

            request.Content = new FormUrlEncodedContent(formFields);
            Task<HttpResponseMessage> response = httpClient.SendAsync(request);


            try
            {
                // A non-JSON body, a missing "data" field, or a decrypt or parse error all end in
                // the catch, and the method returns null.
                Task<string> feedbackString = response.Result.Content.ReadAsStringAsync();
                JObject reply = JObject.Parse(feedbackString.Result);
                string encryptedReply = (string)reply["data"];
                JObject decryptedReply = JObject.Parse(Aesd.DecryptString(encryptedReply, key, iv));
                data = JsonConvert.DeserializeObject(decryptedReply.ToString());
                if (data != null)
                {
                    return data;
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                httpClient.Dispose();
            }
            return data;
        }

        /// <summary>
        /// Posts the file at filePath as field "file" with a fixed file name to
        /// Constants.fileUploadUrl. Returns the reply's fileUrl when status is "1", otherwise an
        /// empty string; a missing file throws from OpenRead.
        /// </summary>
        public static async Task<string> Send_file_server(string filePath)
        {
            using (HttpClient client = new HttpClient())
            {
                using (MultipartFormDataContent formData = new MultipartFormDataContent())
                {
                    StreamContent streamContent = new StreamContent(System.IO.File.OpenRead(filePath));
                    formData.Add(streamContent, "file", "teldeZa_pdf.PDF");

                    HttpResponseMessage response = await client.PostAsync(Constants.fileUploadUrl, formData);

                    if (response.IsSuccessStatusCode)
                    {
                        Task<string> jsonString = response.Content.ReadAsStringAsync();
                        JObject reply = JObject.Parse(jsonString.Result);
                        // status is compared as text, so a numeric 1 and the string "1" both
                        // match; a reply without status throws out of the method.
                        string status = reply["status"].ToString();
                        if (status == "1")
                        {
                            return  reply["fileUrl"].ToString();
                        }
                        else
                        {
                            Console.WriteLine("File uploaded successfully.");
                        }
                    }
                    else
                    {
                        Console.WriteLine("Error uploading the file. Status code: " + response.StatusCode);
                        return "";
                    }
                }
            }
            // Reached when status is not "1", giving the caller the same empty string as an HTTP
            // failure.
            return "";
        }

        /// <summary>
        /// Logs in again with empty email and password, so login_api takes the header path without
        /// user_id. On status "1" it stores the returned user_id and auth_key in Constants and
        /// saved settings; offline, the network check shows a warning and nothing else happens.
        /// </summary>
        public static async Task auto_login()
        {
            object json = null;
            if (await functions.isNetworkAvailable())
            {
                // login_api blocks on .Result, so it runs on a pool thread to leave the calling
                // thread free.
                await Task.Run(() => { json = API_calls.login_api("",""); });
                if (json != null)
                {
                    var reply = JObject.Parse(json.ToString());
                    // The reply needs message with desc and title; a missing field throws out of
                    // auto_login, which has no try.
                    var message = reply["message"];
                    var desc = message["desc"].ToString();
                    var title = message["title"].ToString();
                    var status = reply["status"].ToString();

                    if (status == "1")
                    {
                        // Each entry overwrites the previous one, so with several entries the last
                        // wins; settings are saved once per entry.
                        var data = reply["data"].ToArray();
                        foreach (var item in data)
                        {
                            Constants.user_id = item["user_id"].ToString();
                            Constants.auth_key = item["auth_key"].ToString();
                            Properties.Settings.Default.user_id = Constants.user_id;
                            Properties.Settings.Default.auth_key = Constants.auth_key;
                            Properties.Settings.Default.Save();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A non-empty password is sent as a 32-character lowercase MD5 hex string, and an empty
        /// one stays empty. POST with a one-minute timeout.
        /// </summary>
        public static object login_api(String email,String password)
        {

            String pass = password;
            if (pass != "")
            {
                pass = functions.MD5Hash(password);
            }

            var _APIDetail = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("URL", Constants.MainUrl_2 + Constants.Signin_2),
                    new KeyValuePair<string, string>("time_out", "1"),
                    new KeyValuePair<string, string>("method_Type", HttpMethod.Post.ToString())
                };
            var _values = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("email", email),
                        new KeyValuePair<string, string>("password", pass),
                        new KeyValuePair<string, string>("login_by", "teldeZa"),
                        new KeyValuePair<string, string>("force_login", "0"),
                        new KeyValuePair<string, string>("first_name", ""),
                        new KeyValuePair<string, string>("last_name", "")
                    };

            // Uses the login sender because values[0] is the email, which decides the header set.
            return API_call2_0auto_login(_values, _APIDetail);
        }

        /// <summary>
        /// Sends an empty payload to the device unlink endpoint with auth headers; it clears
        /// neither Constants nor saved settings.
        /// </summary>
        public static object logout_api()
        {

            var _APIDetail = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("URL", Constants.MainUrl_2 + Constants.device_unlink_2),
                    new KeyValuePair<string, string>("time_out", "1"),
                    new KeyValuePair<string, string>("method_Type", HttpMethod.Post.ToString())
                };
            var _values = new List<KeyValuePair<string, string>>();

            return API_call2_0(_values, _APIDetail);
        }

        /// <summary>
        /// Arguments pass through as given; attach_count is fixed at one.
        /// </summary>
        public static object Fax_prepare(String fax_num, String pageCount, String ob_id,String country_id)
        {
            var _APIDetail = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("URL", Constants.MainUrl_2 + Constants.fax_prepare_2),
                    new KeyValuePair<string, string>("time_out", "1"),
                    new KeyValuePair<string, string>("method_Type", HttpMethod.Post.ToString())
                };
            var _values = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("fax_num", fax_num),
                        new KeyValuePair<string, string>("pages", pageCount),
                        new KeyValuePair<string, string>("ob_id", ob_id),
                        new KeyValuePair<string, string>("country_id", country_id),
                        new KeyValuePair<string, string>("attach_count", "1"),
                    };

            return API_call2_0(_values, _APIDetail);
        }

        /// <summary>
        /// PUTs the file to url as "file1" named TeldeZaMainPDF.pdf with a PDF content type and
        /// returns the raw status code without reading the body. No headers or encryption are added
        /// here.
        /// </summary>
        public static async Task<System.Net.HttpStatusCode> Upload_fileAsync(string url, string filePath)
        {
            using (HttpClient client = new HttpClient())
            {
                using (MultipartFormDataContent formData = new MultipartFormDataContent())
                {
                    StreamContent streamContent = new StreamContent(System.IO.File.OpenRead(filePath));
                    streamContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/pdf");
                    formData.Add(streamContent, "file1", "TeldeZaMainPDF.pdf");

                    HttpResponseMessage response = await client.PutAsync(url, formData);
                    return response.StatusCode;
                }
            }
            
        }
        /// <summary>
        /// The attachment is named "TeldeZaMainPDF.pdf", the same name Upload_fileAsync uses, and
        /// the attachment count is fixed at one.
        /// </summary>
        public static object Send_Fax(String fax_num, String pageCount, String ob_id, String country_id,String sender_name,String recipient_name,String Fax_localID, String required_credit, String payment_by)
        {
            var _APIDetail = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("URL", Constants.MainUrl_2 + Constants.fax_send),
                    new KeyValuePair<string, string>("time_out", "1"),
                    new KeyValuePair<string, string>("method_Type", HttpMethod.Post.ToString())
                };
            var _values = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("country_id", country_id),
                        new KeyValuePair<string, string>("local_fax_id", Fax_localID),
                        new KeyValuePair<string, string>("num_pages", pageCount),
                        new KeyValuePair<string, string>("num_attachment", "1"),
                        new KeyValuePair<string, string>("fax_num", fax_num),
                        new KeyValuePair<string, string>("file1", "TeldeZaMainPDF.pdf"),
                        new KeyValuePair<string, string>("ob_id", ob_id),
                        new KeyValuePair<string, string>("recipient_name", recipient_name),
                        new KeyValuePair<string, string>("required_credit", required_credit),
                        new KeyValuePair<string, string>("payment_by",payment_by),
                        new KeyValuePair<string, string>("sender_name", sender_name),
                        };

            return API_call2_0(_values, _APIDetail);
        }

        /// <summary>
        /// Asks for the state of fax ob_id through the authenticated sender.
        /// </summary>
        public static object Fax_status(String ob_id)
        {
            var _APIDetail = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("URL", Constants.MainUrl_2 + Constants.fax_status_get),
                    new KeyValuePair<string, string>("time_out", "1"),
                    new KeyValuePair<string, string>("method_Type", HttpMethod.Post.ToString())
                };
            var _values = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("ob_id", ob_id),
                    };

            return API_call2_0(_values, _APIDetail);
        }

        /// <summary>
        /// 32-byte SHA-256 digest of the ASCII bytes of Constants.API_key, computed once when the
        /// class is first used, so later changes to API_key do not change it.
        /// </summary>
        private static byte[] key = SHA256.ComputeHash(Encoding.ASCII.GetBytes(Constants.API_key));
    }
}
