// Stand-in for PAClientShared (the Circle engine, not served here): the engine with its circles, events and invite verification service.
using MessagesPCL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace PAClientShared
{
    public delegate void NewMessageEventHandler(MessageWithUserID msg);

    public enum StartupEvents
    {
        Startup,
        MasterKeyGenerating,
        MasterKeyGenerated,
        SearchEngineStarting,
        StartingDeviceDiscovery,
        DeviceDiscoveryComplete
    }

    public static class RunORama
    {
        public static DateTime _startUpTime = DateTime.UtcNow;

        public static StartupEvents CurrentStatus { get; internal set; }
    }

    public class StartupEventArgs : EventArgs
    {
        public StartupEventArgs(StartupEvents startupEvent)
        {
            Event = startupEvent;
        }

        public StartupEvents Event { get; }
    }

    public class NewPrivAppFoundEventArgs : EventArgs
    {
        public NewPrivAppFoundEventArgs(string appID)
        {
            AppID = appID;
        }

        public string AppID { get; }
    }

    public class CircleMemberStatusChangedEventArgs : EventArgs
    {
        public CircleMemberStatusChangedEventArgs(string appID, string memberID)
        {
            AppID = appID;
            MemberID = memberID;
        }

        public string AppID { get; }
        public string MemberID { get; }
    }

    public class FileMapUpdatedEventArgs : EventArgs
    {
        public FileMapUpdatedEventArgs(string appID, string topicID)
        {
            AppID = appID;
            TopicID = topicID;
        }

        public string AppID { get; }
        public string TopicID { get; }
    }

    public class PlatformSpecificHandler
    {
        public bool HasExternalFileAccess()
        {
            return Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
        }

        public void AskForExternalFileAccess()
        {
            //NOTE: this machine's files need no permission, so there is nothing to ask
        }
    }

    //NOTE: the Circle web service's request-auth-verification (RAV) records of processed invites
    public class CircleWebService
    {
        private readonly Dictionary<string, RAVStatus> m_ravs = new Dictionary<string, RAVStatus>(StringComparer.OrdinalIgnoreCase);

        public string GetRAVStatus(string ravID)
        {
            lock (m_ravs)
            {
                var result = new dtoResult { MessageText = "Request not found." };
                if (ravID != null && m_ravs.TryGetValue(ravID, out var rav))
                {
                    result = new dtoResult { Result = true, MessageText = "Success", ObjectData1 = rav };
                }
                return JsonSerializer.Serialize(result);
            }
        }

        internal void Put(RAVStatus rav)
        {
            lock (m_ravs)
            {
                m_ravs[rav.ID] = rav;
            }
        }
    }

    public class ClientShared
    {
        private static readonly IPALog log = Logging.GetClassLogger("ClientShared");
        private readonly List<PrivAppHost> m_hosts = new List<PrivAppHost>();

        public static ClientShared Instance { get; } = new ClientShared();

        public event NewMessageEventHandler OnNewMessage;
        public event EventHandler OnStartupEvent;
        public event EventHandler OnNewCircle;
        public event EventHandler FileListUpdated;
        public event EventHandler MemberStatusChanged;

        public readonly CircleWebService m_webService = new CircleWebService();

        public PlatformSpecificHandler PlatformSpecificHandler { get; } = new PlatformSpecificHandler();

        public string DataFolder { get; private set; }

        //NOTE: the data folder is setting WELRATIX_DATA (default WelraTix under local app data); circles keep their files in Circles/<circle id>
        public void Start()
        {
            lock (m_hosts)
            {
                if (DataFolder != null)
                {
                    return;
                }
                var folder = Environment.GetEnvironmentVariable("WELRATIX_DATA");
                DataFolder = string.IsNullOrEmpty(folder) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WelraTix") : folder;
            }
            RunORama._startUpTime = DateTime.UtcNow;
            SetStatus(StartupEvents.Startup);
            Directory.CreateDirectory(Path.Combine(DataFolder, "Circles"));

            SetStatus(StartupEvents.MasterKeyGenerating);
            PrivAppConfig.PrivateKey = EncryptionCore.NewRsaKeyXml(out var publicKey);
            PrivAppConfig.PublicKey = publicKey;
            PrivAppConfig.DeviceProfileID = IdGenerator.NewID();
            PrivAppConfig.MasterProfileID = IdGenerator.NewID();
            SetStatus(StartupEvents.MasterKeyGenerated);

            //NOTE: circles live in memory only, so there are none to discover from an earlier run
            SetStatus(StartupEvents.StartingDeviceDiscovery);
            SetStatus(StartupEvents.DeviceDiscoveryComplete);
        }

        public PrivAppHost GetCircle(string circleID)
        {
            lock (m_hosts)
            {
                return m_hosts.FirstOrDefault(h => string.Equals(h.AppID, circleID, StringComparison.OrdinalIgnoreCase));
            }
        }

        public List<PrivAppHost> GetPrivAppHosts()
        {
            lock (m_hosts)
            {
                return m_hosts.ToList();
            }
        }

        //NOTE: the invited person's device presents the invite id and auth code; the inviting circle then verifies the request (RAV)
        public dtoResult ValidateInvitationAuthCode(string inviteID, string authCode, bool wait20Second, InviteRequestJob rec)
        {
            foreach (var ph in GetPrivAppHosts())
            {
                var invite = ph.GetPendingInvites().FirstOrDefault(i => string.Equals(i.InviteID, inviteID, StringComparison.OrdinalIgnoreCase));
                if (invite == null)
                {
                    continue;
                }

                if (!string.Equals(invite.AuthCode, authCode?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return new dtoResult { MessageText = "Invalid auth code." };
                }

                var rav = ph.NewRAVStatus(IdGenerator.NewID(), RAVResults.Pending, "Waiting for the circle to verify the request.");
                m_webService.Put(rav);
                rec.RequestAuthVerificationID = rav.ID;

                if (!wait20Second)
                {
                    Task.Run(() => ph.AcceptInvite(invite, rav.ID));
                    return new dtoResult { Result = true, MessageText = "Invite sent for verification." };
                }

                var verified = ph.AcceptInvite(invite, rav.ID);
                return new dtoResult { Result = verified, MessageText = verified ? "Invite accepted." : "Invite already used or revoked." };
            }

            return new dtoResult { MessageText = "Invite not found or expired." };
        }

        public static void SleepSafe(int milliseconds)
        {
            try
            {
                Thread.Sleep(milliseconds);
            }
            catch (ThreadInterruptedException)
            {
            }
        }

        internal void AddHost(PrivAppHost ph)
        {
            lock (m_hosts)
            {
                m_hosts.Add(ph);
            }
            Fire(OnNewCircle, new NewPrivAppFoundEventArgs(ph.AppID));
        }

        internal void RemoveHost(PrivAppHost ph)
        {
            lock (m_hosts)
            {
                m_hosts.Remove(ph);
            }
        }

        internal void RaiseNewMessage(MessageWithUserID msg)
        {
            try
            {
                OnNewMessage?.Invoke(msg);
            }
            catch (Exception e)
            {
                log.Error("OnNewMessage handler failed: " + e.Message);
            }
        }

        internal void RaiseFileListUpdated(string appID, string topicID)
        {
            Fire(FileListUpdated, new FileMapUpdatedEventArgs(appID, topicID));
        }

        internal void RaiseMemberStatusChanged(string appID, string memberID)
        {
            Fire(MemberStatusChanged, new CircleMemberStatusChangedEventArgs(appID, memberID));
        }

        private void SetStatus(StartupEvents status)
        {
            RunORama.CurrentStatus = status;
            Fire(OnStartupEvent, new StartupEventArgs(status));
        }

        private void Fire(EventHandler handler, EventArgs e)
        {
            try
            {
                handler?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                log.Error("Event handler failed: " + ex.Message);
            }
        }
    }
}
