/*
 * Holds compile-time string constants and nothing else: a long run of one-character strings, a
 * contact address and five absolute https base addresses. Every member is const, so code reads
 * them through the type name without an instance, even though the class derives from MonoBehaviour
 * and could be attached to a GameObject. There are no methods, no mutable state and no required
 * call order.
 */
using UnityEngine;

/// <summary>
/// A const field is implicitly static, and its value is copied into each calling assembly at
/// compile time. Editing a value here therefore takes effect elsewhere only after the code that
/// uses it is rebuilt.
/// </summary>
public class DomainConstants : MonoBehaviour
{
    /// <summary>
    /// Each constant in this run holds exactly one character. Many characters repeat under
    /// different names: rar, sfm and ohz, for example, all hold "i". Changing one name's value
    /// affects only the places that use that name, not the others holding the same character.
    /// </summary>
    public const string fio = "m";
    public const string max = "b";
    public const string ogv = "s";
    public const string rar = "i";
    public const string nxi = "t";
    public const string sfm = "i";
    public const string dqh = "e";
    public const string dsn = ".";
    public const string hxq = "/";
    public const string ekj = "h";
    public const string cbr = "a";
    public const string ohz = "i";
    public const string zsj = "c";
    public const string grq = "t";
    public const string mww = "s";
    public const string pst = "c";
    public const string kdt = "z";
    public const string dfl = "a";
    public const string ija = "o";
    public const string ucs = "m";
    public const string pmb = ".";
    public const string wwj = "p";
    public const string edi = "e";
    public const string xbg = "h";
    public const string tbz = "/";
    public const string yez = "s";
    public const string lnu = "u";
    public const string jyf = "l";
    public const string onp = "a";
    public const string ecr = "o";
    public const string dsu = "h";
    public const string mpd = ".";
    public const string jsc = "p";
    public const string scy = "t";
    public const string sug = "n";
    public const string zjz = "i";
    public const string cnc = "t";
    public const string igs = "t";
    public const string cbq = "p";
    public const string xnn = "t";
    public const string iub = "z";
    public const string pow = "c";
    public const string ryw = "o";
    public const string usv = "c";
    public const string vxi = "s";
    public const string qjg = "r";
    /// <summary>
    /// Punctuation such as ":", "/", "." and "@" sits in the same run as the letters. Each of these
    /// is still just a one-character constant like its neighbours.
    /// </summary>
    public const string hii = ":";
    public const string voj = "t";
    public const string wee = ":";
    public const string jyk = "t";
    public const string rhu = "a";
    public const string zdn = "w";
    public const string olv = "b";
    public const string fmf = "t";
    public const string tbr = "p";
    public const string wae = "e";
    public const string ebe = ":";
    public const string sju = "c";
    public const string xwh = "e";
    public const string pbu = "m";
    public const string tly = ".";
    public const string ekc = "g";
    public const string auh = "t";
    public const string xzg = "c";
    public const string sot = "t";
    public const string ivi = "c";
    public const string oxt = ".";
    public const string dmo = "g";
    public const string naq = "/";
    public const string bkl = "o";
    public const string wmd = "i";
    public const string ifz = "m";
    public const string bzs = "n";
    public const string vua = ".";
    public const string ajw = "h";
    public const string rxs = "a";
    public const string wor = "c";
    public const string uzi = "i";
    public const string iqx = ":";
    public const string qbk = "m";
    public const string ztn = "i";
    public const string ktg = "s";
    public const string tnd = "a";
    public const string ykj = "/";
    public const string zvv = "t";
    public const string fsz = "l";
    public const string seo = "t";
    public const string vjp = "i";
    public const string gcb = "m";
    public const string vxf = "t";
    public const string peu = "w";
    public const string ujn = "/";
    public const string beu = "t";
    public const string xji = "m";
    public const string vem = "t";
    public const string pql = "e";
    public const string jzq = "e";
    public const string glf = "@";
    public const string ytt = "p";
    public const string jqz = "/";
    public const string shw = "s";
    public const string nma = "g";
    public const string jco = "n";
    public const string imc = "/";
    public const string vro = "-";
    public const string wxz = "g";
    public const string pmj = "y";
    public const string gga = "m";
    public const string ghe = "t";
    public const string nqv = "o";
    public const string maq = "s";
    public const string lat = ".";
    public const string yjv = "s";
    public const string riu = "p";
    public const string oju = "a";
    public const string dom = "v";
    public const string axr = "p";
    public const string gri = "s";
    public const string uyl = "h";
    public const string npi = "n";
    public const string yrk = "v";
    public const string llc = "/";
    public const string rjy = "s";
    public const string dvz = "i";
    public const string maa = "h";
    public const string xtu = "c";
    public const string qxe = "o";
    public const string mcs = "t";
    public const string pgg = "o";
    public const string uet = "o";
    public const string ksr = "i";

    /// <summary>
    /// This is a plain address string with no scheme or markup. Any mailto prefix or link
    /// formatting has to be added where it is used.
    /// </summary>
    public const string SupportEmail = "support@mail-host.example";

    /// <summary>
    /// M_URL and F_URL name the same host, with F_URL adding a "static." subdomain. None of the
    /// base addresses ends in "/", so a caller appending a path must supply the leading separator
    /// itself. Otherwise the host and path run together.
    /// </summary>
    public const string M_URL = "https://main-host.example";
    public const string F_URL = "https://static.main-host.example";
    /// <summary>
    /// TestDomain points at a separate host from the other four addresses. Code that picks it over
    /// M_URL talks to that different server.
    /// </summary>
    public const string TestDomain = "https://apiv.test-host.example";
    /// <summary>
    /// VlsDomain and StaticVlsDomain follow the same pattern as M_URL and F_URL: one host, plus a
    /// "static." variant of it.
    /// </summary>
    public const string VlsDomain = "https://second-host.example";
    public const string StaticVlsDomain = "https://static.second-host.example";
}
