using System.Threading.Tasks;

namespace FieldTech
{
    /// <summary>
    /// The platform's photo library. The chosen pictures' paths arrive later through the
    /// "ImagesSelected" message, not through the returned task.
    /// </summary>
    public interface IMediaService
    {
        Task OpenGallery();
    }
}
