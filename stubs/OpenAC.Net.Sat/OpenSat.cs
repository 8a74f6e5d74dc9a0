// Stand-in for OpenAC.Net.Sat's OpenSat, which drives a SAT fiscal device through its vendor DLL.
// There is no device: this class plays one in memory. A sale is accepted (6000) when it has items
// and its payments cover the item total; it then gets its key, number, issue time and QR
// signature. Only the last accepted sale can be cancelled, once (7000); anything else is refused.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace OpenAC.Net.Sat
{
    public class SatResposta
    {
        public int CodigoDeRetorno { get; set; }
        public string Mensagem { get; set; }
    }

    public class VendaSatResposta : SatResposta
    {
        public CFe Venda { get; set; }
    }

    public class CancelamentoSatResposta : SatResposta
    {
    }

    public class OpenSat
    {
        private static readonly object Trava = new object();
        /// <summary>
        /// Sale numbers are kept only in this static field, so they restart at 1 in each process,
        /// unlike a real SAT, which keeps its own count.
        /// </summary>
        private static int _numero;
        private static string _ultimaChave;

        private const int NumeroSerie = 900000001;

        public VendaSatResposta EnviarDadosVenda(CFe cfe)
        {
            var inf = cfe?.InfCFe;
            if (inf == null || inf.Det.Count == 0)
                return new VendaSatResposta { CodigoDeRetorno = 6010, Mensagem = "CF-e sem itens" };

            var total = inf.Det.Sum(d => Math.Round(d.QCom * d.VUnCom, 2));
            if (inf.Pagto.Sum(p => p.VMp) < total)
                return new VendaSatResposta { CodigoDeRetorno = 6010, Mensagem = "Pagamento menor que o total" };

            lock (Trava)
            {
                inf.Total.VCFe = total;
                inf.Ide.NCFe = ++_numero;
                inf.Ide.NSerieSAT = NumeroSerie;
                inf.Ide.DhEmissao = DateTime.Now;
                var digitos = new string((inf.Emit.CNPJ ?? "").Where(char.IsDigit).ToArray()).PadLeft(14, '0');
                var chave = "35" + inf.Ide.DhEmissao.ToString("yyMM") + digitos + "59" + inf.Ide.NSerieSAT.ToString("D9") + inf.Ide.NCFe.ToString("D6");
                chave = chave.PadRight(43, '0');
                inf.Id = "CFe" + chave + DigitoVerificador(chave);
                // The QR signature here is only a SHA-256 hash of the key and total, not the
                // signature a real SAT makes with its own certificate.
                using (var sha = SHA256.Create())
                    inf.Ide.AssinaturaQrcode = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(inf.Id + "|" + total)));
                _ultimaChave = inf.Id;
            }
            return new VendaSatResposta { CodigoDeRetorno = 6000, Mensagem = "Emitido com sucesso", Venda = cfe };
        }

        public CancelamentoSatResposta CancelarUltimaVenda(CFeCanc cancelamento)
        {
            lock (Trava)
            {
                if (cancelamento?.ChCanc == null || cancelamento.ChCanc != _ultimaChave)
                    return new CancelamentoSatResposta { CodigoDeRetorno = 7007, Mensagem = "Cupom nao e a ultima venda do equipamento" };
                _ultimaChave = null;
                return new CancelamentoSatResposta { CodigoDeRetorno = 7000, Mensagem = "Cupom cancelado" };
            }
        }

        public CancelamentoSatResposta CancelarUltimaVenda(CFe cfe)
        {
            return CancelarUltimaVenda(new CFeCanc(cfe));
        }

        private static int DigitoVerificador(string chave)
        {
            int soma = 0, peso = 2;
            for (var i = chave.Length - 1; i >= 0; i--)
            {
                soma += (chave[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            var resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }
    }
}
