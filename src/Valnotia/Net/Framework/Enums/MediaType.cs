/*
 * Kinds of media file: video, image, audio or document; Video is 0.
 */
namespace Valnotia.Net.Framework.Enums
{
    public enum MediaType
    {
        Video,
        Image,
        Audio,
        Document
    }
}
