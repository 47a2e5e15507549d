/*
 * Shapes the JSON reply to a file upload for reading with Newtonsoft.Json. It has top-level
 * application and request status strings, then an "items" list whose entries each carry per-file
 * creation results giving the file id, path, name and status.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObvoRix.Models.DTO.V1
{
    public class FileUploadResponseDtoV1
    {
        [JsonProperty("applicationStatus")]
        public string ApplicationStatus { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// A null list is omitted when this type is serialized, instead of being written as null.
        /// </summary>
        [JsonProperty("items", NullValueHandling = NullValueHandling.Ignore)]
        public List<FileUploadResponseItemDtoV1> Items { get; set; }
    }

    public class FileUploadResponseItemDtoV1
    {
        [JsonProperty("fileCreationStatus")]
        public List<FileUploadResponseStatusDtoV1> FileCreationStatus { get; set; }
    }

    public class FileUploadResponseStatusDtoV1
    {
        [JsonProperty("fid")]
        public string Fid { get; set; }

        [JsonProperty("filePath")]
        public string FilePath { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
