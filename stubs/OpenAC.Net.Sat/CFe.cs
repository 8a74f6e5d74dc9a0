// Stand-in for the CF-e (electronic fiscal coupon) types of OpenAC.Net.Sat: only the fields the
// point of sale fills or prints.
using System;
using System.Collections.Generic;

namespace OpenAC.Net.Sat
{
    public enum ModeloSat { StdCall, Cdecl }

    public class CFe
    {
        public InfCFe InfCFe { get; set; } = new InfCFe();
    }

    public class InfCFe
    {
        public string Id { get; set; }
        public CFeIde Ide { get; set; } = new CFeIde();
        public CFeEmit Emit { get; set; } = new CFeEmit();
        public CFeDest Dest { get; set; } = new CFeDest();
        public List<CFeDet> Det { get; set; } = new List<CFeDet>();
        public CFeTotal Total { get; set; } = new CFeTotal();
        public List<CFeMp> Pagto { get; set; } = new List<CFeMp>();
        public string InfAdic { get; set; }
    }

    public class CFeIde
    {
        public int NCFe { get; set; }
        public int NSerieSAT { get; set; }
        public DateTime DhEmissao { get; set; }
        public string AssinaturaQrcode { get; set; }
    }

    public class CFeEmit
    {
        public string XNome { get; set; }
        public string CNPJ { get; set; }
        public string IE { get; set; }
        public CFeEnderEmit EnderEmit { get; set; } = new CFeEnderEmit();
    }

    public class CFeEnderEmit
    {
        public string XLgr { get; set; }
        public string Nro { get; set; }
    }

    public class CFeDest
    {
        public string CPF { get; set; }
    }

    public class CFeDet
    {
        public int NItem { get; set; }
        public string CProd { get; set; }
        public string XProd { get; set; }
        public string NCM { get; set; }
        public decimal QCom { get; set; }
        public decimal VUnCom { get; set; }
    }

    public class CFeTotal
    {
        public decimal VCFe { get; set; }
    }

    public class CFeMp
    {
        public string CMp { get; set; }
        public decimal VMp { get; set; }
    }

    /// <summary>A cancellation request for the coupon whose key is ChCanc.</summary>
    public class CFeCanc
    {
        public CFeCanc(CFe cfe)
        {
            ChCanc = cfe?.InfCFe?.Id;
        }

        public string ChCanc { get; }
    }
}
