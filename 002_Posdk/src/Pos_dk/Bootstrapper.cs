using Caliburn.Micro;

namespace Pos_dk
{
    /// <summary>
    /// Caliburn.Micro start-up base of the program. CompType names the kind of shop the program runs in
    /// ("Grocery", "Restaurant"), which some handlers of the sale window check.
    /// </summary>
    public class Bootstrapper : BootstrapperBase
    {
        public static string CompType { get; set; }

        public Bootstrapper()
        {
            Initialize();
        }
    }
}
