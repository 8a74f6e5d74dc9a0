/*
 * Wraps a task descriptor for list and tree views and turns its flags into display text: a risk
 * badge, a resource label, a reversibility label and a multi-line tooltip. It keeps no state of
 * its own beyond the descriptor and raises no notifications, so every value follows the descriptor
 * it was built with.
 */
using System;
using Priretia.MigrationAssistant.Core.Tasks;

namespace Priretia.MigrationAssistant.App.ViewModels
{
    /// <summary>
    /// Czynność w listach widoku. Niesie to, co lista ma o niej pokazać, już sklejone — ekran nie musi
    /// nic wiedzieć o deskryptorze.
    /// </summary>
    public sealed class ZadanieViewModel : ObservableObject
    {
        public ZadanieViewModel(TaskDescriptor deskryptor)
        {
            Deskryptor = deskryptor;
        }

        public TaskDescriptor Deskryptor { get; }

        public string Id => Deskryptor.Id;

        public string Nazwa => Deskryptor.Nazwa;

        public string Opis => Deskryptor.Opis;

        /// <summary>Kategoria › nazwa.</summary>
        public string Sciezka => Deskryptor.NazwaKategorii + " › " + Deskryptor.Nazwa;

        /// <summary>
        /// True for tasks that use SQL either for reading or for writing.
        /// </summary>
        public bool Sql => Deskryptor.UzywaSql || Deskryptor.UzywaZapisuSql;

        public bool Sfera => Deskryptor.UzywaSfery;

        public bool Odwracalne => Deskryptor.Odwracalne;

        /// <summary>
        /// Any risk value other than the three named levels shows as high risk.
        /// </summary>
        public string PlakietkaRyzyka => Deskryptor.Ryzyko switch
        {
            TaskRisk.BezZapisu => "Bez zapisu",
            TaskRisk.Niskie => "Ryzyko niskie",
            TaskRisk.Srednie => "Ryzyko średnie",
            _ => "Ryzyko wysokie"
        };

        public TaskRisk Ryzyko => Deskryptor.Ryzyko;

        public WplywNaMigracje Wplyw => Deskryptor.Wplyw;

        public bool JestBlokerem => Deskryptor.JestBlokerem;

        public string NazwaWplywu => Deskryptor.NazwaWplywu;

        /// <summary>To, co się dzieje, gdy czynność zostanie pominięta.</summary>
        public string SkutekPominiecia => Deskryptor.SkutekPominiecia;

        public string WplywTekst => Deskryptor.NazwaWplywu;

        public bool WplywWyrozniony => Deskryptor.JestBlokerem;

        /// <summary>
        /// Checked in order: non-writing tasks are report-only; writing with both Sfera and SQL
        /// write shows both; writing without Sfera shows SQL write even when UzywaZapisuSql is
        /// false; what remains is Sfera only.
        /// </summary>
        public string ZasobyTekst => !Deskryptor.Zapisuje ? "tylko raport"
            : Deskryptor.UzywaSfery && Deskryptor.UzywaZapisuSql ? "zapis SQL i Sferą"
            : !Deskryptor.UzywaSfery ? "zapis SQL"
            : "zapis Sferą";

        /// <summary>
        /// Only writing tasks can be irreversible; a non-writing task is described as not changing
        /// data, whatever Odwracalne says.
        /// </summary>
        public string OdwracalnoscTekst => !Deskryptor.Zapisuje ? "nie zmienia danych"
            : !Deskryptor.Odwracalne ? "NIEODWRACALNE"
            : "odwracalne";

        public bool Nieodwracalne => Deskryptor.Zapisuje && !Deskryptor.Odwracalne;

        public string WymogSferyTekst => "Czynność wymaga aktywnej Sfery dla Subiekta GT";

        public bool PokazSkutek => Deskryptor.JestBlokerem;

        public string PodpowiedzWDrzewie
        {
            get
            {
                // Example: a high-risk, writing, irreversible task using both Sfera and SQL write
                // gives the impact name, "Ryzyko wysokie", the Sfera note and NIEODWRACALNE,
                // because the Sfera note takes precedence over the SQL one; the name and skip
                // effect follow on their own lines.
                var s = Deskryptor.NazwaWplywu + " · " + PlakietkaRyzyka;
                if (Deskryptor.UzywaSfery)
                    s += " · wymaga Sfery (Subiekt GT)";
                else if (Deskryptor.UzywaZapisuSql)
                    s += " · zapis SQL";
                if (Deskryptor.Zapisuje && !Deskryptor.Odwracalne)
                    s += " · NIEODWRACALNE";
                return s + Environment.NewLine + Nazwa + Environment.NewLine + Deskryptor.SkutekPominiecia;
            }
        }

        public override string ToString() => Nazwa;
    }
}
