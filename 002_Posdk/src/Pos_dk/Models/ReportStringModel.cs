/*
 * Holds ten numbered report slots, each with an output string, a size string, a title string and
 * an IsSum flag, and the same number runs through all four groups. Values are only stored and
 * returned. There is no validation, parsing, indexer or change notification, so code that walks
 * the slots must name each property, and any reader must fetch the current value itself. Some
 * setters compare before assigning and others assign directly; both styles leave the same value
 * stored.
 */
namespace Pos_dk.Models;

public class ReportStringModel
{
    /// <summary>
    /// Output values for slots 1 to 10; every string starts null until assigned.
    /// </summary>
    private string _Output1;
    private string _Output2;
    private string _Output3;
    private string _Output4;
    private string _Output5;
    private string _Output6;
    private string _Output7;
    private string _Output8;
    private string _Output9;
    private string _Output10;
    /// <summary>
    /// Sizes are kept as strings, so any numeric meaning is up to the code that reads them. Nothing
    /// here checks the text.
    /// </summary>
    private string _size1;
    private string _size2;
    private string _size3;
    private string _size4;
    private string _size5;
    private string _size6;
    private string _size7;
    private string _size8;
    private string _size9;
    private string _size10;
    /// <summary>
    /// Title text for each slot, null until set.
    /// </summary>
    private string _title1;
    private string _title2;
    private string _title3;
    private string _title4;
    private string _title5;
    private string _title6;
    private string _title7;
    private string _title8;
    private string _title9;
    private string _title10;
    /// <summary>
    /// The IsSum flags start false, so a slot reads false until a caller sets it to true.
    /// </summary>
    private bool _isSum1;
    private bool _isSum2;
    private bool _isSum3;
    private bool _isSum4;
    private bool _isSum5;
    private bool _isSum6;
    private bool _isSum7;
    private bool _isSum8;
    private bool _isSum9;
    private bool _isSum10;

    /// <summary>
    /// Plain pass-through: the getter returns _Output1 and the setter stores any value, null
    /// included.
    /// </summary>
    public string Output1
    {
        get
        {
            return _Output1;
        }
        set
        {
            _Output1 = value;
        }
    }

    /// <summary>
    /// Same pass-through as Output1; Output2 to Output4 also store without comparing.
    /// </summary>
    public string Output2
    {
        get
        {
            return _Output2;
        }
        set
        {
            _Output2 = value;
        }
    }

    public string Output3
    {
        get
        {
            return _Output3;
        }
        set
        {
            _Output3 = value;
        }
    }

    public string Output4
    {
        get
        {
            return _Output4;
        }
        set
        {
            _Output4 = value;
        }
    }

    /// <summary>
    /// From Output5 on, the setter compares first. Assigning an equal string leaves the field
    /// unchanged, which stores the same value a direct assignment would.
    /// </summary>
    public string Output5
    {
        get
        {
            return _Output5;
        }
        set
        {
            if ((_Output5 != value))
            {
                _Output5 = value;
            }
        }
    }

    /// <summary>
    /// Output6 to Output10 use the same compare-then-store setter as Output5.
    /// </summary>
    public string Output6
    {
        get
        {
            return _Output6;
        }
        set
        {
            if ((_Output6 != value))
            {
                _Output6 = value;
            }
        }
    }

    public string Output7
    {
        get
        {
            return _Output7;
        }
        set
        {
            if ((_Output7 != value))
            {
                _Output7 = value;
            }
        }
    }

    public string Output8
    {
        get
        {
            return _Output8;
        }
        set
        {
            if ((_Output8 != value))
            {
                _Output8 = value;
            }
        }
    }

    /// <summary>
    /// Like every output, Output9 defaults to null, so code that formats it has to handle null.
    /// </summary>
    public string Output9
    {
        get
        {
            return _Output9;
        }
        set
        {
            if ((_Output9 != value))
            {
                _Output9 = value;
            }
        }
    }

    /// <summary>
    /// Output10 closes the output group; there is no indexer, so code that loops over the slots
    /// must name each property.
    /// </summary>
    public string Output10
    {
        get
        {
            return _Output10;
        }
        set
        {
            if ((_Output10 != value))
            {
                _Output10 = value;
            }
        }
    }

    /// <summary>
    /// Property names in the size and title groups are lowercase, unlike the Output and IsSum
    /// groups. A case-sensitive lookup by name must use this exact spelling.
    /// </summary>
    public string size1
    {
        get
        {
            return _size1;
        }
        set
        {
            // String != compares by value, so setting "12" over "12" leaves the field as it is.
            if ((_size1 != value))
            {
                _size1 = value;
            }
        }
    }

    public string size2
    {
        get
        {
            return _size2;
        }
        set
        {
            if ((_size2 != value))
            {
                _size2 = value;
            }
        }
    }

    public string size3
    {
        get
        {
            return _size3;
        }
        set
        {
            if ((_size3 != value))
            {
                _size3 = value;
            }
        }
    }

    public string size4
    {
        get
        {
            return _size4;
        }
        set
        {
            if ((_size4 != value))
            {
                _size4 = value;
            }
        }
    }

    public string size5
    {
        get
        {
            return _size5;
        }
        set
        {
            if ((_size5 != value))
            {
                _size5 = value;
            }
        }
    }

