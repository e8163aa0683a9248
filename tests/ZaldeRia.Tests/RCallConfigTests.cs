/*
 * Drives the configuration program's property pages and its helper class CH against the settings
 * store file kept beside the test assembly. Each test starts from a fresh store, sets values on
 * CH.CfgProps, builds a page that loads from it, edits controls, and calls SaveToWdb to write
 * back. One test then commits the store and reloads it, to show the values survive a restart. The
 * address rules for overrides and the licence check are tested through their static methods.
 */
namespace ZaldeRia.Tests
{
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using RCall;
    using RCallConfig;
    using rcallwdbnet;
    using Xunit;

    /// <summary>
    /// The configuration program's pages through CH, on the store beside the program in the test
    /// folder (an X display is needed).
    /// </summary>
    [Collection("store")]
    public class RCallConfigTests
    {
        public RCallConfigTests()
        {
            string sDir = Path.GetDirectoryName(typeof(CH).Assembly.Location);
            Directory.CreateDirectory(Path.Combine(sDir, "config"));
            // Deleting the file makes InitializeDB and CfgDBCheck rebuild defaults, such as the
            // Delete_Time of 60 checked below.
            File.Delete(Path.Combine(sDir, "config/wdbConfig.dat"));
            CH.InitializeDB();
            CH.CfgDBCheck();
        }

        private static T Ctl<T>(Control page, string sName) where T : Control
        {
            // Searches nested controls too and takes the first match; an unknown name throws
            // instead of returning null.
            return (T)page.Controls.Find(sName, true)[0];
        }

        [Fact]
        public void GeneralPageLoadsAndSavesSettings()
        {
            Assert.Equal(60, CH.CfgProps.get_PropDat(RCallIDs.Delete_Time));
            // Values go into the store before the page is built, because the page reads them only
            // in its constructor.
            CH.CfgProps.set_PropDat(RCallIDs.Delete_Time, 42);
            CH.CfgProps.set_PropDat(RCallIDs.Overide_BoolRecall, true);
            WDBRec64 rec = new WDBRec64Class();
            rec.set_PropDat(RCallIDs.List_Addr, "VIP");
            ((IWDBRecList)CH.CfgProps).AddNew(RCallIDs.Overide_List, rec);

            GeneralProps page = new GeneralProps();
            Assert.Equal("42", Ctl<TextBox>(page, "txtDelayTime").Text);
            Assert.True(Ctl<RadioButton>(page, "radioDeliverRecall").Checked);
            Assert.Equal("VIP", Ctl<ListView>(page, "listOverrides").Items[0].Text);

            Ctl<TextBox>(page, "txtDelayTime").Text = "17";
            // Checking the delete option clears the deliver option in the same radio group, so
            // Overide_BoolRecall saves as false.
            Ctl<RadioButton>(page, "radioDelRecall").Checked = true;
            page.SaveToWdb();
            Assert.Equal(17, CH.CfgProps.get_PropDat(RCallIDs.Delete_Time));
            Assert.Equal(false, CH.CfgProps.get_PropDat(RCallIDs.Overide_BoolRecall));
            // The override list was only shown and not edited, so saving keeps its single entry.
            Assert.Equal(1, ((IWDBRecList)CH.CfgProps).GetCount(RCallIDs.Overide_List));
        }

