/*
 * Stand-in for the fax service that API_calls talks to (Constants.MainUrl_2 and
 * Constants.fileUploadUrl), which can't be had here; written from those callers alone. Run it as
 * `mono FaxService.exe PORT [accounts file]`: it listens on 127.0.0.1:PORT.
 *
 * Calls come as a form field `data` holding the AES payload (Aesd, key SHA-256 of the API key,
 * zero IV) and are answered {"data": <encrypted JSON>} with status, message {title, desc} and a
 * data array. The api_key or auth_key and the signature headers are checked as functions makes
 * them. Accounts come from the accounts file (email,password,credit); sign-in links the device to
 * the account and issues a new auth_key. Each fax keeps its state: prepared, uploaded (PUT to the
 * address that fax_prepare hands out) and sent. No fax line exists, so a sent fax is final at once,
 * and its credit, one a page, is taken then. getFileUrl keeps an uploaded file and hands out its
 * address. Everything is kept in memory while it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using dralaNor;
using dralaNor.commonFunctions;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    /// <summary>
    /// A background thread started by Start takes requests one at a time from the HttpListener and
    /// hands each to Handle, which reads the whole body and, while holding the lock on faxes,
    /// routes by path: getFileUrl goes to KeepFile, upload/ and files/ go to Document, and every
    /// other path goes to Call after its data field is decrypted. Any exception thrown while a
    /// request is handled becomes a bare 400 reply.
    /// </summary>
    public class FaxService
    {
        public class Account
        {
            public string UserId, Email, Password, AuthKey;
            public int Credit;
        }

        public class Fax
        {
            public string ObId, FaxNumber, Recipient, Sender;
            public Account Owner;
            public int Pages, RequiredCredit;
            public byte[] Document;
            public bool Sent;

            public string State
            {
                get { return Sent ? "sent" : Document != null ? "uploaded" : "prepared"; }
            }
        }

        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
        private static readonly byte[] iv = new byte[16];
        private readonly byte[] key = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(Constants.API_key));
        private readonly HttpListener listener = new HttpListener();
        private readonly List<Account> accounts = new List<Account>();
        private readonly Dictionary<string, Account> linkedDevices = new Dictionary<string, Account>();
        private readonly Dictionary<string, Fax> faxes = new Dictionary<string, Fax>();
        public readonly List<byte[]> KeptFiles = new List<byte[]>();
        public readonly string BaseUrl;

        public FaxService(int port, string accountsFile)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            foreach (string line in File.ReadAllLines(accountsFile))
            {
                string[] fields = line.Split(',');
                if (line.StartsWith("#") || fields.Length != 3)
                {
                    continue;
                }
                accounts.Add(new Account { UserId = (accounts.Count + 1).ToString(), Email = fields[0].Trim(), Password = fields[1].Trim(), Credit = int.Parse(fields[2]) });
            }
        }

        public static void Main(string[] args)
        {
            FaxService service = new FaxService(int.Parse(args[0]),
                args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt"));
            service.Start();
            Console.WriteLine("Fax service stand-in listening on " + service.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }

        public Account FindAccount(string email)
        {
            return accounts.Find(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<Fax> Faxes
        {
            get { return faxes.Values; }
        }

        public Fax FindFax(string obId)
        {
            Fax fax;
            return faxes.TryGetValue(obId, out fax) ? fax : null;
        }

        public void Start()
        {
            listener.Start();
            Thread serving = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    try
                    {
                        Handle(context);
                    }
                    catch (Exception error)
                    {
                        Console.WriteLine(context.Request.Url.AbsolutePath + " -> 400 " + error.Message);
                        context.Response.StatusCode = 400;
                        context.Response.Close();
                    }
                }
            });
            serving.IsBackground = true;
            serving.Start();
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.Trim('/');
            byte[] body = ReadAll(request.InputStream);
            int code = 200;
            string contentType = "application/json";
            byte[] answer;
            lock (faxes)
            {
                if (path == "outbound/getFileUrl")
                {
                    answer = Encoding.UTF8.GetBytes(KeepFile(request, body).ToString());
                }
                else if (path.StartsWith("upload/") || path.StartsWith("files/"))
                {
                    contentType = "application/pdf";
                    answer = Document(request, path, body);
                    code = answer == null ? 404 : 200;
                }
                else
                {
                    JObject values = JObject.Parse(Aesd.DecryptString(Uri.UnescapeDataString(HttpUtility.ParseQueryString(Latin1.GetString(body))["data"]), key, iv));
                    JObject reply = Call(path, request.Headers, values);
                    answer = Encoding.UTF8.GetBytes(new JObject { { "data", Aesd.EncryptString(reply.ToString(), key, iv) } }.ToString());
                    Console.WriteLine(path + " -> " + reply["status"] + " " + reply["message"]["desc"]);
                }
            }
            Console.WriteLine(request.HttpMethod + " /" + path + " -> " + code);
            context.Response.StatusCode = code;
            context.Response.ContentType = contentType;
            if (answer != null)
            {
                context.Response.OutputStream.Write(answer, 0, answer.Length);
            }
            context.Response.Close();
        }

        /// <summary>
        /// PUT keeps the fax's document at the address that fax_prepare handed out; GET gives back
        /// a kept document or file. Null where there is none.
        /// </summary>
        private byte[] Document(HttpListenerRequest request, string path, byte[] body)
        {
            string[] parts = path.Split('/');
            if (parts[0] == "files")
            {
                int index;
                return int.TryParse(Path.GetFileNameWithoutExtension(parts[1]), out index) && index >= 1 && index <= KeptFiles.Count ? KeptFiles[index - 1] : null;
            }
            Fax fax = FindFax(parts[1]);
            if (fax != null && request.HttpMethod == "PUT")
            {
                Dictionary<string, byte[]> fields = ReadMultipart(request, body);
                fax.Document = fields.ContainsKey("file1") ? fields["file1"] : fax.Document;
                return fields.ContainsKey("file1") ? new byte[0] : null;
            }
            return fax == null ? null : fax.Document;
        }

        private JObject KeepFile(HttpListenerRequest request, byte[] body)
        {
            Dictionary<string, byte[]> fields = ReadMultipart(request, body);
            if (!fields.ContainsKey("file"))
            {
                return new JObject { { "status", "0" } };
            }
            KeptFiles.Add(fields["file"]);
            return new JObject { { "status", "1" }, { "fileUrl", BaseUrl + "files/" + KeptFiles.Count + ".pdf" } };
        }

        private JObject Call(string path, System.Collections.Specialized.NameValueCollection headers, JObject values)
        {
            string deviceId = headers["device_id"] ?? "";
            string userId = headers["user_id"];
            bool signed = headers["signature"] == functions.HmacSha256(Constants.API_key + deviceId + (userId ?? ""));
            if (path == Constants.Signin_2)
            {
                return headers["api_key"] == Constants.API_key && signed
                    ? SignIn(deviceId, (string)values["email"], (string)values["password"])
                    : Answer("0", "Login failed", "The request could not be verified.");
            }
            Account account = accounts.Find(a => a.UserId == userId && a.AuthKey != null && a.AuthKey == headers["auth_key"]);
            if (account == null || !signed)
            {
                return Answer("0", "Session expired", "Your session has expired. Please login again.");
            }
            if (path == Constants.device_unlink_2)
            {
                linkedDevices.Remove(deviceId);
                account.AuthKey = null;
                return Answer("1", "Logout", "This device is no longer linked to your account.");
            }
            if (path == Constants.fax_prepare_2)
            {
                return Prepare(account, (string)values["fax_num"], (string)values["pages"]);
            }
            Fax fax = FindFax((string)values["ob_id"] ?? "");
            if (fax == null || fax.Owner != account)
            {
                return Answer("0", "Fax not found", "There is no such fax on your account.");
            }
            if (path == Constants.fax_send)
            {
                return Send(fax, values);
            }
            if (path == Constants.fax_status_get)
            {
                return Answer("1", "Fax status", "Your fax is " + fax.State + ".", new JObject
                {
                    { "ob_id", fax.ObId }, { "status", fax.State }, { "pages", fax.Pages }, { "fax_num", fax.FaxNumber }
                });
            }
            return Answer("0", "Unknown call", "The service has no call " + path + ".");
        }

        private JObject SignIn(string deviceId, string email, string password)
        {
            Account account;
            if (email == "" && password == "")
            {
                if (!linkedDevices.TryGetValue(deviceId, out account))
                {
                    return Answer("0", "Login failed", "This device is not linked to an account. Please login.");
                }
            }
            else
            {
                account = FindAccount(email);
                if (account == null || functions.MD5Hash(account.Password) != password)
                {
                    return Answer("0", "Login failed", "The email or password is incorrect.");
                }
                linkedDevices[deviceId] = account;
            }
            account.AuthKey = Guid.NewGuid().ToString("N");
            return Answer("1", "Welcome", "Login successful.", new JObject
            {
                { "user_id", account.UserId }, { "auth_key", account.AuthKey }, { "email", account.Email }, { "credit", account.Credit }
            });
        }

        private JObject Prepare(Account account, string faxNumber, string pages)
        {
            int pageCount;
            if (!Regex.IsMatch(faxNumber ?? "", @"^\+?[0-9]{4,15}$"))
            {
                return Answer("0", "Invalid fax number", "Please enter a valid fax number.");
            }
            if (!int.TryParse(pages, out pageCount) || pageCount < 1)
            {
                return Answer("0", "Empty document", "The document has no pages to fax.");
            }
            if (account.Credit < pageCount)
            {
                return Answer("0", "Not enough credit", "This fax needs " + pageCount + " credits and your account has " + account.Credit + ".");
            }
            Fax fax = new Fax { ObId = (faxes.Count + 1).ToString(), Owner = account, FaxNumber = faxNumber, Pages = pageCount, RequiredCredit = pageCount };
            faxes[fax.ObId] = fax;
            return Answer("1", "Fax prepared", "Upload the document to send the fax.", new JObject
            {
                { "ob_id", fax.ObId }, { "required_credit", fax.RequiredCredit.ToString() }, { "payment_by", "credit" }, { "upload_url", BaseUrl + "upload/" + fax.ObId }
            });
        }

        private JObject Send(Fax fax, JObject values)
        {
            if (fax.Sent)
            {
                return Answer("0", "Already sent", "This fax has already been sent.");
            }
            if (fax.Document == null)
            {
                return Answer("0", "No document", "The document of this fax was not uploaded.");
            }
            if ((string)values["fax_num"] != fax.FaxNumber || (string)values["required_credit"] != fax.RequiredCredit.ToString())
            {
                return Answer("0", "Fax changed", "The fax does not match what was prepared.");
            }
            if (fax.Owner.Credit < fax.RequiredCredit)
            {
                return Answer("0", "Not enough credit", "This fax needs " + fax.RequiredCredit + " credits and your account has " + fax.Owner.Credit + ".");
            }
            fax.Owner.Credit -= fax.RequiredCredit;
            fax.Sent = true;
            fax.Recipient = (string)values["recipient_name"];
            fax.Sender = (string)values["sender_name"];
            return Answer("1", "Fax sent", "Your fax has been sent; " + fax.Owner.Credit + " credits are left.", new JObject
            {
                { "ob_id", fax.ObId }, { "local_fax_id", (string)values["local_fax_id"] }, { "credit", fax.Owner.Credit }
            });
        }

        private static JObject Answer(string status, string title, string desc, params JObject[] data)
        {
            return new JObject
            {
                { "status", status },
                { "message", new JObject { { "title", title }, { "desc", desc } } },
                { "data", new JArray(data) }
            };
        }

        private static Dictionary<string, byte[]> ReadMultipart(HttpListenerRequest request, byte[] body)
        {
            Dictionary<string, byte[]> fields = new Dictionary<string, byte[]>();
            Match boundary = Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)\"?");
            if (!boundary.Success)
            {
                return fields;
            }
            foreach (string part in Latin1.GetString(body).Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n");
                Match name = headerEnd < 0 ? Match.Empty : Regex.Match(part.Substring(0, headerEnd), "(?<![A-Za-z*])name=\"?([^\";\r\n]+)\"?");
                if (name.Success && part.EndsWith("\r\n"))
                {
                    fields[name.Groups[1].Value] = Latin1.GetBytes(part.Substring(headerEnd + 4, part.Length - headerEnd - 6));
                }
            }
            return fields;
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
