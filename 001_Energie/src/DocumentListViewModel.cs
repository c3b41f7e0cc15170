/*
 * Fetches the signed-in user's documents from AnschlussnutzerService and exposes them as a
 * bindable collection. LoadModel turns IsRefreshing on for the call and returns true only when the
 * service returns a non-null list. When the service returns null, the previous Documents value is
 * kept.
 */
using System;
using xframe.ViewModel;
using Xamarin.Forms;
using xframe;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Energie.Model;

namespace Energie
{
    public class DocumentListViewModel : ViewModelBase, IViewModel
    {
        public DocumentListViewModel() : base()
        {
            
        }
            
        public async Task<bool> LoadModel()
        {
            this.IsRefreshing = true;

            var credentials = App.Credentials;
            using (var svc = new AnschlussnutzerService(credentials))
            {
                var dokumente = await svc.Dokumente(credentials.UserAccount);
                if (dokumente != null)
                {
                    // Replacing the whole collection raises a single Documents change notification
                    // instead of one event per added item.
                    Documents = new ObservableCollection<DokumentDto>(dokumente);

                    this.IsRefreshing = false;

                    return true;
                }
            }

            // Reached only when the service returned null.
            this.IsRefreshing = false;

            return false;
        }

        public bool LoadModelAsync()
        {
            throw new NotImplementedException();
        }

        ObservableCollection<DokumentDto> _Documents;
        public ObservableCollection<DokumentDto> Documents
        {
            get
            {
                return _Documents;
            }
            set
            {
                _Documents = value;
                OnPropertyChanged("Documents");
            }
        }
    }
}
