/*
 * Holds report cells: nine outputs of mixed type (string, DateTime?, int?, decimal?) plus eight
 * size and eight title strings, each backed by a private field. Every setter compares the new
 * value with the stored one and writes only when they differ. With no event or other side effect,
 * the visible result equals plain assignment, except where a type's equality ignores detail, such
 * as decimal scale or DateTime Kind. Nothing in the class ties title n to size n or to any output,
 * and all values start null.
 */
using System;

namespace Pos_dk.Models
{
    public class ReportModel
    {
        /// <summary>
        /// Backing fields are read and written only through the matching properties below; each
        /// starts null, since every one is a reference or nullable type.
        /// </summary>
        private string _Output1;

        private string _Output9;

        private string _Output2;

        private string _Output3;

        /// <summary>
        /// The only date backing field; null means no date has been assigned.
        /// </summary>
        private DateTime? _Output4;

        private int? _Output5;

        private decimal? _Output6;

        private string _Output7;

        private decimal? _Output8;

        /// <summary>
        /// size1 to size8 hold text only; this class does no parsing or range checking of them.
        /// </summary>
        private string _size1;

        private string _size2;

        private string _size3;

        private string _size4;

        private string _size5;

        private string _size6;

        private string _size7;

        private string _size8;

        /// <summary>
        /// title1 to title8 are plain strings with no length or content check.
        /// </summary>
        private string _title1;

        private string _title2;

        private string _title3;

        private string _title4;

        private string _title5;

        private string _title6;

        private string _title7;

        private string _title8;

        /// <summary>
        /// String != compares content ordinally and case-sensitively, so "Total" assigned over
        /// "total" is written, while an equal string built elsewhere leaves the existing instance
        /// in place.
        /// </summary>
        public string Output1
        {
            get
            {
                return this._Output1;
            }
            set
            {
                if ((this._Output1 != value))
                {
                    this._Output1 = value;
                }
            }
        }

        /// <summary>
        /// Works exactly like Output1; declaring it second has no effect on how it is stored.
        /// </summary>
        public string Output9
        {
            get
            {
                return this._Output9;
            }
            set
            {
                if ((this._Output9 != value))
                {
                    this._Output9 = value;
                }
            }
        }

        public string Output2
        {
            get
            {
                return this._Output2;
            }
            set
            {
                if ((this._Output2 != value))
                {
                    this._Output2 = value;
                }
            }
        }

        public string Output3
        {
            get
            {
                return this._Output3;
            }
            set
            {
                if ((this._Output3 != value))
                {
                    this._Output3 = value;
                }
            }
        }

        /// <summary>
        /// After the null checks, DateTime? equality compares only ticks, so a value with the same
        /// ticks but a different Kind (Utc against Local) counts as equal and the old Kind is kept.
        /// </summary>
        public DateTime? Output4
        {
            get
            {
                return this._Output4;
            }
            set
            {
                if ((this._Output4 != value))
                {
                    this._Output4 = value;
                }
            }
        }

        /// <summary>
        /// Lifted != treats null and 0 as different: with null stored, assigning 0 gives null != 0
        /// as true and writes 0, while assigning null over null skips the write.
        /// </summary>
        public int? Output5
        {
            get
            {
                return this._Output5;
            }
            set
            {
                if ((this._Output5 != value))
                {
                    this._Output5 = value;
                }
            }
        }

        /// <summary>
        /// Decimal equality ignores scale: with 1.0m stored, assigning 1.00m compares equal and
        /// 1.0m is kept, so ToString still yields "1.0", not "1.00".
        /// </summary>
        public decimal? Output6
        {
            get
            {
                return this._Output6;
            }
            set
            {
                if ((this._Output6 != value))
                {
                    this._Output6 = value;
                }
            }
        }

        /// <summary>
        /// Same string rule as Output1; null and "" differ, so assigning "" over null stores "".
        /// </summary>
        public string Output7
        {
            get
            {
                return this._Output7;
            }
            set
            {
                if ((this._Output7 != value))
                {
                    this._Output7 = value;
                }
            }
        }

        /// <summary>
        /// Same scale rule as Output6: with 5m stored, assigning 5.000m keeps 5m.
        /// </summary>
        public decimal? Output8
        {
            get
            {
                return this._Output8;
            }
            set
            {
                if ((this._Output8 != value))
                {
                    this._Output8 = value;
                }
            }
        }

        /// <summary>
        /// Follows the string comparison rule; assigning null clears a stored value, because null
        /// != "x" is true.
        /// </summary>
        public string size1
        {
            get
            {
                return this._size1;
            }
            set
            {
                if ((this._size1 != value))
                {
                    this._size1 = value;
                }
            }
        }

        public string size2
        {
            get
            {
                return this._size2;
            }
            set
            {
                if ((this._size2 != value))
                {
                    this._size2 = value;
                }
            }
        }

        public string size3
        {
            get
            {
                return this._size3;
            }
            set
            {
                if ((this._size3 != value))
                {
                    this._size3 = value;
                }
            }
        }

        public string size4
        {
            get
            {
                return this._size4;
            }
            set
            {
                if ((this._size4 != value))
                {
                    this._size4 = value;
                }
            }
        }

        public string size5
        {
            get
            {
                return this._size5;
            }
            set
            {
                if ((this._size5 != value))
                {
                    this._size5 = value;
                }
            }
        }

        public string size6
        {
            get
            {
                return this._size6;
            }
            set
            {
                if ((this._size6 != value))
                {
                    this._size6 = value;
                }
            }
        }

        public string size7
        {
            get
            {
                return this._size7;
            }
            set
            {
                if ((this._size7 != value))
                {
                    this._size7 = value;
                }
            }
        }

        public string size8
        {
            get
            {
                return this._size8;
            }
            set
            {
                if ((this._size8 != value))
                {
                    this._size8 = value;
                }
            }
        }

        public string title1
        {
            get
            {
                return this._title1;
            }
            set
            {
                if ((this._title1 != value))
                {
                    this._title1 = value;
                }
            }
        }

        public string title2
        {
            get
            {
                return this._title2;
            }
            set
            {
                if ((this._title2 != value))
                {
                    this._title2 = value;
                }
            }
        }

        public string title3
        {
            get
            {
                return this._title3;
            }
            set
            {
                if ((this._title3 != value))
                {
                    this._title3 = value;
                }
            }
        }

        public string title4
        {
            get
            {
                return this._title4;
            }
            set
            {
                if ((this._title4 != value))
                {
                    this._title4 = value;
                }
            }
        }

        public string title5
        {
            get
            {
                return this._title5;
            }
            set
            {
                if ((this._title5 != value))
                {
                    this._title5 = value;
                }
            }
        }

        public string title6
        {
            get
            {
                return this._title6;
            }
            set
            {
                if ((this._title6 != value))
                {
                    this._title6 = value;
                }
            }
        }

        public string title7
        {
            get
            {
                return this._title7;
            }
            set
            {
                if ((this._title7 != value))
                {
                    this._title7 = value;
                }
            }
        }

        /// <summary>
        /// Last of the title strings; like the others it is independent of every size and output
        /// value.
        /// </summary>
        public string title8
        {
            get
            {
                return this._title8;
            }
            set
            {
                if ((this._title8 != value))
                {
                    this._title8 = value;
                }
            }
        }
    }
}
