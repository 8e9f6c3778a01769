/*
 * Serializable models for a table floor plan, nested as a layout file of named tabs, tabs of
 * tables, and tables of chairs and outline points. Each table has a name, a colour, a position and
 * a date. Chair and table ids start as a new Guid, so freshly created objects get distinct ids
 * unless loaded data overwrites them.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Pos_dk.View.HelperView.Table
{
    public class ChairDto
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class TableDto
    {
        public int HistoryHeaderId { get; set; }
        public List<ChairDto> Chairs { get; set; } = new List<ChairDto>();
        /// <summary>
        /// The default colour is the display name of the White entry in SupportedTableColors, so it
        /// is stored as a string rather than a brush.
        /// </summary>
        public string BackgroundColor { get; set; } = Helper.EnumExtensions.GetDisplayName(Enums.SupportedTableColors.White);
        public string Name { get; set; } = string.Empty;

        public Guid Id { get; set; } = Guid.NewGuid();

        public List<Point> OutlinePoints { get; set; } = new List<Point>();
        public double Left { get; set; }
        public double Top { get; set; }

        public DateTime Date { get; set; }


    }

    public class TabLayoutDto
    {
        public string Name { get; set; } = "";
        public List<TableDto> Tables { get; set; } = new List<TableDto>();
    }

    public class LayoutFileDto
    {
        public List<TabLayoutDto> Tabs { get; set; } = new List<TabLayoutDto>();
    }
}
