/*
 * Checks connectivity and pulls trace files from a device over SFTP on port 22. IsConnected and
 * IsInternetAvailable test the network. GetRemoteData lists the device's /tdr/ directory through
 * GetSftpFileList, trying the stored SSID as host first and DeviceAddress second, and records the
 * host it used in the HostAddress preference. GetSftpFiles then reads one chosen file's text with
 * GetJsonFromDevice and hands it to the platform file service. Every SFTP session shares the
 * host-key store kept in Preferences and a 10-second timeout, and SFTP failures are logged through
 * LogUtil with the password masked, never thrown.
 */
using Xamarin.Forms;
using Xamarin.Essentials;

using System;
using Renci.SshNet;
using Renci.SshNet.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Common;
using Common.DependencyServiceInterfaces;
using System.Collections.Generic;
using Fenberio.TraceViewer.Models;
using System.Collections.ObjectModel;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Utilities;

namespace TRM.Utilities
{
    public static class NetworkUtil
    {
        /// <summary>
        /// One HttpClient instance is shared across all IsInternetAvailable calls for the life of
        /// the process.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        /// <summary>
        /// Looked up in the application's resource dictionary on every access, not cached.
        /// </summary>
        private static string CheckInternetUrl => Application.Current.Resources["GoogleUrl"].ToString();
        public static bool CheckWifiConnection { get; set; } = false;
        /// <summary>
        /// Read from Preferences on each access, with a built-in default when none is stored; it
        /// serves both as an SFTP host and as the gateway IsConnected compares against.
        /// </summary>
        public static string DeviceAddress => Preferences.Get("DeviceAddress", "192.168.252.1");

        public static async Task<bool> IsInternetAvailable()
        {
            // The OS connectivity report is checked first, so no HTTP request is made when the
            // device reports no internet access.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return false;
            }
            try
            {
                var response = await Client.GetAsync(CheckInternetUrl);
                // Any 2xx status counts as available; other statuses return false without logging,
                // since only exceptions are logged.
                return response.IsSuccessStatusCode;
            }
            catch (System.Exception ex)
            {
                var logInfo = new LogDataModel
                {
                    LogTitle = "Internet Availability Check Error",
                    LogDate = DateTime.Now,
                    Logs = new List<Logs>()
                    {
                        new Logs{Key = "Status:", Value = "Failed", StatusId = 401},
                        new Logs{Key = "Exception:", Value = ex.Message, StatusId = 401}
                    }
                };

                LogUtil.AddLog(logInfo);
                return false;
            }
        }

