// Stand-in for PAClientShared (the Circle engine, not served here): PrivAppHost, one circle in memory, its files stored AES-encrypted in the circle's folder.
using MessagesPCL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

namespace PAClientShared
{
    public class PrivAppHost
    {
        private static readonly IPALog log = Logging.GetClassLogger("PrivAppHost");
        internal readonly object m_lock = new object();
        private readonly Dictionary<string, TopicMergedSettings> m_topics = new Dictionary<string, TopicMergedSettings>(StringComparer.OrdinalIgnoreCase);
        private readonly List<MessageWithUserID> m_messages = new List<MessageWithUserID>();
        private readonly List<dtoInvite> m_invites = new List<dtoInvite>();
        private readonly byte[] m_fileKey = RandomNumberGenerator.GetBytes(32);
        private SyncRelated.SyncPriority m_syncPriority = SyncRelated.SyncPriority.Normal;

        private PrivAppHost()
        {
            FileMapManager = new FileMapManager(this);
            PeerCache = new PeerCache(this);
            SoMgr = new SoManager(this);
        }

        public string AppID { get; private set; }
        public PrivAppSettings Settings { get; } = new PrivAppSettings();
        public string CirclePublicKey { get; private set; }
        public string CirclePrivateKey { get; private set; }
        public FileMapManager FileMapManager { get; }
        public PeerCache PeerCache { get; }
        public SoManager SoMgr { get; }
        internal string CustomerID { get; private set; }
        private string CircleFolder => Path.Combine(ClientShared.Instance.DataFolder, "Circles", AppID);

        //=============================================================================================================
        //NOTE: The circle

        public static dtoResult CreateNewCircle(string circleName, string circleDescription, string deviceProfileID, string customerID, string customerToken, out PrivAppHost ph)
        {
            ph = new PrivAppHost { AppID = IdGenerator.NewID(), CustomerID = customerID ?? "" };
            ph.Settings.DisplayName = circleName;
            ph.Settings.Description = circleDescription;
            ph.CirclePrivateKey = EncryptionCore.NewRsaKeyXml(out var publicKey);
            ph.CirclePublicKey = publicKey;
            Directory.CreateDirectory(ph.CircleFolder);

            var me = new MasterProfileSettings { MasterProfileID = PrivAppConfig.MasterProfileID, MasterProfileUserName = Environment.UserName, MasterProfileDisplayName = Environment.UserName };
            me.MasterProfileDeviceProfiles.Add(new DeviceProfileSettings { DeviceProfileID = deviceProfileID, DeviceName = Environment.MachineName, Platform = DevicePlatforms.Android });
            ph.PeerCache.Profiles[me.MasterProfileID] = me;

            PrivAppConfig.AddCircle(new ClientCircleConfig { CircleID = ph.AppID, CustomerID = ph.CustomerID });
            ClientShared.Instance.AddHost(ph);
            return Ok("Circle created.");
        }

        public void Stop()
        {
            ClientShared.Instance.RemoveHost(this);
        }

        public static void DeleteLocalCircleDataOnCircleLeave(string circleID)
        {
            var folder = Path.Combine(ClientShared.Instance.DataFolder, "Circles", circleID);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        //NOTE: the pairs replace the circle's values; an empty value removes its key
        public dtoResult UpdateCircle(string appID, string displayName, string description, Dictionary<string, string> strValuePairs)
        {
            lock (Settings.StrValuePairs)
            {
                Settings.DisplayName = displayName;
                Settings.Description = description;
                Settings.StrValuePairs.Clear();
                foreach (var pair in strValuePairs.Where(p => !string.IsNullOrEmpty(p.Value)))
                {
                    Settings.StrValuePairs[pair.Key] = pair.Value;
                }
            }
            return Ok("Circle updated.");
        }

        public void SetSyncPriority(SyncRelated.SyncPriority priority)
        {
            m_syncPriority = priority;
        }

        public SyncRelated.SyncPriority GetSyncPriority()
        {
            return m_syncPriority;
        }

        public string GetCircleInternalTempFileName()
        {
            var folder = Path.Combine(CircleFolder, "temp");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, IdGenerator.NewID() + ".tmp");
        }

        public string GetCircleInternalTempForFileName(string fileName)
        {
            var folder = Path.Combine(CircleFolder, "temp", IdGenerator.NewID());
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, Path.GetFileName(fileName));
        }

        //=============================================================================================================
        //NOTE: Topics (channels): public topics are seen by all members, private ones by their members only

        internal TopicMergedSettings FindTopic(string topicID)
        {
            lock (m_lock)
            {
                return topicID != null && m_topics.TryGetValue(topicID.Trim(), out var topic) ? topic : null;
            }
        }

