using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObvoRix.Models.DTO.V1
{
    /// <summary>
    /// The response body for file status queries. Each item holds a list of per-file entries.
    /// </summary>
    public class FilesInfoResponseDtoV1
    {
        /// <summary>
        /// The status of the response (e.g. "success").
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// An array of objects containing the status and information about the file.
        /// </summary>
        [JsonProperty("items")]
        public List<FileInfoItemDtoV1> Items { get; set; }
    }

    public class FileInfoItemDtoV1
    {
        /// <summary>
        /// An array of objects containing the status and information about the file.
        /// </summary>
        [JsonProperty("fileStatusList")]
        public List<FileInfoDtoV1> FileStatusList { get; set; }
    }

    public class FileInfoDtoV1
    {
        /// <summary>
        /// The name of the file.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The path of the file.
        /// </summary>
        [JsonProperty("filePath")]
        public string FilePath { get; set; }

        /// <summary>
        /// The Universally Unique Identifier (UUID) of the file.
        /// </summary>
        [JsonProperty("fileUuid")]
        public string FileUUID { get; set; }

        /// <summary>
        /// The hash of the file.
        /// </summary>
        [JsonProperty("hash")]
        public string Hash { get; set; }

        /// <summary>
        /// The file extension of the file.
        /// </summary>
        [JsonProperty("fileExtension")]
        public string FileExtension { get; set; }

        /// <summary>
        /// The metadata of the file.
        /// </summary>
        [JsonProperty("fileMetadata")]
        public object FileMetadata { get; set; }

        /// <summary>
        /// The size of the file in bytes.
        /// </summary>
        [JsonProperty("fileSize")]
        public long? FileSize { get; set; }


        /// <summary>
        /// Indicates whether the file is a virtual directory or not.
        /// </summary>
        [JsonProperty("isVirtualDir")]
        public bool IsVirtualDir { get; set; }

        /// <summary>
        /// The status of the file (e.g. "success").
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// The UUID of the survey the file belongs to.
        /// </summary>
        [JsonProperty("surveyUuid")]
        public string SurveyUUID { get; set; }
    }
}