        /// <summary>
        /// A stored non-blank password is required before the platform network service is queried.
        /// The current network then matches if its SSID equals the stored non-blank SSID, or if its
        /// gateway equals DeviceAddress. For example, a blank stored SSID with a gateway equal to
        /// DeviceAddress gives true, and a blank stored password gives false at once.
        /// </summary>
        public static async Task<bool> IsConnected()
        {
            if (!string.IsNullOrWhiteSpace(GetNetworkInfo().Password))
            {
                var networkInfo = await DependencyService.Get<INetworkService>().GetNetworkInfo();
                if ((!string.IsNullOrWhiteSpace(GetNetworkInfo().SSID) && networkInfo?.Ssid == GetNetworkInfo().SSID) || networkInfo?.GatewayAddress == DeviceAddress)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Trust on first use, as ssh's known_hosts: the first host key seen at an address is kept, and later
        /// connections to that address trust only the same key.
        /// </summary>
        private static bool IsKnownHostKey(string hostName, HostKeyEventArgs e)
        {
            // The key bytes are stored as Base64 under a per-host preference key, so each host
            // name keeps its own trusted key.
            var hostKey = Convert.ToBase64String(e.HostKey);
            var knownKey = Preferences.Get("HostKey:" + hostName, string.Empty);
            // When no key is stored yet, the presented key is recorded and trusted on this first
            // contact.
            if (string.IsNullOrEmpty(knownKey))
            {
                Preferences.Set("HostKey:" + hostName, hostKey);
                return true;
            }

            // This is an exact string compare, so a changed key is refused and the stored key is
            // not replaced.
            return knownKey == hostKey;
        }

        /// <summary>
        /// Returns the visible entries of /tdr/ on hostName. An empty list stands for both an empty
        /// directory and any failure, and GetRemoteData takes it as the cue to try DeviceAddress.
        /// </summary>
        public static List<RemoteTraceInfo> GetSftpFileList(string hostName, string sftpUser, string sftpPassword)
        {
            try
            {
                using (var client = new SftpClient(hostName, 22, sftpUser, sftpPassword))
                {
                    client.ConnectionInfo.Timeout = TimeSpan.FromSeconds(10);
                    // The handler is attached before Connect, so the key check applies to the
                    // handshake; CanTrust false makes the connection attempt throw into the catch
                    // block.
                    client.HostKeyReceived += delegate (object sender, HostKeyEventArgs e)
                    {
                        e.CanTrust = IsKnownHostKey(hostName, e);
                    };

                    if ( client.IsConnected == false )
                    {
                        client.Connect();
                    }

                    IEnumerable<Renci.SshNet.Sftp.SftpFile> files = client.ListDirectory("/tdr/");
                    List<RemoteTraceInfo> remoteTraceInfoList = new List<RemoteTraceInfo>();

                    foreach (var file in files)
                    {
                        // Dropping dot-prefixed names removes the . and .. entries that
                        // ListDirectory returns, along with hidden files.
                        if (!file.Name.StartsWith("."))
                        {
                            remoteTraceInfoList.Add(new RemoteTraceInfo()
                            {
                                Name = file.Name,
                                ModifiedDate = file.LastWriteTime,
                                Length = file.Length
                            });
                        }
                    }

                    return remoteTraceInfoList;
                }
            }
            catch (System.Exception ex)
            {
                // This matches the library's exact message text; the flag is stored for other code
                // to read and is not cleared here.
                if ( ex.Message == "Permission denied (password).")
                {
                    Preferences.Set("PasswordInvalid", "Permission denied (password).");
                }
                System.Console.WriteLine(ex.Message);

                // The password is logged only as one asterisk per character, so a 6-character
                // password logs as ******.
                var logInfo = new LogDataModel
                {
                    LogTitle = "SFTP Connection Error",
                    LogDate = DateTime.Now,
                    Logs = new List<Logs>
                        {
                            new Logs{Key = "Wi-Fi Connection:", Value = "Failed", StatusId = 401},
                            new Logs{Key = "Exception:", Value = ex.Message, StatusId = 401},
                            new Logs{Key = "SSID:", Value = hostName, StatusId = 500},
                            new Logs{Key = "Password:", Value = new string('*', sftpPassword.Count()), StatusId = 500}
                        }
                };

                LogUtil.AddLog(logInfo);
                
            }

            return new List<RemoteTraceInfo>();
        }

        /// <summary>
        /// Returns a status number instead of throwing: 200 when Connect succeeds, 403 for "No
        /// route to host", 401 for a rejected password, a refused connection or the 10-second
        /// timeout message, and 500 for anything else. It connects only to DeviceAddress; hostName
        /// appears only in the failure log.
        /// </summary>
        public static int CheckSftpConnection(string hostName, string sftpUser, string sftpPassword)
        {
            try
            {
                using (var client = new SftpClient(DeviceAddress, 22, sftpUser, sftpPassword))
                {
                    client.ConnectionInfo.Timeout = TimeSpan.FromSeconds(10);
                    client.HostKeyReceived += delegate (object sender, HostKeyEventArgs e)
                    {
                        e.CanTrust = IsKnownHostKey(DeviceAddress, e);
                    };

                    if (client.IsConnected == false)
                    {
                        client.Connect();
                    }

                    // The client is disposed when the using block is left, so this only probes
                    // whether a session can be opened.
                    return 200;
                }
            }
            catch (System.Exception ex)
            {
                var logInfo = new LogDataModel
                {
                    LogTitle = "SFTP Connection Error",
                    LogDate = DateTime.Now,
                    Logs = new List<Logs>
                    {
                        new Logs{Key = "Wi-Fi Connection:", Value = "Failed", StatusId = 401},
                        new Logs{Key = "Exception:", Value = ex.Message, StatusId = 401},
                        new Logs{Key = "SSID:", Value = hostName, StatusId = 500},
                        new Logs{Key = "Password:", Value = new string('*', sftpPassword.Count()), StatusId = 500}
                    }
                };

                LogUtil.AddLog(logInfo);
                // Codes are chosen by exact exception message text, so any differently worded
                // message falls through to 500.
                if (ex.Message == "No route to host")
                {
                    return 403;
                }
                else if (ex.Message == "Permission denied (password)."
                    || ex.Message == "Connection refused"
                    || ex.Message == "Connection failed to establish within 10000 milliseconds.")
                {
                    return 401;
                }

                return 500;
            }

        }

        /// <summary>
        /// The SFTP read in GetJsonFromDevice runs synchronously before any await, so the caller is
        /// blocked meanwhile. A blank result, which a failed read also gives, skips the save and
        /// returns an empty string.
        /// </summary>
        public static async Task<string> GetSftpFiles(string hostName, string sftpUser, string sftpPassword, RemoteTraceInfo traceData)
        {
            var json = GetJsonFromDevice(hostName, sftpUser, sftpPassword, traceData);

            if (!string.IsNullOrWhiteSpace(json))
            {
                return await SaveToDirectory(json, traceData.Name);
            }

            return string.Empty;
        }

        public static async Task<string> SaveToDirectory(string jsonData, string fileName)
        {
            var pickerFileService = DependencyService.Get<ITraceFilePickerService>();
            // WriteText runs on a thread-pool thread, and its returned string is passed back
            // unchanged.
            return await Task.Run(() =>
            {
                return pickerFileService.WriteText(jsonData, fileName);
            });
        }

        /// <summary>
        /// Opens its own SFTP session and reads traceData.FullDirectory as text; on any exception
        /// it logs and returns the empty string it started with.
        /// </summary>
        public static string GetJsonFromDevice(string hostName, string sftpUser, string sftpPassword, RemoteTraceInfo traceData)
        {
            var data = string.Empty;
            try
            {
                using (var client = new SftpClient(hostName, 22, sftpUser, sftpPassword))
                {
                    client.ConnectionInfo.Timeout = TimeSpan.FromSeconds(10);
                    client.HostKeyReceived += delegate (object sender, HostKeyEventArgs e)
                    {
                        e.CanTrust = IsKnownHostKey(hostName, e);
                    };

                    if (client.IsConnected == false)
                    {
                        client.Connect();
                    }

                    data = client.ReadAllText(traceData.FullDirectory);
                }
            }
            catch (System.Exception ex)
            {
                var logInfo = new LogDataModel
                {
                    LogTitle = "SFTP Files retrieval",
                    LogDate = DateTime.Now,
                    Logs = new List<Logs>
                    {
                        new Logs{Key = "Status:", Value = "Unsuccessful", StatusId = 401},
                        new Logs{Key = "Exception:", Value = ex.Message, StatusId = 401},
                        new Logs{Key = "SSID:", Value = hostName, StatusId = 500},
                        new Logs{Key = "Password:", Value = new string('*', sftpPassword.Count()), StatusId = 500}
                    }
                };

                LogUtil.AddLog(logInfo);
            }

            return data;
        }

        /// <summary>
        /// Builds a fresh NetworkInfo from the stored Ssid and Password preferences on every call,
        /// using empty strings when they are absent.
        /// </summary>
        public static NetworkInfo GetNetworkInfo()
        {
            return new NetworkInfo
            {
                SSID = Preferences.Get("Ssid", string.Empty),
                Password = Preferences.Get("Password", string.Empty)
            };
        }

        public static ObservableCollection<RemoteTraceInfo> GetRemoteData()
        {
            var logInfo = new LogDataModel();
            logInfo.LogTitle = "SFTP Files retrieval";
            logInfo.LogDate = DateTime.Now;

            var logs = new List<Logs>();

            var networkInfo = GetNetworkInfo();
            if (networkInfo != null && networkInfo.SSID != null && networkInfo.Password != null)
            {
                // The stored SSID value is passed as the SFTP host name, and HostAddress records
                // which host produced the list.
                var traceInfo = GetSftpFileList(networkInfo.SSID, "sftp", networkInfo.Password);

                Preferences.Set("HostAddress", networkInfo.SSID);


                // Only an empty first result triggers the second try against DeviceAddress, and
                // HostAddress is overwritten even if that try also returns nothing.
                if (!traceInfo.Any())
                {
                    traceInfo = GetSftpFileList(DeviceAddress, "sftp", networkInfo.Password);
                    Preferences.Set("HostAddress", DeviceAddress);
                }

                if (traceInfo.Any())
                {
                    logs.Add(new Logs { Key = "Status:", Value = "Successful", StatusId = 200 });
                    logs.Add(new Logs { Key = "Message:", Value = "Successful file retrieval for selection.", StatusId = 200 });
                    logInfo.Logs = logs;
                    LogUtil.AddLog(logInfo);
                    return new ObservableCollection<RemoteTraceInfo>(traceInfo);
                }
                else
                {
                    var maskedPassword = new string('*', networkInfo.Password.Count());
                    logs.Add(new Logs { Key = "Error:", Value = "Remote file retrieval failed.", StatusId = 401 });
                    logs.Add(new Logs { Key = "SSID:", Value = networkInfo.SSID, StatusId = 500 });
                    logs.Add(new Logs { Key = "Password:", Value = maskedPassword, StatusId = 500 });
                }

            }
            else
            {
                var maskedPassword = new string('*', networkInfo.Password.Count());
                logs.Add(new Logs { Key = "Error:", Value = "Network info is null.", StatusId = 401 });
                logs.Add(new Logs { Key = "SSID:", Value = networkInfo.SSID, StatusId = 500 });
                logs.Add(new Logs { Key = "Password:", Value = maskedPassword, StatusId = 500 });
            }

            // Both failure paths reach this point, so their entries are logged once before an
            // empty collection is returned.
            logInfo.Logs = logs;
            LogUtil.AddLog(logInfo);



            return new ObservableCollection<RemoteTraceInfo>();
        }

        /// <summary>
        /// Delegates to the platform ITraceFilePickerService and returns its result unchanged.
        /// </summary>
        public static async Task<string> MoveFile()
        {
            var fileService = DependencyService.Get<ITraceFilePickerService>();
            return await fileService.MoveFile();
        }
    }
}
