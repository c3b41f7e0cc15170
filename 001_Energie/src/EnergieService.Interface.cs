using System.Net.Http;
using Energie.Extensions;
using xframe.Messages;

namespace Energie
{
    public interface IService
    {

    }
}