        public List<PrivAppChannel> GetChannelsList()
        {
            var me = GetMasterID();
            lock (m_lock)
            {
                return m_topics.Values.Where(t => t.PublicSettings.IsPublicTopic || IsMember(t.PublicSettings, me))
                    .Select(t => new PrivAppChannel
                    {
                        TopicForJSInfo = new TopicForJS { TopicID = t.ID, DisplayName = t.PublicSettings.DisplayName, Description = t.PublicSettings.Description, IsPublicTopic = t.PublicSettings.IsPublicTopic },
                        isJoined = IsMember(t.PublicSettings, me)
                    }).ToList();
            }
        }

        public List<TopicMergedSettings> GetOnlyMeChannels()
        {
            var me = GetMasterID();
            lock (m_lock)
            {
                return m_topics.Values.Where(t => t.PublicSettings.MemberIDs.Count == 1 && IsMember(t.PublicSettings, me)).ToList();
            }
        }

        public TopicMergedSettings GetMergedTopicByID(string topicID)
        {
            return FindTopic(topicID);
        }

        public dtoResult TopicCreate2(string topicName, string topicDescription, string deviceProfileID, bool isPublicTopic, int activeMinutesOtherwiseLifeHours)
        {
            if (string.IsNullOrWhiteSpace(topicName))
            {
                return Fail("A topic needs a name.");
            }

            var topic = new TopicMergedSettings
            {
                ID = IdGenerator.NewID(),
                PrivateSettings = new TopicPrivateSettings { Name = topicName, Key = RandomNumberGenerator.GetBytes(32) }
            };
            topic.PublicSettings = new TopicPublicSettings { ID = topic.ID, DisplayName = topicName, Description = topicDescription ?? "", IsPublicTopic = isPublicTopic };
            topic.PublicSettings.MemberIDs.Add(GetMasterID());
            lock (m_lock)
            {
                m_topics[topic.ID] = topic;
            }
            return new dtoResult { Result = true, MessageText = "Topic created.", ObjectData1 = topic.PublicSettings };
        }

        public dtoResult TopicUpdate(string topicID, string displayName, string description)
        {
            lock (m_lock)
            {
                var topic = FindTopic(topicID);
                if (topic == null)
                {
                    return Fail("Topic not found.");
                }
                topic.PublicSettings.DisplayName = displayName ?? topic.PublicSettings.DisplayName;
                topic.PublicSettings.Description = description ?? topic.PublicSettings.Description;
                topic.PrivateSettings.Name = topic.PublicSettings.DisplayName;
            }
            return Ok("Topic updated.");
        }

        public dtoResult JoinChannels(string[] topicIDs)
        {
            return ChangeMembership(topicIDs, true);
        }

        public dtoResult LeaveChannels(string[] topicIDs)
        {
            return ChangeMembership(topicIDs, false);
        }

        private dtoResult ChangeMembership(string[] topicIDs, bool join)
        {
            var me = GetMasterID();
            lock (m_lock)
            {
                var topics = topicIDs.Select(FindTopic).ToList();
                if (topics.Contains(null))
                {
                    return Fail("Topic not found.");
                }
                if (join && topics.Any(t => !t.PublicSettings.IsPublicTopic && !IsMember(t.PublicSettings, me)))
                {
                    return Fail("A private topic is joined by being added by one of its members.");
                }
                foreach (var topic in topics)
                {
                    topic.PublicSettings.MemberIDs.RemoveAll(id => SameID(id, me));
                    if (join)
                    {
                        topic.PublicSettings.MemberIDs.Add(me);
                    }
                }
            }
            return Ok(join ? "Topic(s) joined." : "Topic(s) left.");
        }

        public dtoResult AddTopicMembers(TopicPublicSettings topic, string[] masterProfileIDs)
        {
            lock (m_lock)
            {
                if (masterProfileIDs.Any(id => id == null || !PeerCache.Profiles.ContainsKey(id)))
                {
                    return Fail("Member not found in the circle.");
                }
                foreach (var id in masterProfileIDs.Where(id => !IsMember(topic, id)))
                {
                    topic.MemberIDs.Add(PeerCache.Profiles[id].MasterProfileID);
                }
            }
            return Ok("Members added to topic.");
        }

        public dtoResult RemoveChannelMembers(TopicPublicSettings topic, string[] masterProfileIDs)
        {
            lock (m_lock)
            {
                if (masterProfileIDs.Any(id => !IsMember(topic, id)))
                {
                    return Fail("Member not found in the topic.");
                }
                topic.MemberIDs.RemoveAll(id => masterProfileIDs.Any(r => SameID(r, id)));
            }
            return Ok("Members removed from topic.");
        }

