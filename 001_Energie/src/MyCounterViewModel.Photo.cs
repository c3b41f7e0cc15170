using System;
using System.IO;
using System.Threading.Tasks;
using Energie.Extensions;
using Xamarin.Forms;
using XLabs.Platform.Services.Media;

namespace Energie
{
    public partial class MyCounterViewModel
    {
        /// <summary>
        /// Takes a picture of the meter with the phone's camera. Without a camera, or when the
        /// picture is cancelled or fails, the page stays as it was.
        /// </summary>
        Task TakePhotoAsync()
        {
            var picker = DependencyService.Get<IMediaPicker>();
            if (picker == null || !picker.IsCameraAvailable)
            {
                return Task.CompletedTask;
            }
            return picker.TakePhotoAsync(new CameraMediaStorageOptions()).ContinueWith(t =>
            {
                if (t.Status != TaskStatus.RanToCompletion || t.Result == null)
                {
                    return;
                }
                using (var source = t.Result.Source)
                using (var bytes = new MemoryStream())
                {
                    source.CopyTo(bytes);
                    _PhotoBytes = bytes.ToArray();
                }
                _ImageCreationDate = DateTime.Now.FromLocalTimeToJavaTicks();
                Meter = ImageSource.FromStream(() => new MemoryStream(_PhotoBytes));
                PhotoAvailable = true;
            }, _scheduler);
        }
    }
}
