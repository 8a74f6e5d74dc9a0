/*
 * Two cancellable calls: one reports availability as DostepnoscDemo, the other returns a
 * WynikDemo.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.Ui.Presentation
{
    public interface IRejestracjaDemo
    {
        Task<DostepnoscDemo> CzyDostepneAsync(CancellationToken anulowanie);
        Task<WynikDemo> UruchomNaKoncieAsync(CancellationToken anulowanie);
    }
}