        public List<string> GetMemberMasterProfileIDs(TopicPublicSettings topic)
        {
            lock (m_lock)
            {
                return topic.MemberIDs.ToList();
            }
        }

        private static bool IsMember(TopicPublicSettings topic, string masterProfileID)
        {
            return topic.MemberIDs.Any(id => SameID(id, masterProfileID));
        }

        //=============================================================================================================
        //NOTE: Members and their devices; this device's user is a member of every circle it created

        public string GetMasterID()
        {
            return PrivAppConfig.MasterProfileID;
        }

        public List<string> GetActiveCircleMembersMasterProfileIDs()
        {
            lock (m_lock)
            {
                return PeerCache.Profiles.Keys.ToList();
            }
        }

        public dtoResult RemoveMember(string masterProfileID)
        {
            lock (m_lock)
            {
                if (SameID(masterProfileID, GetMasterID()))
                {
                    return Fail("You leave a circle by deleting it.");
                }
                if (masterProfileID == null || !PeerCache.Profiles.Remove(masterProfileID))
                {
                    return Fail("Member not found.");
                }
                foreach (var topic in m_topics.Values)
                {
                    topic.PublicSettings.MemberIDs.RemoveAll(id => SameID(id, masterProfileID));
                }
            }
            ClientShared.Instance.RaiseMemberStatusChanged(AppID, masterProfileID);
            return Ok("Member removed.");
        }

        public dtoResult RevokeDevice(string deviceProfileID)
        {
            string memberID = null;
            lock (m_lock)
            {
                if (SameID(deviceProfileID, PrivAppConfig.DeviceProfileID))
                {
                    return Fail("This device cannot revoke itself.");
                }
                foreach (var mps in PeerCache.Profiles.Values)
                {
                    if (mps.MasterProfileDeviceProfiles.RemoveAll(d => SameID(d.DeviceProfileID, deviceProfileID)) > 0)
                    {
                        memberID = mps.MasterProfileID;
                    }
                }
            }
            if (memberID == null)
            {
                return Fail("Device not found.");
            }
            ClientShared.Instance.RaiseMemberStatusChanged(AppID, memberID);
            return Ok("Device revoked.");
        }

        //=============================================================================================================
        //NOTE: Invites: an invite id and auth code let a person (or, with MasterID, another device of that member) join

        public dtoResult SendInvite(dtoInvite invite)
        {
            invite.InviteID = IdGenerator.NewID();
            invite.AuthCode = IdGenerator.GetInviteId(8);
            invite.DateCreatedUTC = DateTime.UtcNow;
            invite.DateExpiresUTC = invite.DateCreatedUTC.AddDays(1);
            lock (m_lock)
            {
                m_invites.Add(invite);
            }
            return new dtoResult { Result = true, MessageText = "Invite created.", ObjectData2 = invite, StringData1 = JsonSerializer.Serialize(invite) };
        }

        public List<dtoInvite> GetPendingInvites()
        {
            lock (m_lock)
            {
                return m_invites.Where(i => i.DateExpiresUTC > DateTime.UtcNow).ToList();
            }
        }

        public dtoResult RevokeInviteDto(string inviteID)
        {
            lock (m_lock)
            {
                return m_invites.RemoveAll(i => SameID(i.InviteID, inviteID)) > 0 ? Ok("Invite revoked.") : Fail("Invite not found.");
            }
        }

        internal RAVStatus NewRAVStatus(string ravID, RAVResults result, string details)
        {
            return new RAVStatus { ID = ravID, EventTimeUTC = DateTime.UtcNow, Verifier = GetMasterID(), Result = result, Details = details, CircleID = AppID, CustomerID = CustomerID };
        }

        internal bool AcceptInvite(dtoInvite invite, string ravID)
        {
            MasterProfileSettings mps;
            string details;
            lock (m_lock)
            {
                if (!m_invites.Remove(invite))
                {
                    ClientShared.Instance.m_webService.Put(NewRAVStatus(ravID, RAVResults.Denied, "Invite already used or revoked."));
                    return false;
                }
                details = "Request verified: a new device of {0} joined the circle.";
                if (invite.MasterID == null || !PeerCache.Profiles.TryGetValue(invite.MasterID, out mps))
                {
                    details = "Request verified: {0} joined the circle.";
                    var id = IdGenerator.NewID();
                    mps = new MasterProfileSettings { MasterProfileID = id, MasterProfileUserName = "member-" + id.Substring(0, 6), MasterProfileDisplayName = "Invited member " + id.Substring(0, 6) };
                    PeerCache.Profiles[id] = mps;
                }
                mps.MasterProfileDeviceProfiles.Add(new DeviceProfileSettings { DeviceProfileID = IdGenerator.NewID(), DeviceName = "Invited device", Platform = DevicePlatforms.Unknown });
            }
            ClientShared.Instance.m_webService.Put(NewRAVStatus(ravID, RAVResults.Approved, string.Format(details, mps.MasterProfileDisplayName)));
            ClientShared.Instance.RaiseMemberStatusChanged(AppID, mps.MasterProfileID);
            return true;
        }

