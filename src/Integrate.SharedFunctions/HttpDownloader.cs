/*
 * Downloads one URL to one file path with WebClient and presents the result to the awaiting caller
 * as a completed or faulted task. The completion event records any error and sets _completed,
 * which the method polls every 10 seconds. A recorded error is rethrown, logged and passed on to
 * the caller.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace Integrate.SharedFunctions
{
    public class HttpDownloader
    {
        private readonly string _runningUrl;
        private readonly Log _runningLog;
        private readonly string _runningSaveLocation = "";
        private bool _completed;

        public HttpDownloader(string url, string saveLocation, Log log)
        {
            _runningUrl = url;
            _runningSaveLocation = saveLocation;
            _runningLog = log;
        }

        public async Task StartDownloadAsync()
        {
            try
            {
                _runningLog.LogError($"{nameof(HttpDownloader) + " : " + nameof(StartDownloadAsync)}", "Starting download from: [ " + _runningUrl + " ] to: [ " + _runningSaveLocation + " ]");
                using (WebClient webClient = new WebClient())
                {
                    _completed = false;
                    Exception downloadError = null;
                    // The handler is attached before the download starts, so a fast completion is
                    // not missed. The event also fires on failure, carrying the error in e.Error.
                    webClient.DownloadFileCompleted += (sender, e) => { downloadError = e.Error; _completed = true; };
                    webClient.DownloadFileAsync(new Uri(_runningUrl), _runningSaveLocation);
                    // Because of the polling, the method returns up to 10 seconds after the
                    // download ends, even for a small file.
                    while (!_completed)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(10));
                    }

                    if (downloadError != null)
                    {
                        throw downloadError;
                    }
                }
            }
            catch (Exception e)
            {
                _runningLog.LogError(nameof(HttpDownloader) + " : " + nameof(StartDownloadAsync), $"Download failed. Error: {e}");
                throw;
            }
        }
    }
}
