/*
 * Framework credentials extended by the supplier id used in service URLs.
 */
using xframe.ViewModel;

namespace Energie
{
    public class EnergieCredentials : xframe.ViewModel.Credentials, ICredentials
    {
        public long VersorgerId { get; set; }
    }
}
