/*
 * Named integer codes for message status, recall status and delivery and recall outcomes. The
 * explicit values fix each name's number, and RCallStatus jumps from 1 to 4.
 */
namespace ZaldeRia.MsgRecall.Agents
{
    enum EmlStatus
    {
        NOTFOUND = 0,
        DIFFERED = 1,
        DELIVERED = 2,
        RECALLED = 3
    }

    enum RCallStatus
    {
        NOTFOUND = 0,
        DIFFERED = 1,
        RECORD_ONLY = 4
    }

    enum TransRes
    {
        Delivered = 0,
        Deleted = 1
    }

    enum RecallRes
    {
        Success = 0,
        AlreadyRecalled = 1,
        Failed = 2
    }
}
