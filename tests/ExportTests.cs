/*
 * Checks the export of an event's registrants as an Excel 2 worksheet. The export button on the
 * registration view writes a file under the run folder, and the direct export link must return the
 * same bytes. Rows parses that file into text rows and reads non-ASCII names in the code page the
 * file declares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace EventManager.Tests
{
    [Collection("host")]
    public class ExportTests
    {
        private readonly HostFixture host;

        public ExportTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>The rows of an Excel 2 worksheet (its text cells in column order, read in the code page it names), and whether anything follows its end record.</summary>
        private static List<string[]> Rows(byte[] file, out bool trailingBytes)
        {
            // Cells are keyed by row and then column, so rows come out in order; each row holds
            // only its text cells, with gaps closed up.
            SortedDictionary<int, SortedDictionary<int, string>> cells = new SortedDictionary<int, SortedDictionary<int, string>>();
            Encoding codePage = null;
            int at = 0;
            // The file must begin with record type 0x0009; each record is a 2-byte type and a
            // 2-byte length, followed by that many bytes.
            Assert.Equal(0x0009, BitConverter.ToUInt16(file, 0));
            while (true)
            {
                int type = BitConverter.ToUInt16(file, at), length = BitConverter.ToUInt16(file, at + 2);
                if (type == 0x0042)
                {
                    // A 0x0042 record names the code page used to decode the text cells.
                    codePage = Encoding.GetEncoding(BitConverter.ToUInt16(file, at + 4));
                }
                if (type == 0x0004)
                {
                    // In a 0x0004 record the row and column follow the header, the text length is
                    // the byte at offset 11, and the text starts at offset 12.
                    int row = BitConverter.ToUInt16(file, at + 4), column = BitConverter.ToUInt16(file, at + 6);
                    (cells.ContainsKey(row) ? cells[row] : cells[row] = new SortedDictionary<int, string>())[column] = codePage.GetString(file, at + 12, file[at + 11]);
                }
                at += 4 + length;
                // Parsing stops at the first 0x000A record; trailingBytes is true when the file
                // continues past it.
                if (type == 0x000A)
                {
                    trailingBytes = at < file.Length;
                    return cells.Values.Select(r => r.Values.ToArray()).ToList();
                }
            }
        }

        [Fact]
        public void TheButtonAndTheLinkGiveTheSameWorksheetWithARowPerRegistrant()
        {
            // The file the export button writes to, read back after each export.
            string exported = Path.Combine(host.Run, "www/Portals/0/EventExports/s36954");
            // Umlauts in registrant 3's name check that the worksheet's code page carries
            // non-ASCII text through.
            host.Query("UPDATE EventUsers SET FirstName = 'Dörte', LastName = 'Gäst' WHERE EventUserID = 3");
            try
            {
                Browser admin = new Browser(host, "admin");
                admin.Get("/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=1");
                admin.Post("exportRegistratedUsers");
                bool trailing;
                List<string[]> rows = Rows(File.ReadAllBytes(exported), out trailing);
                Assert.Equal("Spring Conference", rows[0].Single());
                // Row 1 is skipped; row 2 holds the column headers, and each later row is one
                // registrant with the first name first.
                Assert.Equal(new[] { "FirstName", "LastName", "Email" }, rows[2].Take(3));
                Assert.Equal(new[] { "Alice", "Bob", "Dörte" }, rows.Skip(3).Select(r => r[0]));
                // rows[5] is the third registrant, Dörte, and its second cell is the changed last
                // name.
                Assert.Equal("Gäst", rows[5][1]);

                string link = "http://127.0.0.1:" + host.Port + "/desktopmodules/lanravexnews/ExportToExcel.aspx?TabId=1&portalid=0&ModuleId=1&ArticleID=1";
                HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
                client.DefaultRequestHeaders.Add("Cookie", "hostuser=admin");
                // Called with the admin cookie, the link must return exactly the bytes the button
                // wrote; for article 2, occurrence 3 it must answer 204 No Content.
                Assert.Equal(File.ReadAllBytes(exported), client.GetByteArrayAsync(link).Result);
                Assert.Equal(HttpStatusCode.NoContent, client.GetAsync(link.Replace("ArticleID=1", "ArticleID=2&RecurringID=3")).Result.StatusCode);

                // Exporting occurrence 1 of article 2 writes to the same file; the earlier export
                // had more rows, so any bytes after the end record would be left over from it.
                admin.Get("/Default.aspx?tabid=1&mid=1&causalcommand=registerEvent&newsid=2&detailid=1");
                admin.Post("exportRegistratedUsers");
                rows = Rows(File.ReadAllBytes(exported), out trailing);
                Assert.Equal(new[] { "Alice" }, rows.Skip(3).Select(r => r[0]));
                Assert.False(trailing);
            }
            finally
            {
                host.Query("UPDATE EventUsers SET FirstName = 'Dora', LastName = 'Guest' WHERE EventUserID = 3");
            }
        }
    }
}
