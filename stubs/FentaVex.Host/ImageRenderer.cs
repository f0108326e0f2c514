// Part of the host, the stand-in for the phone: the part of the phone's image renderer the app
// relies on. Nothing is drawn; an image's source is read, and the app is told the image's size,
// or that it could not be loaded, as the phone head's renderer does.
using System.Runtime.CompilerServices;
using FentaVex.Core.Net;
using FentaVex.Mobile.Helpers;
using MetadataExtractor;
using Xamarin.Forms;

namespace FentaVex.Host;

internal static class ImageRenderer
{
    private static readonly ConditionalWeakTable<Image, object> Shown = new();
    private static readonly ConditionalWeakTable<Image, object> Drawn = new();

    /// <summary>
    /// Loads the image when it is first shown and whenever its source changes.
    /// </summary>
    public static void Show(Image image)
    {
        if (Shown.TryAdd(image, null))
        {
            image.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == Image.SourceProperty.PropertyName)
                {
                    Load(image);
                }
            };
            Load(image);
        }
    }

    /// <summary>
    /// True once the image's source was loaded: it covers what lies under it.
    /// </summary>
    public static bool IsDrawn(Image image) => Drawn.TryGetValue(image, out _);

    private static async void Load(Image image)
    {
        Drawn.Remove(image);
        var (url, read) = image.Source switch
        {
            UriImageSource uri => (uri.Uri.OriginalString, (Func<Task<byte[]>>)(() => HttpClientHelper.GetImageAsync(uri.Uri.OriginalString))),
            FileImageSource file => (file.File, () => File.ReadAllBytesAsync(file.File)),
            _ => (null, null)
        };
        if (url == null)
        {
            return;
        }
        Size size;
        try
        {
            size = SizeOf(await Task.Run(read));
        }
        catch (Exception)
        {
            ImageLoadHelper.Instance.RaiseLoadImageFail(url);
            return;
        }
        Drawn.AddOrUpdate(image, null);
        ImageSizeHelper.Instance.Register(url, size);
    }

    /// <summary>
    /// The image's own width and height, read from its header (PNG, JPEG, GIF, WebP, BMP).
    /// </summary>
    private static Size SizeOf(byte[] image)
    {
        var tags = ImageMetadataReader.ReadMetadata(new MemoryStream(image)).SelectMany(d => d.Tags.Select(t => (Directory: d, Tag: t))).ToList();
        int Read(string name) => tags.Where(x => x.Tag.Name == name).Select(x => x.Directory.GetInt32(x.Tag.Type)).First();
        return new Size(Read("Image Width"), Read("Image Height"));
    }
}
