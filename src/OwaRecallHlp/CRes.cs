/*
 * Loads JavaScript files embedded as manifest resources in the OwaRecallHlp assembly and returns
 * each one wrapped in a script element with HTML comment guards. The public getters choose between
 * the raw text and a compacted form that trims lines, drops comment-only lines and trailing //
 * comments, and joins lines with spaces. Any failure to load a resource yields null.
 */
using System;

namespace ZaldeRia.MsgRecall.OwaRecall {
public class CRes {
  const string START_TAG = "\r\n<script type='text/javascript'>\r\n<!--\r\n";
  const string END_TAG   = "\r\n//-->\r\n</script>\r\n";

  /// <summary>
  /// The resource name is qualified as assemblyName.resName, for example
  /// OwaRecallHlp.clientScriptBlock.js. Failures are returned as false, with the exception message
  /// in sErr, instead of being thrown.
  /// </summary>
  static bool GetEmbeddedFile(string assemblyName, string resName, out System.IO.Stream strm, out string sErr){
    bool bResult = false;
    strm = null;
    sErr = "";
    try
    {
      System.Reflection.Assembly thisExe;
      thisExe = System.Reflection.Assembly.Load(assemblyName);
      strm  = thisExe.GetManifestResourceStream(assemblyName+"."+resName);
      if (strm == null)
        throw new Exception("Could not locate embedded resource '" + resName + "' in assembly '" + assemblyName + "'");
      bResult = true;
    }
    catch (Exception exc)
    {
      sErr = exc.Message;
    }
    return bResult;
  }
  static string GetPlainText(string resName){
    System.IO.Stream strm = null;
    string sErr = null;
    if (!GetEmbeddedFile("OwaRecallHlp", resName, out strm, out sErr)) return null;
    
    using (System.IO.StreamReader file = new System.IO.StreamReader(strm))
      return START_TAG + file.ReadToEnd() + END_TAG;
  }
  static string GetNormalizedText(string resName){
    System.IO.Stream strm = null;
    string sErr = null;
    if (!GetEmbeddedFile("OwaRecallHlp", resName, out strm, out sErr)) return null;
    
    // The capacity is an estimate taken from the stream's byte length plus both tags.
    System.Text.StringBuilder sbResult = new System.Text.StringBuilder((int)strm.Length + START_TAG.Length + END_TAG.Length + 1 );
    System.IO.StreamReader file = new System.IO.StreamReader(strm);

    string s = null;
    sbResult.Append(START_TAG);
    do{
      s = file.ReadLine();
      if (s != null){
        // The space replaces the removed line break so that tokens on adjacent lines don't merge.
        // It is appended even for blank and comment lines.
        sbResult.Append(" ");
        s = s.Trim();
        if (s.Length>0 && !s.StartsWith("//")){
          // Each function definition starts a new output line.
          if (s.StartsWith("function", StringComparison.InvariantCultureIgnoreCase))
            sbResult.Append("\r\n");
          // Everything from the first "//" outside a string literal on the line is removed.
          int nIndex = -1;
          char cQuote = '\0';
          // The loop stops one short of the end so that s[i+1] stays in range. A backslash inside
          // quotes skips the escaped character, so "a\"//b" is kept whole.
          for (int i = 0; nIndex == -1 && i < s.Length - 1; i++){
            if (cQuote != '\0'){
              if (s[i] == '\\') i++;
              else if (s[i] == cQuote) cQuote = '\0';
            }
            else if (s[i] == '"' || s[i] == '\'') cQuote = s[i];
            else if (s[i] == '/' && s[i+1] == '/') nIndex = i;
          }
          sbResult.Append(nIndex == -1 ? s : s.Substring(0,nIndex));
        }
      }
    } while(s != null);
    file.Close();
    sbResult.Append(END_TAG);

    return sbResult.ToString();
  }
  public static string GetTopBlock(bool bNorm){
    if (!bNorm)
      return GetPlainText("clientScriptBlock.js");
    return GetNormalizedText("clientScriptBlock.js");
  }
  public static string GetEndBlock(bool bNorm){
    if (!bNorm)
      return GetPlainText("startupScript.js");
    return GetNormalizedText("startupScript.js");
  }
}
}
