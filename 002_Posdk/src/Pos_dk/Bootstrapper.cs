using Caliburn.Micro;

namespace Pos_dk
{
    /// <summary>
    /// Caliburn.Micro base of BootAAA, which nothing starts (App.OnStartup opens Master). CompType names
    /// the kind of shop the program runs in ("Grocery", "Restaurant"), which a handler of the sale window checks.
    /// </summary>
    public class Bootstrapper : BootstrapperBase
    {
        public static string CompType { get; set; }
    }
}
