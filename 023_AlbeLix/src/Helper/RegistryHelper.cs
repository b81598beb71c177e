/*
 * Collects the .NET Framework versions listed under the local machine's NDP setup key as distinct
 * strings. Each subkey named "v…" is cut to a major.minor number, and for 4 and above its profile
 * subkeys add finer versions first. An error in one entry skips only that entry, and any other
 * error returns what has been gathered so far.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AlbeLix.Helper
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Gets all installed net versions.
        /// </summary>
        public static List<string> GetInstalledNetVersions()
        {
            var installedVersions = new List<string>();
            
            try
            {
                // An exception while opening or enumerating this key is caught by the outermost
                // catch, so the caller gets an empty list rather than an exception.
                var registry = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP");
                foreach (var versionKeyName in registry.GetSubKeyNames())
                {
                    try
                    {
                        var versionText = versionKeyName;
                        if (!versionText.StartsWith("v"))
                        {
                            continue;
                        }

                        // remove the 'v' as in v2.0.5 so that parsing does not fail!
                        if (versionKeyName.StartsWith("v"))
                        {
                            versionText = versionKeyName.Remove(0, 1);
                        }

                        // remove subversions from v3.5.1 so that parsing works
                        if (versionText.IndexOf('.') != versionText.LastIndexOf('.'))
                        {
                            // Example: "2.0.50727" has two dots, so everything from the last dot
                            // on is dropped, leaving "2.0"; "4.0" has one dot and is kept whole.
                            versionText = versionText.Remove(versionText.LastIndexOf('.'));
                        }

                        // parse into a double, all versions will be like 2.0, 3.5 for easy filtering
                        var versionKeyNameAsDouble = Convert.ToDouble(versionText, CultureInfo.InvariantCulture);
                        // Keys of 4 and above hold profile subkeys such as "Client" whose
                        // "version" value gives a finer number than the key name.
                        if (versionKeyNameAsDouble >= 4)
                        {

                            var subkey = registry.OpenSubKey(versionKeyName);
                            foreach (var profileKeyName in subkey.GetSubKeyNames())
                            {
                                try
                                {
                                    string fullVersion = (string)subkey.OpenSubKey(profileKeyName).GetValue("version", 0);
                                    // Example: "4.8.03761" becomes "4.8", and under the "Client"
                                    // profile it becomes "4.8C"; a missing value comes back as the
                                    // integer 0, so the cast throws and only that profile is
                                    // skipped.
                                    var versionName = fullVersion.Remove(3);

                                    if (!string.IsNullOrWhiteSpace(versionName) && profileKeyName == "Client")
                                    {
                                        versionName = $"{versionName}C";
                                    }
                                    if (!string.IsNullOrWhiteSpace(versionName) && !installedVersions.Contains(versionName))
                                    {
                                        installedVersions.Add(versionName);
                                    }
                                }
                                catch (Exception)
                                {
                                    // ignored
                                }
                            }
                        }
                        // The key's own number is added too, in invariant culture without trailing
                        // zeros: 2.0 gives "2" and 3.5 gives "3.5", so "4" and "4.8" can both
                        // appear.
                        if (!installedVersions.Contains(versionKeyNameAsDouble.ToString(CultureInfo.InvariantCulture)))
                        {
                            installedVersions.Add(versionKeyNameAsDouble.ToString(CultureInfo.InvariantCulture));
                        }
                    }
                    catch (Exception)
                    {
                        //ignore
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // Entries keep registry enumeration order, with a key's profile versions ahead of its
            // own number, and are not sorted.
            return installedVersions;
        }
    }
}
