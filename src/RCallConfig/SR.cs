/*
 * Gathers the program's user-facing text as compile-time string constants in one static class. The
 * text covers keys and display labels for the eight configuration tree nodes, dialog captions and
 * prompts, and validation error messages. Each value is a literal, so changing any wording means
 * editing this class and rebuilding.
 */
using System.Resources;

namespace RCallConfig
{
    #region Resource strings

    /// <summary>
    /// Actual resource data lies here
    /// </summary>
    internal static class SR
    {
        #region GUI elements

        #region Common elements

        /// <summary>
        /// Node keys, each paired with a NODE_DISPLAY_ constant below that has the same suffix.
        /// Root, Status and Misc differ from their display text, so renaming a label doesn't need
        /// to touch its key.
        /// </summary>
        public const string NODE_NAME_ROOT = "Root";
        public const string NODE_NAME_GENERAL = "General";
        public const string NODE_NAME_ARCHIVING = "Archiving";
        public const string NODE_NAME_LOGGING = "Logging";
        public const string NODE_NAME_STATUS = "Status";
        public const string NODE_NAME_USERS = "Users";
        public const string NODE_NAME_LICENSING = "Licensing";
        public const string NODE_NAME_MISC = "Misc";

        #endregion

        #region Root node items

        /// <summary>
        /// Visible labels for the same eight nodes. Changing these alters only what is shown, not
        /// the keys above.
        /// </summary>
        public const string NODE_DISPLAY_ROOT = "Message Recall Configuration";
        public const string NODE_DISPLAY_GENERAL = "General";
        public const string NODE_DISPLAY_ARCHIVING = "Archiving";
        public const string NODE_DISPLAY_LOGGING = "Logging";
        public const string NODE_DISPLAY_STATUS = "Status Reporting";
        public const string NODE_DISPLAY_USERS = "Users";
        public const string NODE_DISPLAY_LICENSING = "Licensing";
        public const string NODE_DISPLAY_MISC = "Miscellaneous";

        #endregion

        #endregion

        #region Messages 

        #region General

        /// <summary>
        /// The product name in this caption also appears inside ATTENDANT_NOT_STARTED,
        /// UPGRADE_KEY_V1 and FAILED_EMPTY_USERLIST, so a rename has to update all four.
        /// </summary>
        public const string APP_CAPTION = "ZaldeRia Message Recall";
        public const string CONFIRM_SAVE_CHANGES = "The configuration changed. Would you like to save changes now?";
        public const string FOLDERPICK_ARCHIVE = "Select Archive Directory...";
        public const string ATTENDANT_NOT_STARTED = "The ZaldeRia Message Recall Attendant service is not running. Recalled e-mails are not archived, logged or reported until it is started.";
        /// <summary>
        /// Same wording as CONFIRM_ADDR_DELETE, but they are separate constants, so editing one
        /// leaves the other unchanged.
        /// </summary>
        public const string CONFIRM_OVER_DELETE =
            "Are you sure you want to remove the selected items?";
        public const string CONFIRM_OVER_CLOSE = "Are you sure you want to close without Saving?";

        #endregion

        #region Archiving
        public const string CONFIRM_ADDR_DELETE =
            "Are you sure you want to remove the selected items?";
        public const string ADD_ADDRESSES_TITLE = "Email Addresses";
        public const string ADD_ADDRESSES_DESC =
            "Add new email addresses. Separate multiple entries with carriage returns. "
            + "Enter addresses in the format something@something. "
            + "You may also use wildcards as follows *@domain and *@*.domain";
        #endregion

        #region Licensing

        public const string UPGRADE_KEY_V1 = "The key entered is an upgrade license. Please enter your previous ZaldeRia Message Recall license.";

        #endregion

        #endregion

        #region Validation messages

        #region DB connectivity
        //db connectivity messages ////////////////////////////////////////////
        public const string FAILED_OPEN_DB
            = "Failed: Unable to open the Configuration Database.";
        public const string FAILED_SAVE_DB
            = "Failed: On writing configuration changes to database.";
        #endregion

        #region Archive tab
        public const string FAILED_EMAIL_VALIDATION =
            "Invalid address format. Enter an email in the format something@something. "
            + "You may also use wildcards as follows *@domain and *@*.domain";
        public const string FAILED_EMAIL_DOUBLE
            = "Same address already present";
        /// <summary>
        /// Quotes the option text 'These Users' literally, so this message stays accurate only
        /// while that option keeps the same wording.
        /// </summary>
        public const string FAILED_EMPTY_USERLIST =
            "ZaldeRia Message Recall is set to only process emails for "
            + "'These Users' but the user list is empty.";
        public const string FAILED_EMPTY_ADDRLIST =
            "The address list is empty. One or more addresses/domains must be "
            + "specified for these setting to be applied.";
        #endregion

        #region Endpoint overrides
        public const string FAILED_EMPTY_OVER_NAME
            = "Please specify a valid name.";
        public const string FAILED_OVER_NAME_IN_USE
            = "Name is already in use by another group of settings. Change this to a unique name.";
        /// <summary>
        /// States the rule for an override group: at least one of email retention and fallback must
        /// be enabled.
        /// </summary>
        public const string FAILED_NOTHING_TO_OVER
            = "Nothing to override! Both email retention and fallback settings are disabled. "
            + "At least one has to be enabled to indicate which settings are to be overridden.";
        #endregion

        /// <summary>
        /// Wording tells the user that log paths must be on a local drive rather than a UNC path.
        /// </summary>
        public const string FAILED_NOUNC
            = "UNC paths not allowed. For performance reasons logging has to be done to a local drive.";

        /// <summary>
        /// Unlike FAILED_EMAIL_VALIDATION, this message names only the plain something@something
        /// form and leaves out the wildcard patterns.
        /// </summary>
        public const string FAILED_ADDRESS_INVALID
            = "Invalid email address. Enter an email in the format something@something.";
        #endregion
    }
    #endregion
}
