namespace ZaldeRia.MsgRecall.OwaRecall
{
    /// <summary>
    /// Result of validating a message for recall and of sending the recall request. The page
    /// keeps the number in a hidden field between postbacks, so existing values must not change.
    /// </summary>
    public enum RcallRes
    {
        Success          = 0,
        UnknownError     = 1,
        Unexpected       = 2,
        CannotGetItem    = 3,
        WrongItemType    = 4,
        BlankFrom        = 5,
        NoRecipients     = 6,
        InvalidItemProps = 7,
        ItemNotSent      = 8,
        NotSender        = 9,
        RecallFailed     = 10,
    }
}
