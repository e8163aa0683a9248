// Stand-in for the vendor's license module, which cannot be had here. It always refuses: no key
// is valid, the result is 1 (no valid license) and the reason is written into the buffer.
namespace RCallLicense
{
    using System.Text;

    public static class LicenseModule
    {
        public static uint CheckLicense(string sKey, StringBuilder buf, int iSize)
        {
            string sMsg = "No valid ZaldeRia Message Recall license was found. Enter a license key on the Licensing page.";
            buf.Append(sMsg.Length < iSize ? sMsg : sMsg.Substring(0, iSize - 1));
            return 1;
        }
    }
}
