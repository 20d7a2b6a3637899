/*
 * Keeps the files a stdio proxy reads to reach the running app, all under the "mcp" folder of the
 * host's data directory. These are the access token, a discovery file with the API's address and
 * that token, and a cache of the tool schemas. The token is loaded on first use, from its file or
 * newly generated, and then held in memory. WriteDiscoveryFile copies the current token into the
 * discovery file, so a rotation reaches proxies only once that file is written again. Every file
 * operation logs its failure through the host and carries on instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mcp.Bridge
{
    /// <summary>
    /// How a stdio proxy finds the running app: a discovery file in the data folder with the MCP
    /// API's URL and the access token, and a cache of the tool schemas for when the app is not
    /// running. The token is kept in the same folder, so it survives restarts until rotated.
    /// </summary>
    public class BridgeDiscovery
    {
        public const string FolderName = "mcp";
        public const string DiscoveryFileName = "bridge.json";
        public const string ToolsCacheFileName = "tools.json";
        public const string TokenFileName = "token";

        private readonly IMcpHost _host;
        /// <summary>
        /// Guards _token, so concurrent first reads create and save only one token.
        /// </summary>
        private readonly object _gate = new object();
        /// <summary>
        /// Null until Token is first read; after that, the value in memory is used and the file is
        /// not read again.
        /// </summary>
        private string _token;

        public BridgeDiscovery(IMcpHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Static, so the proxy, which has no host, can build the same path from a bare data
        /// directory.
        /// </summary>
        public static string DiscoveryPath(string dataDir) => Path.Combine(dataDir, FolderName, DiscoveryFileName);

        public static string ToolsCachePath(string dataDir) => Path.Combine(dataDir, FolderName, ToolsCacheFileName);

        private string Folder => Path.Combine(_host.DataDir, FolderName);

        public string Token
        {
            get
            {
                lock (_gate)
                {
                    if (_token != null) return _token;
                    string path = Path.Combine(Folder, TokenFileName);
                    try
                    {
                        // Trimmed, so surrounding whitespace or a trailing newline in the file
                        // does not become part of the token.
                        if (File.Exists(path)) _token = File.ReadAllText(path).Trim();
                    }
                    catch (Exception ex)
                    {
                        _host.Log("Could not read the MCP token", ex);
                    }

                    // A missing, unreadable or blank file all lead here. SaveToken sets _token
                    // before writing, so this process keeps a working token even when the write
                    // fails.
                    if (string.IsNullOrEmpty(_token)) SaveToken(NewToken());
                    return _token;
                }
            }
        }

        public void RotateToken()
        {
            // Replaces the token in memory and on disk; a discovery file written earlier still
            // holds the old token until it is written again.
            lock (_gate) SaveToken(NewToken());
        }

        /// <summary>Compares in constant time, so the answer's timing tells nothing of the token.</summary>
        public bool IsAuthorized(string token)
        {
            string expected = Token;
            // A length mismatch returns early, so timing can reveal only the length, not the
            // content.
            if (string.IsNullOrEmpty(token) || token.Length != expected.Length) return false;
            int difference = 0;
            // Every character pair is XORed and OR-ed into difference with no early exit, so the
            // loop's time does not depend on where the first mismatch is.
            for (int i = 0; i < expected.Length; i++) difference |= token[i] ^ expected[i];
            return difference == 0;
        }

        /// <summary>Writes where the MCP API answers: url is its base, to which the proxy adds "/rpc".</summary>
        public void WriteDiscoveryFile(int port, string url, string label)
        {
            Write(DiscoveryFileName, new JObject
            {
                ["label"] = label,
                ["port"] = port,
                ["url"] = url,
                ["token"] = Token,
                ["pid"] = Process.GetCurrentProcess().Id,
                ["version"] = _host.AppVersion,
            });
        }

        public void WriteToolsCache(IMcpToolSet tools)
        {
            Write(ToolsCacheFileName, tools.Schemas);
        }

        public void DeleteDiscoveryFile()
        {
            try
            {
                // Uses the same location that Write uses; File.Delete does not throw when the file
                // is already gone.
                File.Delete(DiscoveryPath(_host.DataDir));
            }
            catch (Exception ex)
            {
                _host.Log("Could not delete the MCP discovery file", ex);
            }
        }

        private void Write(string fileName, JToken content)
        {
            try
            {
                // Creates the folder on first use and does nothing if it already exists.
                Directory.CreateDirectory(Folder);
                File.WriteAllText(Path.Combine(Folder, fileName), content.ToString(Formatting.Indented));
            }
            catch (Exception ex)
            {
                _host.Log("Could not write " + fileName, ex);
            }
        }

        private void SaveToken(string token)
        {
            // Set before the write, so a token that cannot be saved still works for this process.
            _token = token;
            try
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllText(Path.Combine(Folder, TokenFileName), token);
            }
            catch (Exception ex)
            {
                _host.Log("Could not save the MCP token", ex);
            }
        }

        private static string NewToken()
        {
            // 32 random bytes become 64 lowercase hex characters: BitConverter gives "AB-CD-...",
            // then the dashes are removed and the text is lowered.
            byte[] bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
            return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
        }
    }
}
