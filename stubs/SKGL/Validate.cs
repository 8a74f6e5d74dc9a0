// Stand-in for SKGL's serial-key validator (not served): only the members that
// 018_CybeviaLicense calls. It never validates a serial: IsValid is always false and the serial
// counts as expired.
namespace SKGL
{
    public class Validate
    {
        public string? secretPhase { get; set; }
        public string? Key { get; set; }

        public bool IsValid => false;
        public DateTime ExpireDate => DateTime.MinValue;
        public bool IsExpired => ExpireDate < DateTime.Today;
    }
}
