namespace ZaldeRia.Tests
{
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using Xunit;

    /// <summary>
    /// The recall page served by the OWA host stand-in (stubs/OwaHost/start.sh: nginx and
    /// mono-fastcgi-server4 on 127.0.0.1:8080) with the sample mailbox.
    /// </summary>
    public class OwaPageTests : IDisposable
    {
        private const string URL = "http://127.0.0.1:8080/owaRecall.aspx";

        private static readonly string s_sTop = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(OwaPageTests).Assembly.Location), "../../.."));
        private string m_sState = Path.Combine(Path.GetTempPath(), "zrhost_" + Path.GetRandomFileName());

        public OwaPageTests()
        {
            Host("");
        }

        public void Dispose()
        {
            Host("stop");
        }

        private void Host(string sArg)
        {
            ProcessStartInfo psi = new ProcessStartInfo("bash", "stubs/OwaHost/start.sh " + sArg);
            psi.WorkingDirectory = s_sTop;
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["EXSHELL_STATE"] = m_sState;
            Process.Start(psi).WaitForExit();
        }

        private static string Send(NameValueCollection form)
        {
            using (WebClient wc = new WebClient())
            {
                // The host takes a moment to start and to compile the page.
                for (int i = 0; ; i++)
                {
                    try
                    {
                        return (form == null) ? wc.DownloadString(URL) : Encoding.UTF8.GetString(wc.UploadValues(URL, form));
                    }
                    catch (WebException) when (i < 60)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
        }

        /// <summary>
        /// The form's fields as the browser would post them.
        /// </summary>
        private static NameValueCollection Fields(string sHtml)
        {
            NameValueCollection form = new NameValueCollection();
            foreach (Match m in Regex.Matches(sHtml, "<input type=\"(hidden|text)\"[^>]*>"))
            {
                Match name = Regex.Match(m.Value, "name=\"([^\"]*)\"");
                Match value = Regex.Match(m.Value, "value=\"([^\"]*)\"");
                form[WebUtility.HtmlDecode(name.Groups[1].Value)] = value.Success ? WebUtility.HtmlDecode(value.Groups[1].Value) : "";
            }
            return form;
        }

        /// <summary>
        /// The "N - M" range of the list after a paging button, as the client script posts it.
        /// </summary>
        private static string Shift(ref string sPage, int iShift)
        {
            NameValueCollection form = Fields(sPage);
            form["itemShift"] = iShift.ToString();
            sPage = Send(form);
            return Regex.Match(sPage, "value=\"(\\d+)\"[^>]*name=\"itemOffset\"").Groups[1].Value + " - " +
                   Regex.Match(sPage, "<span id=\"lblItemTot\">(\\d+)</span>").Groups[1].Value;
        }

        [Fact]
        public void OpenShowsSentItemsAndRecallSendsRequest()
        {
            string sPage = Send(null);
            Assert.Contains("<span id=\"lblUserName\">Ann Owner mailbox - </span>", sPage);
            Assert.Contains("<span id=\"lblFldTot\">55</span>", sPage);
            Assert.Equal(50, Regex.Matches(sPage, "ondblclick=\"DoOpenMsg\\(").Count);
            Assert.Equal("51 - 55", Shift(ref sPage, 1));
            Assert.Equal("6 - 55", Shift(ref sPage, 2));

            // Double-click on a message, as the client script posts it.
            NameValueCollection form = Fields(sPage);
            form["currentMsgId"] = "S55";
            sPage = Send(form);
            Assert.Contains("value=\"Weekly report 55\"", sPage);
            // While the dialog is open, the paging buttons are disabled and do not post.
            Assert.Matches("<input type=\"image\" name=\"btnItemNext\" disabled=\"disabled\"", sPage);

            form = Fields(sPage);
            form["chkRecallNotif"] = "on";
            form["btnRecallOk.x"] = "5";
            form["btnRecallOk.y"] = "5";
            Assert.Contains("Recall Request successfully submitted.", Send(form));
            string sEml = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(m_sState, "Pickup"))));
            Assert.Contains("Subject: Recall: Weekly report 55\r\n", sEml);
            Assert.Contains("Disposition-Notification-To: ann@corp.example\r\n", sEml);
        }
    }
}
