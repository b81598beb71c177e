/*
 * Queries a remote update endpoint about one product version, and either reports whether an update
 * exists or downloads it. The check builds a request path and query, sends it through the injected
 * endpoint, and reads the JSON response twice: as a dynamic JObject for the version and type, and
 * as a typed RemoteDataObject for the download URL. The AppInformation download overload sends the
 * same request and resolves the URL. It then clears an earlier copy of the file and restores or
 * creates a download item that is saved as an XML state file. Finally it passes that item to the
 * item-based overload, which turns download events and progress into callback data. The field
 * _downloadStateFileName is overwritten by each download call on the same instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using AlbeLix.Models;
using DraneRia.Core;
using DraneRia.Data;
using CytaLin.Commons.Interfaces;
using EltaNo.Model.Enums;
using EltaNo.Model.Helper;
using EltaNo.Model.Models;
using EltaNo.Model.Remote.Interfaces;
using EltaNo.Model.Remote.Models;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EltaNo.Model.Remote
{
    /// <summary>
    ///     The remote update service checks an external endpoint for updates.
    /// </summary>
    public class RemoteUpdateService : IRemoteUpdateService
    {
        /// <summary>
        /// Sends RemoteEndpointRequest objects and returns the raw response whose Data string is
        /// parsed below.
        /// </summary>
        private readonly IRemoteUpdateEndpoint _remoteUpdateEndpoint;
        private readonly ICytaLin _logger;
        /// <summary>
        /// Folder that holds both the downloaded files and their XML state files.
        /// </summary>
        private readonly string _downloadDirectory;
        /// <summary>
        /// Holds the last path segment of the current update URL. Each AppInformation download call
        /// overwrites it, and the ArgumentException path sets it to null.
        /// </summary>
        private string _downloadStateFileName;

        /// <summary>
        /// Each dependency is checked for null before it is stored, so later methods use the fields
        /// without null checks.
        /// </summary>
        public RemoteUpdateService(ICytaLin logger, IRemoteUpdateEndpoint remoteUpdateEndpoint, string downloadDirectory)
        {
            EltaNoGuard.ThrowIfNull(remoteUpdateEndpoint, nameof(remoteUpdateEndpoint));
            EltaNoGuard.ThrowIfNull(logger, nameof(logger));
            EltaNoGuard.ThrowIfNull(downloadDirectory, nameof(downloadDirectory));

            _remoteUpdateEndpoint = remoteUpdateEndpoint;
            _logger = logger;
            _downloadDirectory = downloadDirectory;
        }

        /// <summary>
        /// Unpacks AppInformation into the overload below after checking it for null; cultureInfo
        /// is not checked and is dereferenced there.
        /// </summary>
        public UpdateCheckResult CheckForUpdate(AppInformation appInformation, CultureInfo cultureInfo, bool debug)
        {
            EltaNoGuard.ThrowIfNull(appInformation, nameof(appInformation));
            return CheckForUpdate(appInformation.AppId, appInformation.Version, appInformation.Purpose,
                appInformation.PromoTag, cultureInfo, debug);
        }

        /// <summary>
        /// Builds the request path and query, for example appId 42 and version 2.1 give
        /// "/products/42/programversions/2.1/updates". The lookup outcome comes from
        /// ParseResponseForUpdate.
        /// </summary>
        public UpdateCheckResult CheckForUpdate(int appId, double version, Purpose purpose, string promoTag,
            CultureInfo cultureInfo, bool debug)
        {
            // The invariant formatting keeps the decimal point culture-neutral, so version 2.1 is
            // sent as "2.1" even on a culture that would write "2,1".
            var remoteEndpointRequestUriComponent = string.Format("/products/{0}/programversions/{1}/updates", appId,
                FormattableString.Invariant($"{version}"));
            // The language is the culture name in lower case, for example "de-DE" becomes "de-de";
            // purpose is the enum name in lower case.
            var getParameters = new Dictionary<string, string>
            {
                {"purpose", TranslatePurpose(purpose)},
                {"lang", cultureInfo.Name.ToLowerInvariant()},
                {"promo_tag", promoTag}
            };
            // In debug mode the current tick count is added, so each debug request carries a
            // differing query value.
            if (debug)
            {
                getParameters.Add("debug", DateTime.Now.Ticks.ToString());
            }
            var remoteEndpointRequest = new RemoteEndpointRequest(remoteEndpointRequestUriComponent, getParameters);
            var remoteEndpointResponse = _remoteUpdateEndpoint.Request(remoteEndpointRequest);

            return ParseResponseForUpdate(appId, remoteEndpointResponse);
        }

        /// <summary>
        /// Returns a parsed JObject, or null after logging when Data is empty or whitespace or is
        /// not a JSON object. Callers treat null as "no update".
        /// </summary>
        private object ParseDataToDynamic(int appId, RemoteEndpointResponse remoteEndpointResponse)
        {
            if (string.IsNullOrWhiteSpace(remoteEndpointResponse.Data))
            {
                _logger.Error("No update data provided.");
                return null;
            }

            dynamic jsonDataResponse = null;
            // Any parse exception is logged and swallowed here, so malformed JSON never leaves
            // this method.
            try
            {
                jsonDataResponse = JObject.Parse(remoteEndpointResponse.Data);
                if (jsonDataResponse == null)
                {
                    throw new NullReferenceException();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed creating jsonDataResponse object", ex);
                return null;
            }

            return jsonDataResponse;
        }

        /// <summary>
        /// Starts from a result with IsUpdateAvailable false and only sets it true once the first
        /// update entry exists and names the requested product. Every failure path returns this
        /// default, or resets it, after logging.
        /// </summary>
        private UpdateCheckResult ParseResponseForUpdate(int appId,
            RemoteEndpointResponse remoteEndpointResponse)
        {
            var updateCheckResult = new UpdateCheckResult {IsUpdateAvailable = false};
            dynamic jsonDataResponse = ParseDataToDynamic(appId, remoteEndpointResponse);

            if (jsonDataResponse == null)
            {
                return updateCheckResult;
            }

            try
            {
                // A missing "updates" member reads as null on a JObject, and an empty array counts
                // as no update.
                dynamic updates = jsonDataResponse.updates;
                if (updates == null || jsonDataResponse.updates.Count == 0)
                {
                    // no updates found for the product.
                    return updateCheckResult;
                }

                // Only the first entry of "updates" is used for the version and type; the URL
                // lookup below may pick a different entry.
                dynamic productUpdate = jsonDataResponse.updates[0];

                if (productUpdate == null)
                {
                    _logger.Error("productUpdate was null.");
                    return updateCheckResult;
                }

                // A first entry for another product is rejected here, although
                // ParseResponseForUpdateUri can still fall back to a matching later entry.
                if (productUpdate.product.productId != appId)
                {
                    _logger.Error($"ProductId didn't match. Expected: {appId} Got: {productUpdate.product.productId}");
                    return updateCheckResult;
                }

                // IsUpdateAvailable becomes true before the URI is resolved, so the result can
                // carry true with a null UpdateUri when the URL is missing or not absolute.
                updateCheckResult.UpdateVersion = productUpdate.version;
                updateCheckResult.IsUpdateAvailable = true;
                // This deserializes the response a second time into RemoteDataObject, and any
                // exception it throws falls to the outer catch blocks.
                updateCheckResult.UpdateUri = ParseResponseForUpdateUri(appId, remoteEndpointResponse);
                try
                {
                    // An unrecognised type string throws InvalidEnumArgumentException. The version
                    // and availability flag are then reset, so an update of unknown type counts as
                    // none.
                    updateCheckResult.UpdateType = ParseUpdateType((string) productUpdate.type);
                }
                catch (Exception e)
                {
                    updateCheckResult.UpdateVersion = 0d;
                    updateCheckResult.IsUpdateAvailable = false;
                    _logger.Error("Could not parse update type.", e);
                    return updateCheckResult;
                }
            }
            catch (RuntimeBinderException e)
            {
                _logger.Error("Could not access dynamic property.", e);
                // ReSharper disable once RedundantJumpStatement
                return updateCheckResult;
            }
            catch (Exception e)
            {
                _logger.Error("An unknown error occured while parsing.", e);
                return updateCheckResult;
            }

            return updateCheckResult;
        }

        /// <summary>
        /// Matches case-insensitively, so "DownloadUpdate" maps to DirectDownload and
        /// "downloadUpdateManually" maps to Redirect. Anything else throws, and a null type throws
        /// NullReferenceException.
        /// </summary>
        private UpdateType ParseUpdateType(string type)
        {
            switch (type.ToLowerInvariant())
            {
                case "downloadupdate":
                    return UpdateType.DirectDownload;
                case "downloadupdatemanually":
                    return UpdateType.Redirect;
                default:
                    throw new InvalidEnumArgumentException("Could not parse enum type. Data: " + type);
            }
        }

        /// <summary>
        /// Sends the enum member name in lower case as the purpose query value.
        /// </summary>
        private string TranslatePurpose(Purpose purpose)
        {
            return purpose.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Connects an already built download item to the caller's callback and starts it. The
        /// Stopped handler is attached before DownloadAsync, so a terminal state raised during
        /// startup is still reported. Each call adds another handler, so calling it twice on one
        /// item doubles the callbacks.
        /// </summary>
        public void DownloadUpdate(IDownloadItem downloadItem, string downloadStateFile, bool debug,
            Action<UpdateDownloadEventData> downloadCallback)
        {
            downloadItem.Stopped += (sender, args) =>
            {
                // Each terminal state becomes exactly one callback with the file fields copied
                // from DownloadData. Failure states report progress and size 0, and only Done
                // reports 100/100.
                switch (sender.State.State)
                {
                    // Error-type states leave the XML state file in place, so a later call for the
                    // same URL finds it and deserializes the saved item.
                    case DownloadState.ErrorDownloading:
                        _logger.Error("Error while downloading an update. File: " + sender.DownloadData?.FileName);
                        downloadCallback.Invoke(new UpdateDownloadEventData()
                        {
                            FileDestination = sender.DownloadData?.FileDestination,
                            FileDirectory = sender.DownloadData?.FileDirectory,
                            FileName = sender.DownloadData?.FileName,
                            DownloadProgress = 0,
                            DownloadSize = 0,
                            LocalizedErrorMessage =  string.Empty,
                            UpdateDownloadState = UpdateDownloadState.Error
                        });
                        break;
                    case DownloadState.NotFound:
                        _logger.Error("Could not find the update to be downloaded. File: " +
                                 sender.DownloadData?.FileName);
                        downloadCallback.Invoke(new UpdateDownloadEventData()
                        {
                            FileDestination = sender.DownloadData?.FileDestination,
                            FileDirectory = sender.DownloadData?.FileDirectory,
                            FileName = sender.DownloadData?.FileName,
                            DownloadProgress = 0,
                            DownloadSize = 0,
                            LocalizedErrorMessage = string.Empty,
                            UpdateDownloadState = UpdateDownloadState.NotFound
                        });
                        break;
                    case DownloadState.Stopped:
                        _logger.Info("Update download has been stopped. File: " + sender.DownloadData?.FileName);
                        downloadCallback.Invoke(new UpdateDownloadEventData()
                        {
                            FileDestination = sender.DownloadData?.FileDestination,
                            FileDirectory = sender.DownloadData?.FileDirectory,
                            FileName = sender.DownloadData?.FileName,
                            DownloadProgress = 0,
                            DownloadSize = 0,
                            LocalizedErrorMessage = string.Empty,
                            UpdateDownloadState = UpdateDownloadState.Stopped
                        });
                        break;
                    // A finished download removes its state file, so the next run for that URL
                    // starts with a new item instead of resuming.
                    case DownloadState.Done:
                        // delete downloadstate file
                        File.Delete(downloadStateFile);
                        downloadCallback.Invoke(new UpdateDownloadEventData()
                        {
                            FileDestination = sender.DownloadData?.FileDestination,
                            FileDirectory = sender.DownloadData?.FileDirectory,
                            FileName = sender.DownloadData?.FileName,
                            DownloadProgress = 100,
                            DownloadSize = 100,
                            LocalizedErrorMessage = string.Empty,
                            UpdateDownloadState = UpdateDownloadState.Finished
                        });
                        break;
                    case DownloadState.RemoteServerError:
                        _logger.Error("Download URL is not reachable. File: " + sender.DownloadData?.FileName);
                        downloadCallback.Invoke(new UpdateDownloadEventData()
                        {
                            FileDestination = sender.DownloadData?.FileDestination,
                            FileDirectory = sender.DownloadData?.FileDirectory,
                            FileName = sender.DownloadData?.FileName,
                            DownloadProgress = 0,
                            DownloadSize = 0,
                            LocalizedErrorMessage = string.Empty,
                            UpdateDownloadState = UpdateDownloadState.NotReachable
                        });
                        break;
                    case DownloadState.ChecksumError:
                        _logger.Error("Checksum of downloaded file is not correct. File: " +
                                 sender.DownloadData?.FileName);
                        downloadCallback.Invoke(new UpdateDownloadEventData()
                        {
                            FileDestination = sender.DownloadData?.FileDestination,
                            FileDirectory = sender.DownloadData?.FileDirectory,
                            FileName = sender.DownloadData?.FileName,
                            DownloadProgress = 0,
                            DownloadSize = 0,
                            LocalizedErrorMessage = string.Empty,
                            UpdateDownloadState = UpdateDownloadState.ChecksumError
                        });
                        break;
                    // Progress is reported by the DownloadAsync callback below, so this state
                    // sends nothing here.
                    case DownloadState.Downloading:
                        break;
                    default:
                        // An unlisted state throws inside the event handler, so the exception
                        // surfaces where the item raises Stopped.
                        throw new ArgumentOutOfRangeException();
                }
            };

            // One instance is changed and passed to the callback on every progress tick, so a
            // receiver keeping a reference sees later values.
            var _updateDownloadEventData = new UpdateDownloadEventData();
            downloadItem.DownloadAsync((sender, contentSize, downloadedBytes) =>
            {
                // These are raw byte counts, for example contentSize 5000000 and downloadedBytes
                // 1250000, unlike the 100/100 sent on Done.
                _updateDownloadEventData.DownloadSize = contentSize;
                _updateDownloadEventData.DownloadProgress = downloadedBytes;
                _updateDownloadEventData.UpdateDownloadState = UpdateDownloadState.Downloading;

                downloadCallback.Invoke(_updateDownloadEventData);
            });
        }

        /// <summary>
        /// Resolves the update URL, prepares the download folder, restores or creates the download
        /// item and its state file, and then starts it. Invalid URLs and ArgumentExceptions in
        /// preparation are reported as a single Error callback rather than thrown.
        /// </summary>
        public void DownloadUpdate(AppInformation appInformation, CultureInfo cultureInfo, bool debug,
            Action<UpdateDownloadEventData> downloadCallback)
        {
            EltaNoGuard.ThrowIfNull(appInformation, nameof(appInformation));
            IDownloadItem downloadItem = null;

            // Same path and query as CheckForUpdate, so both calls send an identical request for
            // the same inputs.
            var remoteEndpointRequestUriComponent = string.Format("/products/{0}/programversions/{1}/updates", appInformation.AppId,
                FormattableString.Invariant($"{appInformation.Version}"));
            var getParameters = new Dictionary<string, string>
            {
                {"purpose", TranslatePurpose(appInformation.Purpose)},
                {"lang", cultureInfo.Name.ToLowerInvariant()},
                {"promo_tag", appInformation.PromoTag}
            };
            if (debug)
            {
                getParameters.Add("debug", DateTime.Now.Ticks.ToString());
            }
            var remoteEndpointRequest = new RemoteEndpointRequest(remoteEndpointRequestUriComponent, getParameters);
            // An exception from ParseResponseForUpdateUri, such as malformed JSON, is not caught
            // in this method and reaches the caller.
            var remoteEndpointResponse = _remoteUpdateEndpoint.Request(remoteEndpointRequest);

            Uri updateUri = ParseResponseForUpdateUri(appInformation.AppId, remoteEndpointResponse);

            if (updateUri == null)
            {
                _logger.Error("Received invalid url. Aborting update...");
                downloadCallback.Invoke(new UpdateDownloadEventData()
                {
                    UpdateDownloadState = UpdateDownloadState.Error
                });
                return;
            }

            // The state file is named after the last segment of the URL path. For example,
            // "/files/app_2.1.exe" gives "app_2.1.exe.xml" inside _downloadDirectory.
            _downloadStateFileName = Path.GetFileName(updateUri.LocalPath);

            // Computed before the scheme check, so an unusual path is turned into a file name
            // before it is rejected.
            var downloadStateFile = Path.Combine(_downloadDirectory, _downloadStateFileName + ".xml");

            // Only http and https are accepted; a "file" or "ftp" URI goes to the else branch and
            // ends with an Error callback.
            var validInitialization = updateUri.Scheme == Uri.UriSchemeHttp || updateUri.Scheme == Uri.UriSchemeHttps;

            if (validInitialization)
            {
                try
                {
                    // The format " 0.00" pads to two decimals with a leading space, so version 2.1
                    // is logged as " 2.10".
                    _logger.Info("Preparing update. Version: " + FormattableString.Invariant($"{appInformation.Version: 0.00}") +
                                  ", Filename: " + _downloadStateFileName);
                    // check if file already exists
                    if (!string.IsNullOrWhiteSpace(_downloadStateFileName))
                    {
                        // This is downloadStateFile without its ".xml".
                        var pathToFile = Path.Combine(_downloadDirectory, _downloadStateFileName);
                        // delete automatically. We do checksum checks after download anyways.
                        if (File.Exists(pathToFile))
                        {
                            _logger.Info("To be downloaded file \"" + _downloadStateFileName +
                                         "\" already exists. Deleting file now");
                            File.Delete(pathToFile);
                        }
                    }
                }
                catch (ArgumentException ex)
                {
                    updateUri = null;
                    _downloadStateFileName = null;
                    _logger.Error("Error while preparing download for automatic update.", ex);
                    downloadCallback.Invoke(new UpdateDownloadEventData()
                    {
                        UpdateDownloadState = UpdateDownloadState.Error
                    });
                    return;
                }
            }
            else
            {
                _logger.Error("Received invalid url. Aborting update...");
                updateUri = null;
                downloadCallback.Invoke(new UpdateDownloadEventData()
                {
                    UpdateDownloadState = UpdateDownloadState.Error
                });
                return;
            }

            // A state file from an earlier unfinished run is reused so the deserialized item can
            // continue from its saved state.
            if (File.Exists(downloadStateFile))
            {
                try
                {
                    // ready state from filename
                    downloadItem = DownloadStateSerializer.Deserialize(downloadStateFile);
                }
                catch (Exception e)
                {
                    // The replacement item is not written back to disk here, so the unreadable
                    // state file stays until a Done state deletes it.
                    _logger.Error("Deserializing download state file failed. Creating new one.", e);
                    // The target file name is "setup" plus the URL's extension, for example
                    // ".../app_2.1.exe" downloads to "setup.exe" in _downloadDirectory.
                    downloadItem = new DownloadItem(appInformation,
                        new DownloadItemData(updateUri, _downloadDirectory,
                            "setup" + Path.GetExtension(updateUri.LocalPath), true));
                }
            }
            else
            {
                // create new
                downloadItem = new DownloadItem(appInformation,
                    new DownloadItemData(updateUri, _downloadDirectory,
                        "setup" + Path.GetExtension(updateUri.LocalPath), true));

                try
                {
                    // Saved before the download starts, so an interrupted run leaves a file that
                    // the next call can deserialize.
                    DownloadStateSerializer.Serialize(downloadItem, downloadStateFile);
                }
                catch (Exception e)
                {
                    // Failure to save only costs the ability to resume; the download still starts.
                    _logger.Error("Failed to serialize downloadItem to file. Will continue anyways.", e);
                }
            }

            // The item-based overload owns every callback from here on, including the Done case
            // that deletes downloadStateFile.
            DownloadUpdate(downloadItem, downloadStateFile, debug, downloadCallback);
        }

        /// <summary>
        /// Returns the absolute URL of the chosen update entry, or null when the data, the list,
        /// the first entry's product, the URL text or URI parsing fails.
        /// </summary>
        private Uri ParseResponseForUpdateUri(int appId, RemoteEndpointResponse remoteEndpointResponse)
        {
            RemoteDataObject remoteDataObject = ParseDataToProductUpdates(remoteEndpointResponse);
            if (remoteDataObject == null)
            {
                return null;
            }
            if (remoteDataObject.Updates == null || remoteDataObject.Updates.Count == 0)
            {
                return null;
            }
            // get first one
            var productUpdate = remoteDataObject.Updates[0];

            if (productUpdate.Product == null)
            {
                return null;
            }

            // When the first entry names another product, the loop keeps the last matching entry.
            // For example, product ids [7, 5, 5] with appId 5 select index 2. With no match, the
            // first entry's URL is still used.
            if (productUpdate.Product.ProductId != appId) // workaround for update server issues
            {
                for (var i = 0; i < remoteDataObject.Updates.Count; i++)
                {
                    if (remoteDataObject.Updates[i] != null &&
                        remoteDataObject.Updates[i].Product != null &&
                        remoteDataObject.Updates[i].Product.ProductId == appId)
                    {
                        productUpdate = remoteDataObject.Updates[i];
                    }
                }
            }

            if (productUpdate == null)
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(productUpdate.Url))
            {
                return null;
            }
            // Relative URLs are rejected, because only an absolute URI has the scheme and path
            // used by the download code.
            if (!Uri.TryCreate(productUpdate.Url, UriKind.Absolute, out var url))
            {
                return null;
            }
            return url;
        }

        /// <summary>
        /// Returns null only for null Data; empty or malformed text is passed to DeserializeObject,
        /// which may return null or throw.
        /// </summary>
        private RemoteDataObject ParseDataToProductUpdates(RemoteEndpointResponse remoteEndpointResponse)
        {
            if (remoteEndpointResponse.Data == null)
            {
                return null;
            }
            return JsonConvert.DeserializeObject<RemoteDataObject>(remoteEndpointResponse.Data);
        }
    }
}
