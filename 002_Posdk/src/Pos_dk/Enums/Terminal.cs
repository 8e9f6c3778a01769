namespace Pos_dk.Enums
{
    /// <summary>
    /// Card terminals that DBConnection.SaveRecept tells apart by the company's TerminalId when it
    /// stores the card scheme of a sale. The code names no numbers for these four; they are kept
    /// clear of the terminal ids used elsewhere (1 to 5, SupportedExternalTerminals) and are to be
    /// checked against the Terminal table before such a terminal is set up.
    /// </summary>
    public enum Terminal
    {
        WorldLine = 6,
        Bambora = 7,
        Nets = 8,
        QPay = 9
    }
}