        //=============================================================================================================
        //NOTE: Files: revisions of one file share its FileID; deleting unlinks the file from its topic and keeps the content

        public List<FileMapRecord> GetDisplayFileRecordsForChannel(string topicID)
        {
            lock (m_lock)
            {
                return FileMapManager.Records.Where(r => !r.Deleted && SameID(r.TopicID, topicID))
                    .GroupBy(r => r.FileID).Select(g => g.OrderBy(r => r.RevisionNumber).Last()).ToList();
            }
        }

        public FileMapRecord GetGlobalFileRecordFromFMAP(string fmapID)
        {
            lock (m_lock)
            {
                return FileMapManager.Records.FirstOrDefault(r => SameID(r.FmapID, fmapID));
            }
        }

        public FileMetadata GetFileMetadata(string fmapID)
        {
            var record = GetGlobalFileRecordFromFMAP(fmapID);
            return record == null ? null : new FileMetadata { FmapID = record.FmapID, FileFullPath = record.StoredPath, FileNameOnly = record.FileName, FileNameWithoutExtension = Path.GetFileNameWithoutExtension(record.FileName), Description = record.Description };
        }

        //NOTE: each file of savedEntry becomes a new file, or the next revision of the topic's file of that name;
        //NOTE: without savedEntry, metadata renames (and describes) the file of metadata.FmapID
        public dtoResult AddUpdateFileAndMetadata(FileMetadata metadata, SavedMultipleFileAddEntry savedEntry, string topicID)
        {
            if (FindTopic(topicID) == null)
            {
                return Fail("Topic not found.");
            }

            if (savedEntry == null)
            {
                lock (m_lock)
                {
                    var record = GetGlobalFileRecordFromFMAP(metadata.FmapID);
                    if (record == null)
                    {
                        return Fail("Circle file not found.");
                    }
                    foreach (var r in FileMapManager.Records.Where(r => r.FileID == record.FileID))
                    {
                        r.FileName = metadata.FileNameOnly;
                        r.Description = metadata.Description;
                    }
                }
                ClientShared.Instance.RaiseFileListUpdated(AppID, topicID);
                return new dtoResult { Result = true, MessageText = "File updated.", StringData1 = metadata.FmapID };
            }

            var result = Ok("File added.");
            foreach (var path in savedEntry.FilesFullPath)
            {
                var record = new FileMapRecord
                {
                    FmapID = IdGenerator.NewID(),
                    TopicID = topicID,
                    FileName = Path.GetFileName(path),
                    Description = metadata.Description,
                    FileSize = new FileInfo(path).Length,
                    OwnerID = GetMasterID(),
                    RevisionNumber = 1,
                    Uploaded = true
                };
                record.FileID = record.FmapID;
                record.StoredPath = Path.Combine(CircleFolder, "files", record.FmapID);
                Directory.CreateDirectory(Path.GetDirectoryName(record.StoredPath));
                EncryptionCore.AesFile(m_fileKey, path, record.StoredPath, true);
                lock (m_lock)
                {
                    var latest = GetDisplayFileRecordsForChannel(topicID).FirstOrDefault(r => string.Equals(r.FileName, record.FileName, StringComparison.OrdinalIgnoreCase));
                    if (latest != null)
                    {
                        record.FileID = latest.FileID;
                        record.RevisionNumber = latest.RevisionNumber + 1;
                    }
                    FileMapManager.Records.Add(record);
                }
                result.StringData1 = record.FmapID;
                SaveMessageSendEncrypted(MessageTypes.ControlMessage, MessageSubTypes.FileAdded, record.FileName, topicID, record.FmapID, "", "",
                    JsonSerializer.Serialize(new FileDetailsForMessage { FDFM_FmapID = record.FmapID }));
            }
            ClientShared.Instance.RaiseFileListUpdated(AppID, topicID);
            return result;
        }

        public bool EnsureFileAvailableLocally(dtoResult result, FileMapRecord record, bool startDownload)
        {
            result.Result = File.Exists(record.StoredPath);
            result.MessageText = result.Result ? "File available." : "The file's content is not on this device.";
            return result.Result;
        }