    /// <summary>
    /// No trimming or length limit applies; a size such as " 20 " keeps its spaces.
    /// </summary>
    public string size6
    {
        get
        {
            return _size6;
        }
        set
        {
            if ((_size6 != value))
            {
                _size6 = value;
            }
        }
    }

    public string size7
    {
        get
        {
            return _size7;
        }
        set
        {
            if ((_size7 != value))
            {
                _size7 = value;
            }
        }
    }

    public string size8
    {
        get
        {
            return _size8;
        }
        set
        {
            if ((_size8 != value))
            {
                _size8 = value;
            }
        }
    }

    public string size9
    {
        get
        {
            return _size9;
        }
        set
        {
            if ((_size9 != value))
            {
                _size9 = value;
            }
        }
    }

    /// <summary>
    /// size10 ends the size group; like the others it accepts null or empty text without complaint.
    /// </summary>
    public string size10
    {
        get
        {
            return _size10;
        }
        set
        {
            if ((_size10 != value))
            {
                _size10 = value;
            }
        }
    }

    /// <summary>
    /// Titles follow the same compare-then-store rule as the sizes.
    /// </summary>
    public string title1
    {
        get
        {
            return _title1;
        }
        set
        {
            if ((_title1 != value))
            {
                _title1 = value;
            }
        }
    }

    /// <summary>
    /// title2 to title10 differ only in the field they store.
    /// </summary>
    public string title2
    {
        get
        {
            return _title2;
        }
        set
        {
            if ((_title2 != value))
            {
                _title2 = value;
            }
        }
    }

    public string title3
    {
        get
        {
            return _title3;
        }
        set
        {
            if ((_title3 != value))
            {
                _title3 = value;
            }
        }
    }

    public string title4
    {
        get
        {
            return _title4;
        }
        set
        {
            if ((_title4 != value))
            {
                _title4 = value;
            }
        }
    }

    public string title5
    {
        get
        {
            return _title5;
        }
        set
        {
            if ((_title5 != value))
            {
                _title5 = value;
            }
        }
    }

    public string title6
    {
        get
        {
            return _title6;
        }
        set
        {
            if ((_title6 != value))
            {
                _title6 = value;
            }
        }
    }

    /// <summary>
    /// Null, empty and whitespace titles are all stored exactly as given.
    /// </summary>
    public string title7
    {
        get
        {
            return _title7;
        }
        set
        {
            if ((_title7 != value))
            {
                _title7 = value;
            }
        }
    }

    public string title8
    {
        get
        {
            return _title8;
        }
        set
        {
            if ((_title8 != value))
            {
                _title8 = value;
            }
        }
    }

    public string title9
    {
        get
        {
            return _title9;
        }
        set
        {
            if ((_title9 != value))
            {
                _title9 = value;
            }
        }
    }

    public string title10
    {
        get
        {
            return _title10;
        }
        set
        {
            if ((_title10 != value))
            {
                _title10 = value;
            }
        }
    }

    /// <summary>
    /// IsSum1 to IsSum4 compare before storing; for a bool the result is the same as assigning
    /// directly.
    /// </summary>
    public bool IsSum1
    {
        get
        {
            return _isSum1;
        }
        set
        {
            if ((_isSum1 != value))
            {
                _isSum1 = value;
            }
        }
    }

    public bool IsSum2
    {
        get
        {
            return _isSum2;
        }
        set
        {
            if ((_isSum2 != value))
            {
                _isSum2 = value;
            }
        }
    }

    public bool IsSum3
    {
        get
        {
            return _isSum3;
        }
        set
        {
            if ((_isSum3 != value))
            {
                _isSum3 = value;
            }
        }
    }

    public bool IsSum4
    {
        get
        {
            return _isSum4;
        }
        set
        {
            if ((_isSum4 != value))
            {
                _isSum4 = value;
            }
        }
    }

    /// <summary>
    /// IsSum5 to IsSum7 assign without comparing, so every set writes the field.
    /// </summary>
    public bool IsSum5
    {
        get
        {
            return _isSum5;
        }
        set
        {
            _isSum5 = value;
        }
    }

    /// <summary>
    /// Direct store: setting true twice simply writes true again.
    /// </summary>
    public bool IsSum6
    {
        get
        {
            return _isSum6;
        }
        set
        {
            _isSum6 = value;
        }
    }

    public bool IsSum7
    {
        get
        {
            return _isSum7;
        }
        set
        {
            _isSum7 = value;
        }
    }

    /// <summary>
    /// IsSum8 to IsSum10 go back to compare-then-store.
    /// </summary>
    public bool IsSum8
    {
        get
        {
            return _isSum8;
        }
        set
        {
            if ((_isSum8 != value))
            {
                _isSum8 = value;
            }
        }
    }

    /// <summary>
    /// Any bool is valid and there is no third state, so an unset slot and a slot set to false look
    /// the same.
    /// </summary>
    public bool IsSum9
    {
        get
        {
            return _isSum9;
        }
        set
        {
            if ((_isSum9 != value))
            {
                _isSum9 = value;
            }
        }
    }

    /// <summary>
    /// Setting IsSum10 raises nothing; a reader sees the new flag only on its next get.
    /// </summary>
    public bool IsSum10
    {
        get
        {
            return _isSum10;
        }
        set
        {
            if ((_isSum10 != value))
            {
                _isSum10 = value;
            }
        }
    }
}
