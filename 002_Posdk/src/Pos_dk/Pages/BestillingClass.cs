namespace Pos_dk.Pages
{
    /// <summary>
    /// One row of an order list as the order queries return it: up to eight output columns, kept
    /// as text for printing and export.
    /// </summary>
    public class BestillingClass
    {
        public string Output1 { get; set; }
        public string Output2 { get; set; }
        public string Output3 { get; set; }
        public string Output4 { get; set; }
        public string Output5 { get; set; }
        public string Output6 { get; set; }
        public string Output7 { get; set; }
        public string Output8 { get; set; }
    }
}