        [Fact]
        public void PagesSaveOnlyWhatChangedAndStoreKeepsIt()
        {
            // The pages load before Arch_Dir is set to "/kept", so a save that rewrote unchanged
            // fields would put back the older value.
            ArchiveProps arch = new ArchiveProps();
            LogProps log = new LogProps();
            StatusRptProps status = new StatusRptProps();
            UserEnablement users = new UserEnablement();
            MiscProps misc = new MiscProps();

            // Loading alone marks nothing: nothing is written back.
            CH.CfgProps.set_PropDat(RCallIDs.Arch_Dir, "/kept");
            arch.SaveToWdb();
            Assert.Equal("/kept", CH.CfgProps.get_PropDat(RCallIDs.Arch_Dir));

            Ctl<CheckBox>(arch, "chkArchive").Checked = true;
            Ctl<TextBox>(arch, "txtArchDir").Text = "/srv/archive";
            Ctl<CheckBox>(log, "chkLog").Checked = true;
            Ctl<TextBox>(log, "txtLogDir").Text = "/srv/logs";
            Ctl<CheckBox>(status, "chkEmailAdmin").Checked = true;
            Ctl<TextBox>(status, "txtAdminAddr").Text = "admin@corp.example";
            Ctl<RadioButton>(users, "radioTheseUsers").Checked = true;
            Assert.True(users.AddAddress("*@corp.example"));
            Ctl<CheckBox>(misc, "chkDiagLog").Checked = true;
            // dynamic lets one loop call DoValidate and SaveToWdb on pages of different types.
            foreach (dynamic page in new object[] { arch, log, status, users, misc })
            {
                Assert.True(page.DoValidate());
                page.SaveToWdb();
            }

            // Saved as Form1 saves, and read by a fresh start.
            CH.WDB.DeleteAll();
            CH.WDB.Append(CH.CfgProps);
            CH.WDB.Commit(true);
            CH.InitializeDB();
            CH.CfgDBCheck();
            Assert.Equal(true, CH.CfgProps.get_PropDat(RCallIDs.Arch_Enable));
            Assert.Equal("/srv/archive", CH.CfgProps.get_PropDat(RCallIDs.Arch_Dir));
            Assert.Equal("/srv/logs", CH.CfgProps.get_PropDat(RCallIDs.Log_Dir));
            Assert.Equal("admin@corp.example", CH.CfgProps.get_PropDat(RCallIDs.Email_Admin_Address));
            Assert.Equal(true, CH.CfgProps.get_PropDat(RCallIDs.Users_These));
            Assert.Equal("*@corp.example", Assert.Single((IWDBCollection)CH.CfgProps.get_PropDat(RCallIDs.Users_List)));
            Assert.Equal(true, CH.CfgProps.get_PropDat(RCallIDs.Diag_Log));
            // A new page built after the reload shows that the value reaches the controls again.
            Assert.Equal("/srv/logs", Ctl<TextBox>(new LogProps(), "txtLogDir").Text);
        }

        [Fact]
        public void OverrideAddressRules()
        {
            // Each pair is input and expected result: leading spaces are trimmed, and a missing
            // local part becomes "*".
            foreach (string[] ok in new string[][] { new[] { "bob@corp.example", "bob@corp.example" }, new[] { " *@corp.example", "*@corp.example" },
                                                    new[] { "@corp.example", "*@corp.example" }, new[] { "@*.corp.example", "*@*.corp.example" } })
            {
                string sAddr = ok[0];
                Assert.True(AddOverrideForm.ValidateEmail(ref sAddr, true));
                Assert.Equal(ok[1], sAddr);
            }
            // Refused: empty, a space in the name, "*" inside a name, a bare wildcard domain, no
            // domain, no "@", and more than one wildcard label.
            foreach (string sBad in new string[] { "", "bob smith@corp.example", "bob*@corp.example", "*@*", "bob@", "corp.example", "*@*.*.x" })
            {
                string sAddr = sBad;
                Assert.False(AddOverrideForm.ValidateEmail(ref sAddr, true));
            }
        }

        [Fact]
        public void LicenseCheckRefuses()
        {
            StringBuilder buf = new StringBuilder(512);
            CH.CfgProps.set_PropDat(RCallIDs.License_Key, "AAAA-BBBB-CCCC");

            // The key does not validate, so the check returns 1 and writes a message starting "No
            // valid" into the buffer.
            Assert.Equal(1u, CH.LicenseChecks(CH.WDB, buf, buf.Capacity + 1));
            Assert.Contains("No valid", buf.ToString());
        }
    }
}
