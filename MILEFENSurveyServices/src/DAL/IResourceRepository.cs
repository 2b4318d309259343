/*
 * Declares storage for resources keyed by a string id, readable as an object or raw bytes, with
 * add, remove, name and file-location lookups under a storage path.
 */
namespace MILEFEN.Survey.Services.DAL
{
    public interface IResourceRepository
    {
        string StoragePath { get; }
        object GetResource(string ResourceId);
        byte[] GetResourceAsBytes(string ResourceId);
        void AddResource(object Resource, string ResourceId);
        void AddResource(byte[] ResourceBytes, string ResourceId);
        void RemoveResource(string ResourceId);
        string ResourceName(string ResourceId);
        string ResourceFileLocation(string ResourceId);
    }
}
