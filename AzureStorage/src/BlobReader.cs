/*
 * Lists containers and blob names in an Azure Blob Storage account and downloads single blobs into
 * a local folder, all from one connection string. The container listing uses the shared service
 * client, while listing blobs and downloading build their own clients from the stored connection
 * string. Failures are not thrown: each method appends a message to the caller's error list and
 * returns null or whatever it had gathered so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Azure.Storage.Blobs;

namespace AzureStorage
{
    public class BlobReader
    {
        /// <summary>
        /// Created once in the constructor; only the container listing uses it.
        /// </summary>
        public BlobServiceClient blobServiceClient;
        private string connectionString;

        public BlobReader(string connectionString)
        {
            this.connectionString = connectionString;
            blobServiceClient = new BlobServiceClient(this.connectionString);
        }

        public string DownloadBlobToFile(string blobContainer, string blobItem, string tempFolder, List<string> errors)
        {
            // A null list is swapped for a local one, so the caller never sees any messages added
            // to it.
            if (errors == null)
            {
                errors = new List<string>();
            }

            // Only the last path segment is kept, so blob "reports/q1/sales.csv" is saved as
            // tempFolder/sales.csv.
            string fileName = Path.GetFileName(blobItem);

            try
            {
                BlobClient blobClient = new BlobClient(connectionString, blobContainer, blobItem);
                string filePath = Path.Combine(tempFolder, fileName);
                // A response flagged as an error returns null without adding a message; only an
                // exception records one.
                if (!blobClient.DownloadTo(filePath).IsError)
                {
                    return filePath;
                }

                return null;
            }
            catch (Exception ex)
            {
                errors.Add($"Failed to download blob data {fileName} with this error message: {ex.Message}");
                return null;
            }
        }

        public List<string> GetBlobContainerNames(List<string> errors)
        {
            if (errors == null)
            {
                errors = new List<string>();
            }

            var blobContainerNames = new List<string>();

            try
            {
                var containers = blobServiceClient.GetBlobContainers();
                foreach (var blobContainerItem in containers)
                {
                    blobContainerNames.Add(blobContainerItem.Name);
                }
            }
            catch (Exception ex)
            {
                errors.Add($"Failed to loop through blob containers with this error message: {ex.Message}");
            }

            // If enumeration fails partway, the names read before the failure are still returned.
            return blobContainerNames;
        }

        public List<string> GetBlobItemNames(string blobContainer, List<string> errors)
        {
            if (errors == null)
            {
                errors = new List<string>();
            }

            var blobItemNames = new List<string>();

            try
            {
                BlobContainerClient blobContainerClient = new BlobContainerClient(connectionString, blobContainer);
                // Call the listing operation and return its pages.
                var blobs = blobContainerClient.GetBlobs().AsPages();

                // Enumerate the blobs returned for each page.
                foreach (var page in blobs)
                {
                    foreach (var blobitem in page.Values)
                    {
                        // Names without an extension are skipped, so "logs/run" is dropped while
                        // "logs/run.txt" is kept.
                        if(!string.IsNullOrWhiteSpace(Path.GetExtension(blobitem.Name)))
                        {
                            blobItemNames.Add(blobitem.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errors.Add($"Failed to iterate through blob of {blobContainer} container with this error message: {ex.Message}");
            }

            // Like the container listing, this returns a partial list when paging fails.
            return blobItemNames;
        }
    }
}
