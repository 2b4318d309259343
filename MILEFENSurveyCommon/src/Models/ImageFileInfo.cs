/*
 * Image file metadata held in public fields, which Newtonsoft serializes by default.
 */
using System;

namespace MILEFEN.Survey.Common.Models
{
    public class ImageFileInfo
    {
        public string Id;
        public string FileName;
        public string FullFileName;
        public string FilePath;
        public string PropertyName;
        public string Type;
        public string AssetId;
        public string AssetType;
        /// <summary>
        /// DateTime.MinValue until assigned.
        /// </summary>
        public DateTime CreateDate;
    }
}
