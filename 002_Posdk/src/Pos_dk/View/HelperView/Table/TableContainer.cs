/*
 * Groups, on one Canvas, the visuals of a single floor-plan table: outline path, name and timer
 * text, four corner thumbs and a history badge. It also carries the table's Guid and history
 * header id, which link the visuals back to their data.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows;
using System;


namespace Pos_dk.View.HelperView.Table
{
    public sealed class TableContainer : Canvas
    {
        public Guid TableId { get; set; }

        public int HistoryHeaderId { get; set; }

        public Path TablePath { get; set; }

        public TextBlock NameText { get; set; }

        public Thumb TL { get; set; }
        public Thumb TR { get; set; }
        public Thumb BL { get; set; }
        public Thumb BR { get; set; }

        public TextBlock TimerText { get; set; }


        public Border HistoryBadge { get; set; }
        public bool HasHistory { get; set; } = false;

    }
}
