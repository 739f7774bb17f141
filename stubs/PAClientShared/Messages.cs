// Stand-in for MessagesPCL (the Circle engine's messages and transfer objects, not served here).
using System;

namespace MessagesPCL
{
    public enum MessageTypes
    {
        Unknown = 0,
        TextMessage = 1,
        ControlMessage = 2,
        DeleteMessage = 3
    }

    public enum MessageSubTypes
    {
        None = 0,
        FileAdded = 1
    }

    public enum RAVResults
    {
        Pending = 0,
        Approved = 1,
        Denied = 2
    }

    public class MessageWithUserID
    {
        public string MsgID { get; set; }
        public DateTime MsgTime { get; set; }
        public string UserID { get; set; }
        public string AppID { get; set; }
        public string ChannelID { get; set; }
        public int MsgType { get; set; }
        public MessageSubTypes MsgSubType { get; set; }
        public string MarkupText { get; set; }
        public string Context { get; set; }
        public string ObjectPath { get; set; }
        public string Base64Data { get; set; }
        public string AdditionalDataJson { get; set; }
    }

    public class FileDetailsForMessage
    {
        public string FDFM_FmapID { get; set; }
    }

    public class dtoResult
    {
        public bool Result { get; set; }
        public string MessageText { get; set; }
        public object ObjectData1 { get; set; }
        public object ObjectData2 { get; set; }
        public string StringData1 { get; set; }
    }

    public class dtoInvite
    {
        public string InviteID { get; set; }
        public string AuthCode { get; set; }
        public string CircleID { get; set; }
        public string CircleName { get; set; }
        public string MasterID { get; set; }
        public bool SendEmail { get; set; }
        public DateTime DateCreatedUTC { get; set; }
        public DateTime DateExpiresUTC { get; set; }
    }

    public class InviteRequestJob
    {
        public string RequestAuthVerificationID { get; set; }
    }

    public class RAVStatus
    {
        public string ID { get; set; }
        public DateTime EventTimeUTC { get; set; }
        public string Verifier { get; set; }
        public RAVResults Result { get; set; }
        public string Details { get; set; }
        public string CircleID { get; set; }
        public string CustomerID { get; set; }
    }
}
