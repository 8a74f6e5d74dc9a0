// Stand-in for the OpenConfig helper of OpenAC.Net.Sat's demo program: a key/value file
// (one "key=value" a line) that is loaded if present and written back by Save.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OpenAC.Net.Sat.Demo
{
    public class OpenConfig
    {
        private readonly string _arquivo;
        private readonly Dictionary<string, string> _valores = new Dictionary<string, string>();

        private OpenConfig(string arquivo)
        {
            _arquivo = arquivo;
        }

        public static OpenConfig CreateOrLoad(string arquivo)
        {
            var config = new OpenConfig(arquivo);
            if (File.Exists(arquivo))
                foreach (var linha in File.ReadAllLines(arquivo).Where(l => l.Contains("=")))
                    config._valores[linha.Substring(0, linha.IndexOf('='))] = linha.Substring(linha.IndexOf('=') + 1);
            return config;
        }

        public void Set(string chave, object valor)
        {
            _valores[chave] = valor?.ToString() ?? "";
        }

        public void Save()
        {
            File.WriteAllLines(_arquivo, _valores.Select(v => v.Key + "=" + v.Value));
        }
    }
}
