/*
 * Contracts for a cloneable flag, file storage with synchronous and asynchronous save plus read,
 * delete and exists checks keyed by file name, and a string-to-string resource lookup.
 */
using System.IO;
using System.Threading.Tasks;

namespace MILEFEN.Survey.Common.Interfaces
{
    /// <summary>
    /// This is a different type from System.ICloneable and declares only a flag, with no copy
    /// method.
    /// </summary>
    public interface ICloneable
    {
        bool IsCloneable { get; set; }
    }

    public interface IFileProvider
    {
        string StoragePath { get; }

        Task SaveFileAsync(Stream stream, string fileName);
        void SaveFile(Stream stream, string fileName);
        Stream ReadFile(string fileName);
        void DeleteFile(string fileName);
        bool FileExists(string fileName);
    }

    public interface ISurveyResourceManager
    {
        string GetResource(string value);
    }
}
