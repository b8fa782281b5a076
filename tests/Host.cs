/*
 * Runs the site under test and drives it like a browser. HostFixture starts the site once through
 * a start script on a random port with its own run folder, waits for the list page, and gives
 * tests the site's SQLite database, resource texts and mail files. HostCollection makes xUnit
 * share that instance across the "host" collection, whose tests do not run in parallel. Browser
 * keeps the signed-in user's cookies and the last page's HTML and fields, and posts that form back
 * with a target or button and changed fields, as Web Forms pages do.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

namespace EventManager.Tests
{
    /// <summary>Starts the site through the README's start script, on its own port and run folder, once for all tests.</summary>
    public sealed class HostFixture : IDisposable
    {
        /// <summary>
        /// The start script's process; Dispose sends it TERM.
        /// </summary>
        private readonly Process process;

        public HostFixture()
        {
            // Four levels up from the test output folder is the repository root that holds
            // stubs/host/start.
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            // An even port from 18000 to 19798; for example, Next returning 5 gives 18010. The run
            // folder is named after the port, so runs on different ports keep separate files.
            Port = 18000 + new Random().Next(0, 900) * 2;
            Run = Path.Combine(Path.GetTempPath(), "eventmanager-tests-" + Port);
            // A folder left from an earlier run on the same port is deleted before the script
            // starts.
            if (Directory.Exists(Run))
            {
                Directory.Delete(Run, true);
            }
            ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(root, "stubs/host/start") + " " + Port + " admin") { UseShellExecute = false };
            // The run folder is passed to the script through EVENTMANAGER_RUN.
            start.EnvironmentVariables["EVENTMANAGER_RUN"] = Run;
            process = Process.Start(start);
            DateTime until = DateTime.UtcNow.AddMinutes(5);
            // Polls once a second until the admin's list page contains the article grid. A failed
            // request or failing status assertion is swallowed only while within five minutes and
            // while the process runs; after that, the exception ends the constructor and the tests
            // fail.
            while (true)
            {
                try
                {
                    if (new Browser(this, "admin").Get("/").Contains("gvArticleList"))
                    {
                        break;
                    }
                }
                catch (Exception) when (DateTime.UtcNow < until && !process.HasExited)
                {
                }
                Thread.Sleep(1000);
            }
        }

        public int Port { get; private set; }
        public string Run { get; private set; }
        /// <summary>
        /// The site's App_Data folder, which holds Database.db and the Mail folder.
        /// </summary>
        public string AppData { get { return Path.Combine(Run, "www/App_Data"); } }

        /// <summary>The module's text for a resource key, as the page shows it.</summary>
        public string Resource(string key)
        {
            // Reads the resource file from the run folder's copy of the site.
            string resx = File.ReadAllText(Path.Combine(Run, "www/desktopmodules/lanravexnews/App_LocalResources/EventManager.ascx.resx"));
            // Matches the key itself or key.Text and HTML-decodes the value; a key that is not
            // found gives an empty string.
            return WebUtility.HtmlDecode(Regex.Match(resx, "<data name=\"" + Regex.Escape(key) + "(\\.Text)?\"[^>]*>\\s*<value>([^<]*)</value>").Groups[2].Value);
        }

        public DataTable Query(string sql, params object[] nameValues)
        {
            // Opens and closes its own connection on each call.
            using (SqliteConnection con = new SqliteConnection("Data Source=" + Path.Combine(AppData, "Database.db")))
            {
                con.Open();
                SqliteCommand cmd = new SqliteCommand(sql, con);
                // nameValues alternates parameter names and values; a null value is sent as
                // DBNull, and a final name without a value is ignored.
                for (int i = 0; i + 1 < nameValues.Length; i += 2)
                {
                    cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                }
                DataTable table = new DataTable();
                // Load reads the reader's rows; statements that return no rows, such as UPDATE or
                // DELETE, leave the table empty.
                table.Load(cmd.ExecuteReader());
                return table;
            }
        }

        public object Scalar(string sql, params object[] nameValues)
        {
            DataTable table = Query(sql, nameValues);
            // The first column of the first row, or null when there are no rows; a database NULL
            // comes back as DBNull, not null.
            return table.Rows.Count == 0 ? null : table.Rows[0][0];
        }

        public string[] MailsSince(DateTime utc)
        {
            string folder = Path.Combine(AppData, "Mail");
            // Mails are .eml files; a file counts when it was last written at or after utc, and
            // its contents are returned. A missing Mail folder gives an empty array.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.eml").Where(f => File.GetLastWriteTimeUtc(f) >= utc).Select(File.ReadAllText).ToArray() : new string[0];
        }

        public void Dispose()
        {
            try
            {
                // Sends TERM through kill, waits up to 20 seconds for the script to exit and
                // deletes the run folder; any exception here is caught and ignored.
                Process.Start("kill", "-TERM " + process.Id).WaitForExit();
                process.WaitForExit(20000);
                Directory.Delete(Run, true);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Binds HostFixture to the "host" collection, so xUnit creates it once for all classes marked
    /// [Collection("host")] and disposes it after the last of them.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }

    /// <summary>A browser signed in as one user: gets pages, and posts the last page's form back as a browser does.</summary>
    public sealed class Browser
    {
        private readonly HttpClient client;
        private readonly HostFixture host;
        /// <summary>
        /// Holds the hostuser cookie plus any cookie the site sets, such as the filter cookie that
        /// Cookie reads.
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();
        /// <summary>
        /// The path the next Post goes to, taken from the last response's final URL.
        /// </summary>
        private string lastPath;

        public Browser(HostFixture host, string user)
        {
            this.host = host;
            // Every request carries hostuser set to the user name, which is how this browser is
            // signed in.
            cookies.Add(new Uri("http://127.0.0.1:" + host.Port + "/"), new Cookie("hostuser", user));
            // Redirects are followed, so Html and lastPath describe the final page.
            client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = true }) { Timeout = TimeSpan.FromMinutes(3) };
        }

        public string Html { get; private set; }
        /// <summary>
        /// The fields ReadForm found on the last page; Post sends a copy of them with its changes
        /// applied.
        /// </summary>
        public Dictionary<string, string> Form { get; private set; }

        /// <summary>The path and query of the page last loaded (after redirects).</summary>
        public string Location { get { return lastPath; } }

        /// <summary>A file (input name or its end, file name, content) that the next Post sends; cleared by it.</summary>
        public Tuple<string, string, string> File { get; set; }

        public string Get(string pathAndQuery)
        {
            // Every Get and Post goes through Load, which fails the test on a non-success status.
            return Load(pathAndQuery, client.GetAsync(Url(pathAndQuery)).Result);
        }

        /// <summary>Posts the form back; the changes are field name (or the end of it) and value pairs, a null value unchecks or drops the field.</summary>
        public string Post(string eventTargetOrButton, params string[] changes)
        {
            // Works on a copy, so Form keeps the page's own values until the response is loaded.
            Dictionary<string, string> form = new Dictionary<string, string>(Form);
            // A name ending in "$" plus the argument that the HTML marks as a submit or image
            // input is treated as a button and sent under its name with its value, as a clicked
            // button is.
            string button = AllNames().FirstOrDefault(n => n.EndsWith("$" + eventTargetOrButton, StringComparison.Ordinal) && Regex.IsMatch(Html, "type=\"(submit|image)\"[^>]*name=\"" + Regex.Escape(n) + "\"|name=\"" + Regex.Escape(n) + "\"[^>]*type=\"(submit|image)\""));
            if (button != null)
            {
                form[button] = Value(button) ?? string.Empty;
            }
            else
            {
                // Otherwise the post imitates __doPostBack: a target containing "$" is used as
                // given, and any other target is resolved with FieldName.
                form["__EVENTTARGET"] = eventTargetOrButton.Contains("$") ? eventTargetOrButton : FieldName(eventTargetOrButton);
                form["__EVENTARGUMENT"] = string.Empty;
            }
            // Changes are applied after the target, so they can overwrite __EVENTARGUMENT, as in
            // Post("gvArticleList", "__EVENTARGUMENT", "Page$3"); an odd final entry is ignored.
            for (int i = 0; i + 1 < changes.Length; i += 2)
            {
                string name = FieldName(changes[i]);
                if (changes[i + 1] == null)
                {
                    form.Remove(name);
                }
                else
                {
                    form[name] = changes[i + 1];
                }
            }
            // The form is sent as multipart data so a File can go with the fields.
            MultipartFormDataContent content = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> field in form)
            {
                content.Add(new StringContent(field.Value), field.Key);
            }
            if (File != null)
            {
                // The file goes under the resolved input name and is then cleared, so it is sent
                // with one Post only.
                content.Add(new StringContent(File.Item3), FieldName(File.Item1), File.Item2);
                File = null;
            }
            // Posts back to the page last loaded, as a form postback does.
            return Load(lastPath, client.PostAsync(Url(lastPath), content).Result);
        }

        public string Cookie(string name)
        {
            Cookie cookie = cookies.GetCookies(new Uri("http://127.0.0.1:" + host.Port + "/"))[name];
            return cookie == null ? null : cookie.Value;
        }

        public string FieldName(string endOfName)
        {
            // The first name in page order that equals the given end, or ends with "$" plus it,
            // wins.
            string name = AllNames().FirstOrDefault(n => n == endOfName || n.EndsWith("$" + endOfName, StringComparison.Ordinal));
            // A control with no matching name attribute, such as a link button, is found through
            // its __doPostBack call, whose quotes may be encoded as &#39;; when nothing matches,
            // the given string is returned unchanged.
            Match target = name == null ? Regex.Match(Html ?? string.Empty, "__doPostBack\\((?:&#39;|')([^&']*\\$" + Regex.Escape(endOfName) + ")(?:&#39;|')") : null;
            return name ?? (target.Success ? target.Groups[1].Value : endOfName);
        }

        private string Url(string pathAndQuery)
        {
            return "http://127.0.0.1:" + host.Port + pathAndQuery;
        }

        private string Load(string path, HttpResponseMessage response)
        {
            Html = response.Content.ReadAsStringAsync().Result;
            lastPath = response.RequestMessage.RequestUri.PathAndQuery;
            // Html is set before the assertion, so the failure message carries the page's body.
            Assert.True(response.IsSuccessStatusCode, "HTTP " + (int)response.StatusCode + ": " + Html);
            Form = ReadForm(Html);
            return Html;
        }

        private IEnumerable<string> AllNames()
        {
            // Every name attribute on the page, HTML-decoded and without duplicates, in page
            // order.
            return Regex.Matches(Html ?? string.Empty, "name=\"([^\"]+)\"").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).Distinct();
        }

        private string Value(string name)
        {
            // The value attribute of the first input with exactly that name, decoded; null when
            // the input or its value is missing.
            Match m = Regex.Match(Html, "<input[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*>");
            Match v = Regex.Match(m.Value, "value=\"([^\"]*)\"");
            return v.Success ? WebUtility.HtmlDecode(v.Groups[1].Value) : null;
        }

        /// <summary>The fields a browser would send for the page's form: inputs, checked boxes, selected options, text areas.</summary>
        private static Dictionary<string, string> ReadForm(string html)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(html, "<input[^>]*>", RegexOptions.IgnoreCase))
            {
                string tag = input.Value;
                string name = Attribute(tag, "name");
                string type = (Attribute(tag, "type") ?? "text").ToLowerInvariant();
                // Buttons and file inputs are sent only by Post itself, and disabled inputs are
                // left out, as in a browser.
                if (name == null || type == "submit" || type == "image" || type == "button" || type == "file" || tag.Contains("disabled=\"disabled\""))
                {
                    continue;
                }
                // Unchecked boxes and radios send nothing; a checked box without a value sends
                // "on". A later field with the same name overwrites an earlier one.
                if ((type == "checkbox" || type == "radio") && !tag.Contains("checked=\"checked\""))
                {
                    continue;
                }
                form[name] = Attribute(tag, "value") ?? (type == "checkbox" ? "on" : string.Empty);
            }
            foreach (Match select in Regex.Matches(html, "<select([^>]*)>(.*?)</select>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                string name = Attribute(select.Groups[1].Value, "name");
                // A disabled select is left out.
                if (name == null || select.Groups[1].Value.Contains("disabled=\"disabled\""))
                {
                    continue;
                }
                MatchCollection options = Regex.Matches(select.Groups[2].Value, "<option([^>]*)>", RegexOptions.IgnoreCase);
                // A select sends its selected option, or its first option when none is marked; a
                // select without options sends nothing.
                Match chosen = options.Cast<Match>().FirstOrDefault(o => o.Groups[1].Value.Contains("selected=\"selected\"")) ?? options.Cast<Match>().FirstOrDefault();
                if (chosen != null)
                {
                    form[name] = Attribute(chosen.Groups[1].Value, "value") ?? string.Empty;
                }
            }
            foreach (Match area in Regex.Matches(html, "<textarea([^>]*)>(.*?)</textarea>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                string name = Attribute(area.Groups[1].Value, "name");
                if (name != null)
                {
                    // Leading line breaks after the opening tag are dropped, and the content is
                    // decoded.
                    form[name] = WebUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\r', '\n'));
                }
            }
            return form;
        }

        private static string Attribute(string tag, string name)
        {
            // The attribute must have whitespace before it and a double-quoted value; otherwise
            // null is returned.
            Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }
    }
}