        //NOTE: decrypts the file into a temp folder under its own name
        public dtoResult PrepareChannelFileForReadOnlyView(string fmapID, bool allowEdit, out string filePath, out bool isFileOutputTemp)
        {
            filePath = null;
            isFileOutputTemp = false;
            var record = GetGlobalFileRecordFromFMAP(fmapID);
            if (record == null)
            {
                return Fail("Circle file not found.");
            }
            filePath = GetCircleInternalTempForFileName(record.FileName);
            EncryptionCore.AesFile(m_fileKey, record.StoredPath, filePath, false);
            isFileOutputTemp = true;
            return Ok("File ready.");
        }

        public dtoResult DeleteChannelFile(TopicMergedSettings topic, string fmapID)
        {
            lock (m_lock)
            {
                var record = GetGlobalFileRecordFromFMAP(fmapID);
                if (record == null || !SameID(record.TopicID, topic.ID))
                {
                    return Fail("Circle file not found in the topic.");
                }
                foreach (var r in FileMapManager.Records.Where(r => r.FileID == record.FileID))
                {
                    r.Deleted = true;
                }
            }
            ClientShared.Instance.RaiseFileListUpdated(AppID, topic.ID);
            return Ok("File deleted.");
        }

        //=============================================================================================================
        //NOTE: Messages; a DeleteMessage names the message it deletes as its context

        public MessageWithUserID SaveMessageSendEncrypted(MessageTypes msgType, MessageSubTypes msgSubType, string markupText, string channelID, string context, string objectPath, string base64Data, string additionalDataJson)
        {
            if (FindTopic(channelID) == null)
            {
                throw new ArgumentException("Topic not found.");
            }

            var msg = new MessageWithUserID
            {
                MsgID = IdGenerator.NewID(),
                MsgTime = DateTime.UtcNow,
                UserID = GetMasterID(),
                AppID = AppID,
                ChannelID = channelID,
                MsgType = (int)msgType,
                MsgSubType = msgSubType,
                MarkupText = markupText ?? "",
                Context = context ?? "",
                ObjectPath = objectPath ?? "",
                Base64Data = base64Data ?? "",
                AdditionalDataJson = additionalDataJson ?? ""
            };
            lock (m_lock)
            {
                if (msgType == MessageTypes.DeleteMessage)
                {
                    m_messages.RemoveAll(m => SameID(m.MsgID, context));
                }
                m_messages.Add(msg);
            }
            ClientShared.Instance.RaiseNewMessage(msg);
            return msg;
        }

        public List<MessageWithUserID> GetMessagesWithUserIdForObjectContext(string channelID, List<MessageTypes> msgTypeFilters, ElapsedTimer timer)
        {
            lock (m_lock)
            {
                var messages = m_messages.Where(m => SameID(m.ChannelID, channelID) && (msgTypeFilters == null || msgTypeFilters.Count == 0 || msgTypeFilters.Contains((MessageTypes)m.MsgType))).ToList();
                log.Debug($"{timer.Name}: {messages.Count} messages in {timer.ElapsedMilliseconds} ms");
                return messages;
            }
        }

        public MessageWithUserID GetMessageByMsgId(string msgID)
        {
            lock (m_lock)
            {
                return m_messages.FirstOrDefault(m => SameID(m.MsgID, msgID));
            }
        }

        //=============================================================================================================
        //NOTE: Topic keys: AES-256-CBC, the random IV before the ciphertext

        public dtoResult EncryptFile(string topicID, string inFile, string outFile)
        {
            return CryptFile(topicID, inFile, outFile, true);
        }

        public dtoResult DecryptFile(string topicID, string inFile, string outFile)
        {
            return CryptFile(topicID, inFile, outFile, false);
        }

        private dtoResult CryptFile(string topicID, string inFile, string outFile, bool encrypt)
        {
            var topic = FindTopic(topicID);
            if (topic == null)
            {
                return Fail("Topic not found.");
            }
            try
            {
                EncryptionCore.AesFile(topic.PrivateSettings.Key, inFile, outFile, encrypt);
                return Ok(encrypt ? "Data encrypted." : "Data decrypted.");
            }
            catch (Exception e)
            {
                return Fail(encrypt ? e.Message : "Unable to decrypt: the data was not encrypted with this topic's key.");
            }
        }

        private static bool SameID(string a, string b)
        {
            return string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static dtoResult Ok(string text)
        {
            return new dtoResult { Result = true, MessageText = text };
        }

        private static dtoResult Fail(string text)
        {
            return new dtoResult { MessageText = text };
        }
    }
}
