/*
 * Shows a document from local storage and first downloads it through DokumenteService when no
 * local file exists. Document must be set before Uri or LoadModel is used, since both read it
 * directly. LoadModel returns true at once for a file already on the device. Otherwise it
 * downloads and then returns whether the file exists, not the service's own result.
 */
using System;
using xframe;
using xframe.Model;
using xframe.ViewModel;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace Energie
{
    public class StandplanViewModel : PageViewModel
    {
        public StandplanViewModel() : base()
        {


        }

        public Document Document {get;set;}

        string _Uri;
        public string Uri
        {
            get
            {
                // The getter ignores any stored value and recomputes it from Document each time.
                // It gives an empty string while no local file exists.
                _Uri = this.Document.LocalFileExists ? this.Document.LocalFile : "";
                return _Uri;
            }
            set
            {
                _Uri = value;
                OnPropertyChanged("Uri");
            }
        }

        public async Task<bool> LoadModel()
        {
            IsLoading = true;
            if (this.Document.LocalFileExists == true)
            {
                IsLoading = false;
                return true;
            }

            var credentials = App.Credentials;
            using (var svc = new DokumenteService(credentials))
            {
                var success = await svc.Get(this.Document);
                // This set mainly raises PropertyChanged. Because the getter recomputes its value,
                // a failed download still reads back as an empty string.
                Uri = this.Document.LocalFile;

                IsLoading = false;
            }

            return Document.LocalFileExists;
        }

    }
}
