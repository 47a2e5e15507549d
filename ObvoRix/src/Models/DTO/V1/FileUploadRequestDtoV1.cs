/*
 * Describes the JSON body of a file upload request: an outer object whose "files" property holds
 * another object, whose own "files" array has one entry per file with its name, path, hash,
 * conflict setting and optional UUID.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObvoRix.Models.DTO.V1
{
    public class FileUploadRequestDtoV1
    {
        [JsonProperty("files")]
        public FileUploadRequestDataDtoV1 Files { get; set; }
    }

    public class FileUploadRequestDataDtoV1
    {
        [JsonProperty("files")]
        public List<FileUploadRequestFileInfoDtoV1> Files { get; set; }
    }

    public class FileUploadRequestFileInfoDtoV1
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("filePath")]
        public string FilePath { get; set; }

        /// <summary>
        /// Left out of the serialized JSON whenever it is null, the default for a string, instead
        /// of being written as "fileUuid": null.
        /// </summary>
        [JsonProperty("fileUuid", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string FileUUID { get; set; }

        [JsonProperty("hash")]
        public string Hash { get; set; }

        [JsonProperty("on_conflict")]
        public string OnConflict { get; set; }
    }
}
