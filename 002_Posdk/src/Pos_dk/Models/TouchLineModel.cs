/*
 * One touch button entry under a TouchHeaderId: name, VareId link, Queue order, image bytes, color
 * text and nullable flags.
 */
using System.Collections.Generic;

namespace Pos_dk.Models
{
    public class TouchLineModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// RemoveImage and Show are nullable, so null stays distinct from false and callers must
        /// decide how to read null.
        /// </summary>
        public bool? RemoveImage { get; set; }
        public int TouchHeaderId { get; set; }
        public byte[] Image { get; set; }
        public int VareId { get; set; }
        public bool? Show { get; set; }
        public int Queue { get; set; }
        public string Modelnr { get; set; }
        public string BackgroundColor{ get; set; }
        public string TextColor { get; set; }
    }
}
