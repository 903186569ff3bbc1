using System.Linq;

namespace SyviNix
{
    /// <summary>
    /// ETABS's own spelling of a design code's name. A name is matched without regard to case, spaces
    /// and punctuation, so "aci318-19" and "ACI_318_19" both give "ACI 318-19"; a name not in the list
    /// passes unchanged, for ETABS to refuse.
    /// </summary>
    public static class EtabsCodes
    {
        private static readonly string[] SteelCodes = { "AISC 360-22", "AISC 360-16", "AISC 360-10", "Eurocode 3-2005", "CSA S16-19", "AS 4100-2020" };
        private static readonly string[] ConcreteCodes = { "ACI 318-19", "ACI 318-14", "ACI 318-11", "Eurocode 2-2004", "CSA A23.3-19", "AS 3600-2018" };

        public static string Steel(string code) => Match(code, SteelCodes);
        public static string Concrete(string code) => Match(code, ConcreteCodes);

        private static string Match(string code, string[] names)
        {
            var key = Squash(code);
            return names.FirstOrDefault(n => Squash(n) == key) ?? code;
        }

        private static string Squash(string text) => new string((text ?? "").Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());
    }
}
