// Stand-in for PAClientShared (the Circle engine, not served here): a circle's settings, topics, member profiles, file map and per-user settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace PAClientShared
{
    public static class SyncRelated
    {
        public enum SyncPriority
        {
            None,
            Low,
            Normal,
            High,
            VeryHigh
        }

        public enum SyncStates
        {
            Synced,
            WaitingForPeers
        }
    }

    public class PrivAppSettings
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public Dictionary<string, string> StrValuePairs { get; } = new Dictionary<string, string>();
    }

    public class TopicPublicSettings
    {
        public string ID { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool IsPublicTopic { get; set; }
        public List<string> MemberIDs { get; } = new List<string>();
    }

    public class TopicPrivateSettings
    {
        public string Name { get; set; }
        public Dictionary<string, string> KeyValues { get; } = new Dictionary<string, string>();
        internal byte[] Key { get; set; }
    }

    public class TopicMergedSettings
    {
        public string ID { get; set; }
        public TopicPublicSettings PublicSettings { get; set; }
        public TopicPrivateSettings PrivateSettings { get; set; }
    }

    public class TopicForJS
    {
        public string TopicID { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool IsPublicTopic { get; set; }
    }

    public class PrivAppChannel
    {
        public TopicForJS TopicForJSInfo { get; set; }
        public bool isJoined { get; set; }
    }

    public enum DevicePlatforms
    {
        Unknown,
        Android,
        iOS,
        Windows
    }

    public class DeviceProfileSettings
    {
        public string DeviceProfileID { get; set; }
        public string DeviceName { get; set; }
        public DevicePlatforms Platform { get; set; }
    }

    public class MasterProfileSettings
    {
        public string MasterProfileID { get; set; }
        public string MasterProfileUserName { get; set; }
        public string MasterProfileDisplayName { get; set; }
        public List<DeviceProfileSettings> MasterProfileDeviceProfiles { get; set; } = new List<DeviceProfileSettings>();
        public bool Locked { get; set; }
        public List<string> UnlockCodes { get; set; } = new List<string>();
    }

    public class FileMetadata
    {
        public string FmapID { get; set; }
        public string FileFullPath { get; set; }
        public string FileNameOnly { get; set; }
        public string FileNameWithoutExtension { get; set; }
        public string Description { get; set; }
    }

    public class SavedMultipleFileAddEntry
    {
        public List<string> FilesFullPath { get; } = new List<string>();
    }

    //NOTE: one revision of a circle file; revisions of one file share FileID, the FmapID of its first revision
    public class FileMapRecord
    {
        public string FmapID { get; set; }
        public string FileID { get; set; }
        public string TopicID { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }
        public long FileSize { get; set; }
        public string OwnerID { get; set; }
        public int RevisionNumber { get; set; }
        public bool Uploaded { get; set; }
        public bool Deleted { get; set; }
        public string StoredPath { get; set; }
    }

    public class SyncInfo
    {
        public SyncRelated.SyncStates SyncState { get; set; }
        public string CurrentDownloadFileName { get; set; } = "";
        public string CurrentDownloadFmapID { get; set; } = "";
        public long CurrentDownloadFileSize { get; set; }
        public DateTime CurrentDownloadStartedUtc { get; set; }
        public long PeerBytesTotal { get; set; }
        public long PeerBytesDownloaded { get; set; }
        public int PeerFileCountTotal { get; set; }
        public int PeerFileCountDownloaded { get; set; }
        public int PeerNonUserAttachmentFileCountTotal { get; set; }
    }

    public class FileMapManager
    {
        private readonly PrivAppHost m_host;
        internal readonly List<FileMapRecord> Records = new List<FileMapRecord>();

        internal FileMapManager(PrivAppHost host)
        {
            m_host = host;
        }

        //NOTE: every file of the circle is stored on this device, the only one that holds the circle
        public SyncInfo SyncInfo
        {
            get
            {
                lock (m_host.m_lock)
                {
                    var live = Records.Where(r => !r.Deleted).ToList();
                    var local = live.Where(r => File.Exists(r.StoredPath)).ToList();
                    return new SyncInfo
                    {
                        SyncState = local.Count == live.Count ? SyncRelated.SyncStates.Synced : SyncRelated.SyncStates.WaitingForPeers,
                        PeerBytesTotal = live.Sum(r => r.FileSize),
                        PeerBytesDownloaded = local.Sum(r => r.FileSize),
                        PeerFileCountTotal = live.Count,
                        PeerFileCountDownloaded = local.Count
                    };
                }
            }
        }

        public IEnumerable<FileMapRecord> GetRevisionsForFileRecordOrderByRevNumberAscending(FileMapRecord record)
        {
            lock (m_host.m_lock)
            {
                return Records.Where(r => r.FileID == record.FileID).OrderBy(r => r.RevisionNumber).ToList();
            }
        }
    }

    public class PeerCache
    {
        private readonly PrivAppHost m_host;
        internal readonly Dictionary<string, MasterProfileSettings> Profiles = new Dictionary<string, MasterProfileSettings>(StringComparer.OrdinalIgnoreCase);

        internal PeerCache(PrivAppHost host)
        {
            m_host = host;
        }

        //NOTE: a copy; changes take effect through SoMgr.SCU_UploadNewMasterProfile
        public MasterProfileSettings GetMasterProfileByID(string masterProfileID)
        {
            lock (m_host.m_lock)
            {
                return masterProfileID != null && Profiles.TryGetValue(masterProfileID, out var mps) ? Copy(mps) : null;
            }
        }

        internal static MasterProfileSettings Copy(MasterProfileSettings mps)
        {
            return JsonSerializer.Deserialize<MasterProfileSettings>(JsonSerializer.Serialize(mps));
        }
    }

    //NOTE: this user's settings objects: master profile and per-topic key/values (kept once for all of the user's devices)
    public class SoManager
    {
        private readonly PrivAppHost m_host;

        internal SoManager(PrivAppHost host)
        {
            m_host = host;
        }

        public bool SCU_UploadNewMasterProfile(MasterProfileSettings mps)
        {
            lock (m_host.m_lock)
            {
                if (!m_host.PeerCache.Profiles.ContainsKey(mps.MasterProfileID))
                {
                    return false;
                }
                m_host.PeerCache.Profiles[mps.MasterProfileID] = PeerCache.Copy(mps);
            }
            ClientShared.Instance.RaiseMemberStatusChanged(m_host.AppID, mps.MasterProfileID);
            return true;
        }

        public List<string> SCU_EnumKeys(string topicID, bool multiDeviceSupport = true)
        {
            lock (m_host.m_lock)
            {
                return m_host.FindTopic(topicID)?.PrivateSettings.KeyValues.Keys.ToList() ?? new List<string>();
            }
        }

        public bool SCU_AddKeyValue(string topicID, string keyName, string value)
        {
            lock (m_host.m_lock)
            {
                var topic = m_host.FindTopic(topicID);
                if (topic == null)
                {
                    return false;
                }
                topic.PrivateSettings.KeyValues[keyName] = value;
                return true;
            }
        }

        public string SCU_GetValue(string topicID, string keyName, out bool nameDoesntExist, bool multiDeviceSupport = true)
        {
            lock (m_host.m_lock)
            {
                string value = null;
                nameDoesntExist = m_host.FindTopic(topicID)?.PrivateSettings.KeyValues.TryGetValue(keyName, out value) != true;
                return value;
            }
        }

        public bool SCU_DeleteKey(string topicID, string keyName)
        {
            lock (m_host.m_lock)
            {
                return m_host.FindTopic(topicID)?.PrivateSettings.KeyValues.Remove(keyName) == true;
            }
        }
    }
}
