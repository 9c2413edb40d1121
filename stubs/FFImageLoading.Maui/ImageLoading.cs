// Stand-in for FFImageLoading.Maui, with only the members the app calls: an image service that
// downloads pictures into a disk cache under the app's cache folder, and CachedImage, an image view
// that loads its source (a file, an app package file or a URL, from the cache when it is there)
// and reports the picture's real size, read with SkiaSharp.
using System.Security.Cryptography;
using System.Text;
using FFImageLoading.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using SkiaSharp;

namespace FFImageLoading
{
    public interface IImageService
    {
        /// <summary>The picture's bytes, from the disk cache or downloaded into it.</summary>
        Task<byte[]> GetAsync(string url);
    }

    public class ImageService : IImageService
    {
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

        public static ImageService Instance { get; } = new();

        public TaskParameter LoadUrl(string url) => new(url);

        /// <summary>Where a URL's picture lies in the cache.</summary>
        public static string CachePath(string url)
        {
            var name = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url)));
            return Path.Combine(FileSystem.CacheDirectory, "image_cache", name);
        }

        public async Task<byte[]> GetAsync(string url)
        {
            var file = CachePath(url);
            if (File.Exists(file))
                return await File.ReadAllBytesAsync(file);

            var bytes = await Http.GetByteArrayAsync(url);
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            await File.WriteAllBytesAsync(file, bytes);
            return bytes;
        }
    }

    public class TaskParameter
    {
        public TaskParameter(string url)
        {
            Url = url;
        }

        public string Url { get; }

        /// <summary>Downloads the picture into the cache without showing it.</summary>
        public Task DownloadOnlyAsync(IImageService service) => service.GetAsync(Url);
    }
}

namespace FFImageLoading.Maui
{
    public static class MauiAppBuilderExtensions
    {
        public static MauiAppBuilder UseFFImageLoading(this MauiAppBuilder builder)
        {
            builder.Services.AddSingleton<IImageService>(ImageService.Instance);
            return builder;
        }
    }

    public class ImageInformation
    {
        public int OriginalWidth { get; init; }
        public int OriginalHeight { get; init; }
    }

    public static class CachedImageEvents
    {
        public class SuccessEventArgs : EventArgs
        {
            public SuccessEventArgs(ImageInformation imageInformation)
            {
                ImageInformation = imageInformation;
            }

            public ImageInformation ImageInformation { get; }
        }
    }

    public class CachedImage : Image
    {
        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public CachedImage()
        {
            PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == SourceProperty.PropertyName)
                    ReloadImage();
            };
        }

        [System.ComponentModel.TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        /// <summary>The size of the picture last loaded; null while none has loaded.</summary>
        public ImageInformation Loaded { get; private set; }

        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;

        /// <summary>Loads the source again and reports it when it has loaded.</summary>
        public void ReloadImage()
        {
            var source = Source;
            if (source == null)
                return;
            Task.Run(async () =>
            {
                try
                {
                    var bytes = await ReadAsync(source);
                    using var codec = SKCodec.Create(new MemoryStream(bytes));
                    var information = new ImageInformation { OriginalWidth = codec.Info.Width, OriginalHeight = codec.Info.Height };
                    Dispatcher.Dispatch(() =>
                    {
                        if (Source != source)
                            return;
                        Loaded = information;
                        Success?.Invoke(this, new CachedImageEvents.SuccessEventArgs(information));
                    });
                }
                catch (Exception exception)
                {
                    System.Diagnostics.Trace.WriteLine(exception);
                }
            });
        }

        private static async Task<byte[]> ReadAsync(ImageSource source)
        {
            switch (source)
            {
                case UriImageSource uri:
                    return await ImageService.Instance.GetAsync(uri.Uri.AbsoluteUri);
                case FileImageSource file when Path.IsPathRooted(file.File):
                    return await File.ReadAllBytesAsync(file.File);
                case FileImageSource file:
                    await using (var stream = await FileSystem.OpenAppPackageFileAsync(file.File))
                    {
                        var bytes = new MemoryStream();
                        await stream.CopyToAsync(bytes);
                        return bytes.ToArray();
                    }
                default:
                    throw new NotSupportedException(source.GetType().Name);
            }
        }
    }
}
