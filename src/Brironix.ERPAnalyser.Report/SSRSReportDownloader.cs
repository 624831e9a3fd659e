/*
 * Fetches a report definition's content from an SSRS report server's REST API and saves it as an
 * .rdl file under the given directory, mirroring the report's folder path.
 */
#region Using Directives

using System.IO;
using System.Net.Http;

#endregion Using Directives

namespace Brironix.ERPAnalyser.Report
{
    public static class SSRSReportDownloader
    {
        #region Private Fields

        /// <summary>
        /// One HttpClient is shared by every download rather than created for each call.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient();

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Downloads a report's definition through the report server's REST API into directory/reportPath.rdl.
        /// </summary>
        public static string[] DownloadReport(string reportServerURL, string reportPath, string directory)
        {
            // Trimming the slashes lets a server URL ending in "/" and a path "/Sales/Invoice"
            // give "...CatalogItems(Path='/Sales/Invoice')..." and the file
            // directory/Sales/Invoice.rdl.
            string url = string.Format("{0}/api/v2.0/CatalogItems(Path='/{1}')/Content/$value", reportServerURL.TrimEnd('/'), reportPath.TrimStart('/'));
            using (HttpResponseMessage response = _client.GetAsync(url).GetAwaiter().GetResult())
            {
                // A non-success status throws before any folder or file is written.
                response.EnsureSuccessStatusCode();
                string path = Path.Combine(directory, reportPath.TrimStart('/') + ".rdl");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
                return new string[] { path };
            }
        }

        #endregion Public Methods
    }
}
