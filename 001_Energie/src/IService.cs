/*
 * Empty interface; it declares no members.
 */
using System.Net.Http;
using Energie.Extensions;

namespace Energie
{
    public interface IService
    {

    }
}
