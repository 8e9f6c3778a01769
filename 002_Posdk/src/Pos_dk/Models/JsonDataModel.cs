/*
 * Carries a list of text lines, which may be null.
 */
using System.Collections.Generic;

namespace Pos_dk.Models
{
    public class JsonDataModel
    {
        public List<string> Lines { get; set; }
    }
}
