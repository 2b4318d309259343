/*
 * Stores and loads survey resources as files through the injected file provider, either as raw
 * bytes or as objects round-tripped through BinaryFormatter. Every operation turns a resource id
 * into a file name with ResourceName, so adding, reading, removing and locating all address the
 * same file for a given id. Reads of a missing file log a warning and return null instead of
 * throwing.
 */
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.IO;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Extensions;

namespace MILEFEN.Survey.Services.DAL
{
    public class ResourceRepository : IResourceRepository
    {
        private ILogger logger;
        private readonly IFileProvider fileProvider;
        /// <summary>
        /// Falls back to an empty string when the provider or its path is null, so
        /// ResourceFileLocation still yields a bare file name.
        /// </summary>
        public string StoragePath { get { return fileProvider?.StoragePath ?? string.Empty; } }

        /// <summary>
        /// Chains to the full constructor with NullLogger, which discards the not-found warnings.
        /// </summary>
        public ResourceRepository(IFileProvider fileProvider)
            : this(fileProvider, NullLogger.Instance)
        {
        }
        public ResourceRepository(IFileProvider fileProvider, ILogger logger)
        {
            this.logger = logger.NullGuard();
            this.fileProvider = fileProvider.NullGuard();
        }

        public void AddResource(object Resource, string ResourceId)
        {

            using (MemoryStream ms = new MemoryStream())
            {
                var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                bf.Serialize(ms, Resource);
                // Rewinds after serialising, because writing leaves the position at the end; the
                // provider then gets the stream from its first byte.
                ms.Position = 0;
                fileProvider.SaveFile(ms, ResourceName(ResourceId));
            }
        }

        public void AddResource(byte[] ResourceBytes, string ResourceId)
        {
            using (MemoryStream ms = new MemoryStream(ResourceBytes))
            {
                ms.Position = 0;
                fileProvider.SaveFile(ms, ResourceName(ResourceId));
            }
        }

        public byte[] GetResourceAsBytes(string ResourceId)
        {
            var file = fileProvider.ReadFile(ResourceName(ResourceId));
            if (file == null)
            {
                logger.LogWarning("Resource with ID " + ResourceId + " not found:");
                return null;
            }
            // Rewinds before reading, since the position of the stream the provider returns is not
            // assumed.
            file.Position = 0;
            var buf = new byte[file.Length];
            file.Read(buf, 0, (int)file.Length);
            return buf;
        }

        public object GetResource(string ResourceId)
        {
            var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            var file = fileProvider.ReadFile(ResourceName(ResourceId));
            if (file == null)
            {
                logger.LogWarning("Resource with ID " + ResourceId + " not found:");
                return null;
            }
            file.Position = 0;
            // Only meaningful for files holding BinaryFormatter data, such as those written by the
            // object overload of AddResource; raw bytes stored by the other overload generally are
            // not.
            return bf.Deserialize(file);
        }

        public void RemoveResource(string ResourceId)
        {
            fileProvider.DeleteFile(ResourceName(ResourceId));
        }

        public string ResourceName(string ResourceId)
        {
            // For id "42" the file name is the prefix constant followed by "42"; the id is not
            // validated or escaped.
            return CommonStatic.SurveyResourceFileNamePrefix + ResourceId;
        }

        public string ResourceFileLocation(string ResourceId)
        {
            return Path.Combine(StoragePath, ResourceName(ResourceId));
        }
    }
}
