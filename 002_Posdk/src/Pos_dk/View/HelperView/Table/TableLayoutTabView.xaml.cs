/*
 * Keeps a list of table records and draws each one onto ObjectsCanvas, over a background image, as
 * a container that holds the table's outline, name, timer, chairs, history badge and four corner
 * resize thumbs. The list is the data; every change of outline, name or chairs is written to the
 * record first, then RebuildTable swaps the old container for a new one, found again through the
 * dictionary keyed by table Id. Mouse handlers share a small set of fields: a press either starts
 * a dashed draw rectangle in draw mode or starts dragging a table, and the release ends both.
 * NameRegistry must be set before a table is drawn or renamed, since new names and the uniqueness
 * check come from it.
 */
using Pos_dk.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace Pos_dk.View.HelperView.Table
{
    /// <summary>
    /// One tab of the table layout: a background image and the tables drawn on top of it. In edit
    /// mode tables are drawn, moved, resized, renamed and given chairs; in read-only mode a click
    /// on a table raises TableClicked and a history badge raises TableRestoreRequested.
    /// </summary>
    public partial class TableLayoutTabView : UserControl
    {
        /// <summary>
        /// Lower bound for both the width and the height, used when a drawn rectangle becomes a
        /// table and when a resize is accepted.
        /// </summary>
        private const double MinTableSize = 40;
        /// <summary>
        /// Chair diameter, also used as the vertical step between chairs added from the toolbar.
        /// </summary>
        private const double ChairSize = 24;

        /// <summary>
        /// Fixed at construction: hides the resize thumbs and turns a press on a table into
        /// TableClicked instead of select, drag or rename.
        /// </summary>
        private readonly bool _isReadOnly;
        private bool _isDrawMode;
        /// <summary>
        /// Kept in insertion order, which AddChairFromToolbar relies on when no table has been
        /// selected.
        /// </summary>
        private readonly List<TableDto> _tables = new List<TableDto>();
        /// <summary>
        /// One container per table Id, replaced on every rebuild; the indexer lookups elsewhere
        /// expect the table to have gone through AddTable first.
        /// </summary>
        private readonly Dictionary<Guid, TableContainer> _containers = new Dictionary<Guid, TableContainer>();
        /// <summary>
        /// Set by an edit-mode press on a table and after a table is drawn; it is the target of
        /// AddChairFromToolbar.
        /// </summary>
        private TableDto _selectedTable;
        private bool _showHistoryBadges;

        /// <summary>
        /// _drawRectangle is non-null only from a draw-mode press until the release or
        /// ForceReleaseCapture, and MouseMove checks it before any drag.
        /// </summary>
        private Point _drawStart;
        private Rectangle _drawRectangle;

        /// <summary>
        /// The drag stores the pointer and table position at the press, so each move sets the
        /// position as start plus total pointer offset instead of adding up small steps.
        /// </summary>
        private TableDto _dragTable;
        private Point _dragStartMouse;
        private double _dragStartX;
        private double _dragStartY;

        public TableLayoutTabView(bool isReadOnly)
        {
            InitializeComponent();
            _isReadOnly = isReadOnly;
        }

        /// <summary>The designer that knows the table names of all tabs.</summary>
        public TableLayoutDesignerView NameRegistry { get; set; }

        /// <summary>
        /// Carries the table name and is raised only in read-only mode.
        /// </summary>
        public event EventHandler<string> TableClicked;
        /// <summary>
        /// The first item is filled with the name of the table whose badge was clicked, the second
        /// with the history id held by its container.
        /// </summary>
        public event EventHandler<(string tab, int id)> TableRestoreRequested;

        /// <summary>Header of the tab that holds this view.</summary>
        public string TabName => (Parent as TabItem)?.Header?.ToString() ?? string.Empty;

        public string SelectedTableName { get; set; } = string.Empty;

        /// <summary>
        /// Raw bytes of the current background, or null after clearing or after empty input.
        /// </summary>
        public byte[] BackgroundImageBytes { get; private set; }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by the caller alter this view's data
        /// without redrawing anything.
        /// </summary>
        public List<TableDto> GetTables()
        {
            return _tables;
        }

        public void LoadTablesFrom(List<TableDto> tables)
        {
            // Clears every child of the canvas before re-adding, so no container from the previous
            // set is left behind.
            ObjectsCanvas.Children.Clear();
            _tables.Clear();
            _containers.Clear();
            foreach (TableDto table in tables)
            {
                AddTable(table);
            }
        }

        #region Background

        public void SetBackgroundImage(string fileName)
        {
            // File.ReadAllBytes throws for a missing or unreadable file; an empty file clears the
            // background through the check below.
            SetBackgroundImageFromBytes(File.ReadAllBytes(fileName));
        }

        public void SetBackgroundImageFromBytes(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                ClearBackgroundImage();
                return;
            }

            BackgroundImageBytes = bytes;
            BackgroundImage.Source = new GlobalFunctions().GetBitmapImageFromByte(bytes);
        }

        public void ClearBackgroundImage()
        {
            BackgroundImageBytes = null;
            BackgroundImage.Source = null;
        }

        #endregion

        #region Table state set by the designer

        public void SetTableColor(string tableName, string colorHex)
        {
            TableDto table = FindTable(tableName);
            // Names are matched without regard to case; an unknown name or a blank colour leaves
            // everything unchanged.
            if (table == null || string.IsNullOrWhiteSpace(colorHex))
            {
                return;
            }

            table.BackgroundColor = colorHex;
            // White is passed to ColorHelper.ToBrush as the fallback brush.
            _containers[table.Id].TablePath.Fill = ColorHelper.ToBrush(colorHex, Brushes.White);
        }

        public void SetTableTimer(string tableName, DateTime? date)
        {
            TableDto table = FindTable(tableName);
            if (table == null)
            {
                return;
            }

            // Hours are not wrapped at 24: 26 h 5 min elapsed shows "26:05". A null date, or one
            // at or after now, blanks the text.
            TimeSpan elapsed = date.HasValue ? DateTime.Now - date.Value : TimeSpan.Zero;
            _containers[table.Id].TimerText.Text = date.HasValue && elapsed > TimeSpan.Zero
                ? $"{(int)elapsed.TotalHours}:{elapsed.Minutes:00}"
                : string.Empty;
        }

        public void SetTableHistory(string tableName, bool hasHistory, int historyHeaderId)
        {
            TableDto table = FindTable(tableName);
            if (table == null)
            {
                return;
            }

            // The id goes on the container, which the badge click reads, and on the record, from
            // which a rebuild copies it into the new container.
            TableContainer container = _containers[table.Id];
            container.HasHistory = hasHistory;
            container.HistoryHeaderId = historyHeaderId;
            table.HistoryHeaderId = historyHeaderId;
            UpdateHistoryBadge(container);
        }

        public void SetShowHistoryBadges(bool show)
        {
            _showHistoryBadges = show;
            foreach (TableContainer container in _containers.Values)
            {
                UpdateHistoryBadge(container);
            }
        }

        private void UpdateHistoryBadge(TableContainer container)
        {
            // The badge shows only when the table has history and badges are switched on for the
            // whole tab.
            container.HistoryBadge.Visibility = container.HasHistory && _showHistoryBadges
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        #endregion

        #region Toolbar

        public void SetModeDraw()
        {
            _isDrawMode = true;
            ObjectsCanvas.Cursor = Cursors.Cross;
        }

        public void SetModeSelectMove()
        {
            _isDrawMode = false;
            ObjectsCanvas.Cursor = null;
        }

        /// <summary>
        /// Adds a chair beside the table touched last (or the last table when none was touched).
        /// </summary>
        public void AddChairFromToolbar()
        {
            // Falls back to the last table in the list; with no tables nothing happens.
            TableDto table = _selectedTable ?? _tables.LastOrDefault();
            if (table == null)
            {
                return;
            }

            // Chairs stack 4 units right of the outline: with bounds from 0 to 100 and two chairs
            // already present, the new one is at X = 104, Y = 2 × 28 = 56.
            Rect bounds = GetBounds(table.OutlinePoints);
            table.Chairs.Add(new ChairDto
            {
                X = bounds.Right + 4,
                Y = bounds.Top + table.Chairs.Count * (ChairSize + 4)
            });
            RebuildTable(table);
        }

        public void ForceReleaseCapture()
        {
            // Drops every mouse and touch capture and the drag and draw state, so later moves are
            // ignored until a new press.
            ObjectsCanvas.ReleaseMouseCapture();
            foreach (UIElement child in ObjectsCanvas.Children)
            {
                child.ReleaseMouseCapture();
                child.ReleaseAllTouchCaptures();
            }
            _dragTable = null;
            RemoveDrawRectangle();
        }

        #endregion

        #region Building the tables

        private TableDto FindTable(string tableName)
        {
            return _tables.FirstOrDefault(x => string.Equals(x.Name, tableName, StringComparison.OrdinalIgnoreCase));
        }

        private void AddTable(TableDto table)
        {
            // Fewer than three points cannot enclose an area, so such a table gets a 100 by 100
            // square at the origin.
            if (table.OutlinePoints == null || table.OutlinePoints.Count < 3)
            {
                table.OutlinePoints = RectanglePoints(100, 100);
            }
            _tables.Add(table);
            RebuildTable(table);
        }

        private static List<Point> RectanglePoints(double width, double height)
        {
            return new List<Point> { new Point(0, 0), new Point(width, 0), new Point(width, height), new Point(0, height) };
        }

        private static Rect GetBounds(List<Point> points)
        {
            // Min and Max throw on an empty list; tables added through AddTable have at least
            // three points.
            double minX = points.Min(p => p.X);
            double minY = points.Min(p => p.Y);
            double maxX = points.Max(p => p.X);
            double maxY = points.Max(p => p.Y);
            return new Rect(minX, minY, Math.Max(0, maxX - minX), Math.Max(0, maxY - minY));
        }

        /// <summary>
        /// (Re)creates the visual of one table from its data.
        /// </summary>
        private void RebuildTable(TableDto table)
        {
            // Removing the old container first keeps one visual per table on the canvas.
            if (_containers.TryGetValue(table.Id, out TableContainer old))
            {
                ObjectsCanvas.Children.Remove(old);
            }

            // The outline is drawn in the container's own coordinates, which match these bounds
            // when the smallest point is at 0, as RectanglePoints and ResizeTable produce.
            Rect bounds = GetBounds(table.OutlinePoints);
            TableContainer container = new TableContainer
            {
                TableId = table.Id,
                HistoryHeaderId = table.HistoryHeaderId,
                Width = bounds.Width,
                Height = bounds.Height,
                Background = Brushes.Transparent
            };

            container.TablePath = new Path
            {
                Data = OutlineGeometry(table.OutlinePoints),
                Fill = ColorHelper.ToBrush(table.BackgroundColor, Brushes.White),
                Stroke = Brushes.DimGray,
                StrokeThickness = 2
            };
            container.Children.Add(container.TablePath);

            container.NameText = new TextBlock
            {
                Text = table.Name,
                Width = bounds.Width,
                TextAlignment = TextAlignment.Center,
                FontWeight = FontWeights.Bold,
                FontSize = 16,
                IsHitTestVisible = false
            };
            // Name and timer sit around the middle: for a height of 100 the name starts at 32 and
            // the timer at 52.
            Canvas.SetTop(container.NameText, Math.Max(0, bounds.Height / 2 - 18));
            container.Children.Add(container.NameText);

            container.TimerText = new TextBlock
            {
                Width = bounds.Width,
                TextAlignment = TextAlignment.Center,
                FontSize = 12,
                IsHitTestVisible = false
            };
            Canvas.SetTop(container.TimerText, Math.Max(0, bounds.Height / 2 + 2));
            container.Children.Add(container.TimerText);

            foreach (ChairDto chair in table.Chairs)
            {
                Ellipse seat = new Ellipse
                {
                    Width = ChairSize,
                    Height = ChairSize,
                    Fill = Brushes.SaddleBrown
                };
                Canvas.SetLeft(seat, chair.X);
                Canvas.SetTop(seat, chair.Y);
                container.Children.Add(seat);
            }

            TextBlock badgeText = new TextBlock { Text = "↺", FontSize = 16, Foreground = Brushes.White };
            container.HistoryBadge = new Border
            {
                Background = Brushes.SteelBlue,
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(5, 0, 5, 0),
                Child = badgeText,
                Visibility = Visibility.Collapsed,
                Cursor = Cursors.Hand
            };
            // Badge sits near the top right corner, 24 units in from the right edge, clamped at 0
            // for narrow tables.
            Canvas.SetLeft(container.HistoryBadge, Math.Max(0, bounds.Width - 24));
            Canvas.SetTop(container.HistoryBadge, 2);
            container.HistoryBadge.MouseLeftButtonDown += (s, e) =>
            {
                // Marking the press handled keeps the container's own press handler from also
                // selecting, dragging or raising TableClicked.
                e.Handled = true;
                // Reads the id from the container when clicked, so later SetTableHistory calls are
                // picked up.
                TableRestoreRequested?.Invoke(this, (table.Name, container.HistoryHeaderId));
            };
            container.Children.Add(container.HistoryBadge);

            // Each thumb is centred on its corner by the 6-unit offset in CreateResizeThumb.
            container.TL = CreateResizeThumb(table, "TL", 0, 0);
            container.TR = CreateResizeThumb(table, "TR", bounds.Width, 0);
            container.BL = CreateResizeThumb(table, "BL", 0, bounds.Height);
            container.BR = CreateResizeThumb(table, "BR", bounds.Width, bounds.Height);
            container.Children.Add(container.TL);
            container.Children.Add(container.TR);
            container.Children.Add(container.BL);
            container.Children.Add(container.BR);

            Canvas.SetLeft(container, table.Left);
            Canvas.SetTop(container, table.Top);
            // The handler captures the record itself, so it still applies after the table is
            // renamed.
            container.MouseLeftButtonDown += (s, e) => Table_MouseLeftButtonDown(table, e);

            _containers[table.Id] = container;
            ObjectsCanvas.Children.Add(container);
        }

        private static Geometry OutlineGeometry(List<Point> points)
        {
            // IsClosed draws the closing edge from the last point back to the first.
            PathFigure figure = new PathFigure { StartPoint = points[0], IsClosed = true };
            foreach (Point point in points.Skip(1))
            {
                figure.Segments.Add(new LineSegment(point, true));
            }
            return new PathGeometry(new[] { figure });
        }

        private Thumb CreateResizeThumb(TableDto table, string corner, double x, double y)
        {
            Thumb thumb = new Thumb
            {
                Width = 12,
                Height = 12,
                Background = Brushes.Gray,
                Visibility = _isReadOnly ? Visibility.Collapsed : Visibility.Visible,
                Cursor = corner == "TL" || corner == "BR" ? Cursors.SizeNWSE : Cursors.SizeNESW
            };
            // Offset by half the thumb size so the thumb is centred on the corner.
            Canvas.SetLeft(thumb, x - 6);
            Canvas.SetTop(thumb, y - 6);
            // During the drag only the size, position and outline change; the rebuild on
            // completion moves the thumbs, text, badge and chairs to the new bounds.
            thumb.DragDelta += (s, e) => ResizeTable(table, corner, e.HorizontalChange, e.VerticalChange);
            thumb.DragCompleted += (s, e) => RebuildTable(table);
            return thumb;
        }

        /// <summary>
        /// Scales the outline to the new size; the corner opposite the dragged one stays put.
        /// </summary>
        private void ResizeTable(TableDto table, string corner, double dx, double dy)
        {
            Rect bounds = GetBounds(table.OutlinePoints);
            // Dragging a left or top corner toward the origin enlarges the table, so the change is
            // subtracted there.
            double newWidth = corner == "TL" || corner == "BL" ? bounds.Width - dx : bounds.Width + dx;
            double newHeight = corner == "TL" || corner == "TR" ? bounds.Height - dy : bounds.Height + dy;
            // Rejects sizes under the minimum, and zero-sized bounds, which would divide by zero
            // below.
            if (newWidth < MinTableSize || newHeight < MinTableSize || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }

            double scaleX = newWidth / bounds.Width;
            double scaleY = newHeight / bounds.Height;
            // Points are shifted to start at 0 and scaled: bounds 100 wide with newWidth 120 give
            // scaleX 1.2, so X = 100 becomes 120.
            table.OutlinePoints = table.OutlinePoints
                .Select(p => new Point((p.X - bounds.Left) * scaleX, (p.Y - bounds.Top) * scaleY))
                .ToList();

            if (corner == "TL" || corner == "BL")
            {
                // Moving Left by the width change keeps the right edge still: Left 50, width 100
                // to 120 gives Left 30, right edge 150 in both cases.
                table.Left += bounds.Width - newWidth;
            }
            if (corner == "TL" || corner == "TR")
            {
                table.Top += bounds.Height - newHeight;
            }

            // Updates the existing container in place instead of rebuilding it on every drag step.
            TableContainer container = _containers[table.Id];
            container.Width = newWidth;
            container.Height = newHeight;
            Canvas.SetLeft(container, table.Left);
            Canvas.SetTop(container, table.Top);
            container.TablePath.Data = OutlineGeometry(table.OutlinePoints);
        }

        #endregion

        #region Mouse

        private void Table_MouseLeftButtonDown(TableDto table, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from bubbling to the canvas, where it could start
            // a draw rectangle over the table.
            e.Handled = true;
            if (_isReadOnly)
            {
                TableClicked?.Invoke(this, table.Name);
                return;
            }

            _selectedTable = table;
            // A double press opens the rename prompt without waiting for it, and starts no drag.
            if (e.ClickCount == 2)
            {
                _ = RenameTableAsync(table);
                return;
            }

            _dragTable = table;
            _dragStartMouse = e.GetPosition(ObjectsCanvas);
            _dragStartX = table.Left;
            _dragStartY = table.Top;
            // Capturing on the canvas keeps move and release events coming after the pointer
            // leaves the table.
            ObjectsCanvas.CaptureMouse();
        }

        private void ObjectsCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_isDrawMode)
            {
                return;
            }

            // The rectangle starts with no size; until the pointer moves its Width and Height stay
            // NaN.
            _drawStart = e.GetPosition(ObjectsCanvas);
            _drawRectangle = new Rectangle
            {
                Stroke = Brushes.DimGray,
                StrokeDashArray = new DoubleCollection { 4, 2 },
                StrokeThickness = 2
            };
            Canvas.SetLeft(_drawRectangle, _drawStart.X);
            Canvas.SetTop(_drawRectangle, _drawStart.Y);
            ObjectsCanvas.Children.Add(_drawRectangle);
            ObjectsCanvas.CaptureMouse();
        }

        private void ObjectsCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Point position = e.GetPosition(ObjectsCanvas);
            if (_drawRectangle != null)
            {
                // Uses the smaller corner and absolute sizes so dragging up or left works: start
                // (200,150), pointer (120,180) gives left 120, top 150, size 80 by 30.
                Canvas.SetLeft(_drawRectangle, Math.Min(position.X, _drawStart.X));
                Canvas.SetTop(_drawRectangle, Math.Min(position.Y, _drawStart.Y));
                _drawRectangle.Width = Math.Abs(position.X - _drawStart.X);
                _drawRectangle.Height = Math.Abs(position.Y - _drawStart.Y);
                return;
            }

            if (_dragTable == null)
            {
                return;
            }

            // Clamped at 0 so a table cannot be dragged past the left or top edge of the canvas.
            _dragTable.Left = Math.Max(0, _dragStartX + position.X - _dragStartMouse.X);
            _dragTable.Top = Math.Max(0, _dragStartY + position.Y - _dragStartMouse.Y);
            TableContainer container = _containers[_dragTable.Id];
            Canvas.SetLeft(container, _dragTable.Left);
            Canvas.SetTop(container, _dragTable.Top);
        }

        private void ObjectsCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Runs for every release, so it also ends a table drag begun in select mode.
            ObjectsCanvas.ReleaseMouseCapture();
            _dragTable = null;

            if (_drawRectangle == null)
            {
                return;
            }

            double left = Canvas.GetLeft(_drawRectangle);
            double top = Canvas.GetTop(_drawRectangle);
            double width = _drawRectangle.Width;
            double height = _drawRectangle.Height;
            RemoveDrawRectangle();

            // A press and release without movement leaves NaN sizes; that and any side under the
            // minimum discard the rectangle.
            if (double.IsNaN(width) || double.IsNaN(height) || width < MinTableSize || height < MinTableSize)
            {
                return;
            }

            TableDto table = new TableDto
            {
                Name = NameRegistry.GetNextGlobalTableName(),
                Left = left,
                Top = top,
                OutlinePoints = RectanglePoints(width, height)
            };
            AddTable(table);
            _selectedTable = table;
        }

        private void RemoveDrawRectangle()
        {
            if (_drawRectangle != null)
            {
                ObjectsCanvas.Children.Remove(_drawRectangle);
                _drawRectangle = null;
            }
        }

        #endregion

        #region Rename

        private async System.Threading.Tasks.Task RenameTableAsync(TableDto table)
        {
            string name = await LinqUpdates.DialogService.PromptAsync("Rename table", "New name", table.Name, "RootDialog");
            // A cancelled or blank answer keeps the old name.
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            name = name.Trim();
            // The registry gets the trimmed name together with this tab and the current name, and
            // decides whether the name may be used.
            if (!NameRegistry.IsTableNameAvailable(name, this, table.Name))
            {
                new MessageBoxCustom($"The name '{name}' is already used", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                return;
            }

            table.Name = name;
            // Rebuilding replaces the container so the new name is shown.
            RebuildTable(table);
        }

        #endregion
    }
}
