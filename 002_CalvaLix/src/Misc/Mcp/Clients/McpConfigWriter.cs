/*
 * Adds or removes the server entry in a client's JSON config and keeps every other key as it was
 * loaded. Connect and Disconnect both read through Load and write through Save, which copies the
 * old file to a timestamped backup and then swaps a temp file into place. IsConnected only checks
 * that an entry exists, while Connect compares the whole entry against ServerEntry to decide
 * whether a write is needed. Failures come back as McpWriteResult values instead of exceptions.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalvaLix.Common.Localization;

namespace CalvaLix.Misc.Mcp.Clients
{
    /// <summary>
    /// Writes and removes CalvaLix's entry in a client's MCP settings, leaving every other server
    /// untouched. The file is rewritten whole because these configs are small.
    /// </summary>
    internal static class McpConfigWriter
    {
        public static bool IsConnected(McpClient client)
        {
            if (client == null || string.IsNullOrEmpty(client.ConfigPath)) return false;
            try
            {
                var root = Load(client.ConfigPath);
                // This checks presence only, so an entry with a different command or argument list
                // still counts as connected. A missing file, a map that is not an object, or a
                // parse error each give false.
                return (root?[client.ServerMapKey] as JObject)?[McpClientCatalog.ServerName] != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static McpWriteResult Connect(McpClient client)
        {
            if (client == null || string.IsNullOrEmpty(client.ConfigPath))
            {
                return Failed(Loc.Get("McpNoConfigPath"));
            }

            try
            {
                JObject root;
                if (File.Exists(client.ConfigPath))
                {
                    try
                    {
                        root = Load(client.ConfigPath);
                    }
                    catch (JsonException ex)
                    {
                        // A config that does not parse is reported rather than overwritten.
                        return Failed(Loc.Get("McpConfigNotJson", ex.Message));
                    }
                    // Load returns null only when the file disappears between the Exists check
                    // above and the read.
                    if (root == null) return Failed(Loc.Get("McpConfigNotJson", client.ConfigPath));
                }
                else
                {
                    root = new JObject();
                }

                // A map key that holds something other than an object, such as an array or a
                // string, causes a refusal rather than being replaced. Only an absent key gets a
                // new empty map.
                if (!(root[client.ServerMapKey] is JObject servers))
                {
                    if (root[client.ServerMapKey] != null)
                    {
                        return Failed(Loc.Get("McpServerMapUnexpected", client.ServerMapKey));
                    }
                    servers = new JObject();
                    root[client.ServerMapKey] = servers;
                }

                var desired = McpClientCatalog.ServerEntry();
                var existing = servers[McpClientCatalog.ServerName];
                // DeepEquals compares the full entry, so a changed executable path or argument
                // list counts as different and is rewritten. An identical entry skips the write,
                // so no backup is made.
                if (existing != null && JToken.DeepEquals(existing, desired))
                {
                    return new McpWriteResult
                    {
                        Outcome = McpWriteOutcome.AlreadyConnected,
                        Message = Loc.Get("McpAlreadyConnected", client.DisplayName)
                    };
                }

                servers[McpClientCatalog.ServerName] = desired;
                // The tree is changed in memory first, and Save then writes it; the backup path is
                // passed back so the caller can point the user to it.
                var backup = Save(client.ConfigPath, root);

                return new McpWriteResult
                {
                    Outcome = McpWriteOutcome.Written,
                    Message = client.RestartHint,
                    BackupPath = backup
                };
            }
            catch (UnauthorizedAccessException)
            {
                // Access denial is not an IOException, so it is caught on its own to report the
                // permission message with the file path.
                return Failed(Loc.Get("McpWriteDenied", client.ConfigPath));
            }
            catch (IOException ex)
            {
                return Failed(Loc.Get("McpWriteFailed", ex.Message));
            }
            catch (Exception ex)
            {
                return Failed(ex.Message);
            }
        }

        /// <summary>Removes CalvaLix only, never the other servers a client is already configured with.</summary>
        public static McpWriteResult Disconnect(McpClient client)
        {
            // A missing file gives the same no-config-path failure as a client that has no path at
            // all.
            if (client == null || string.IsNullOrEmpty(client.ConfigPath) || !File.Exists(client.ConfigPath))
            {
                return Failed(Loc.Get("McpNoConfigPath"));
            }

            try
            {
                JObject root;
                try
                {
                    root = Load(client.ConfigPath);
                }
                catch (JsonException ex)
                {
                    return Failed(Loc.Get("McpConfigNotJson", ex.Message));
                }
                var servers = root?[client.ServerMapKey] as JObject;

                // When the entry is already absent, nothing is written and the result is Written
                // with no backup, so the caller sees success.
                if (servers?[McpClientCatalog.ServerName] == null)
                {
                    return new McpWriteResult
                    {
                        Outcome = McpWriteOutcome.Written,
                        Message = Loc.Get("McpDisconnected", client.DisplayName)
                    };
                }

                servers.Remove(McpClientCatalog.ServerName);
                var backup = Save(client.ConfigPath, root);

                return new McpWriteResult
                {
                    Outcome = McpWriteOutcome.Written,
                    Message = Loc.Get("McpDisconnected", client.DisplayName),
                    BackupPath = backup
                };
            }
            catch (Exception ex)
            {
                return Failed(ex.Message);
            }
        }

        private static JObject Load(string path)
        {
            if (!File.Exists(path)) return null;
            var text = File.ReadAllText(path);
            // An empty or whitespace-only file loads as an empty object, so Connect can fill it
            // in. The parse also accepts comments instead of failing on them.
            if (string.IsNullOrWhiteSpace(text)) return new JObject();

            return JObject.Parse(text, new JsonLoadSettings
            {
                CommentHandling = CommentHandling.Load,
                LineInfoHandling = LineInfoHandling.Ignore
            });
        }

        /// <summary>
        /// Writes atomically and keeps one copy of what was there before, so a write the user did not
        /// want is one move away from undone. Returns the backup path, or null when there was nothing
        /// to back up.
        /// </summary>
        private static string Save(string path, JObject root)
        {
            var folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder)) Directory.CreateDirectory(folder);

            string backup = null;
            if (File.Exists(path))
            {
                // The backup name adds the local time to the second. A backup with the same name
                // is overwritten, so two saves within one second keep only the later copy.
                backup = path + ".backup-" + DateTime.Now.ToString("yyyyMMdd-HHmmss");
                File.Copy(path, backup, true);
            }

            // Write-then-move, not File.WriteAllText: a closed client never reads a half-written file.
            var temp = path + ".calvalix-tmp";
            // UTF8Encoding(false) writes the file without a byte order mark.
            File.WriteAllText(temp, root.ToString(Formatting.Indented), new UTF8Encoding(false));
            if (File.Exists(path))
            {
                // File.Replace swaps the temp file in over the existing one. The null argument
                // asks for no extra backup, because a copy was already made above.
                File.Replace(temp, path, null);
            }
            else
            {
                // With no existing file there is nothing to replace, so a plain move puts the temp
                // file in place.
                File.Move(temp, path);
            }

            return backup;
        }

        private static McpWriteResult Failed(string message) => new McpWriteResult
        {
            Outcome = McpWriteOutcome.Failed,
            Message = message
        };
    }
}
