namespace ZaldeRia.Tests
{
    using System;
    using Xunit;
    using ZaldeRia.MsgRecall.OwaRecall;

    /// <summary>
    /// The page's client scripts as CRes serves them from OwaRecallHlp.dll.
    /// </summary>
    public class OwaRecallTests
    {
        [Fact]
        public void NormalizedScriptDropsCommentsAndStartsFunctionsOnNewLines()
        {
            string sTop = CRes.GetTopBlock(true);

            Assert.StartsWith("\r\n<script type='text/javascript'>", sTop);
            Assert.DoesNotContain("//", sTop.Substring(0, sTop.Length - 20));
            foreach (string sFnc in new string[] { "DoOpenFolders()", "DoOpenMsg(sId)", "HoverIn(row)", "HoverOut(row)" })
                Assert.Contains("\r\nfunction " + sFnc + " {", sTop);

            // Plain text keeps the comments and line breaks.
            string sEnd = CRes.GetEndBlock(false);
            Assert.Contains("// Runs after the form", sEnd);
            Assert.Contains("OnClick('btnItemLast', function () { return DoShift(2); });\n", sEnd.Replace("\r\n", "\n"));
        }
    }
}
