/*
 * Draws a decorative backdrop of outlined icons scattered on a staggered grid, and gives each icon
 * a random shape, size, offset and tilt. The dependency property callbacks only set dirty flags.
 * OnRender acts on those flags: it first rebuilds the frozen pen brush and clears the pen cache,
 * then regenerates placements from the current size, icon set and seed. Each placement holds a
 * frozen transform, an index into the lazily loaded geometry list and a size multiplier. Drawing a
 * frame therefore means pushing each transform and stroking the indexed geometry with a pen looked
 * up by that multiplier.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace NeatView.Controls
{
    public class FolderBackground : FrameworkElement
    {
        /// <summary>
        /// Selects the key table that geometries are loaded from, defaulting to the file-manager
        /// set. A change drops the loaded geometries and also flags placements, because placement
        /// indexes point into that list.
        /// </summary>
        public static readonly DependencyProperty IconSetProperty =
            DependencyProperty.Register(
                nameof(IconSet),
                typeof(FolderBackgroundIconSet),
                typeof(FolderBackground),
                new FrameworkPropertyMetadata(
                    FolderBackgroundIconSet.FileManager,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnIconSetChanged));

        /// <summary>
        /// When this is left null, BuildPenBrush falls back to the FolderBackgroundIconBrush
        /// resource; if neither is available, nothing is drawn.
        /// </summary>
        public static readonly DependencyProperty IconBrushProperty =
            DependencyProperty.Register(
                nameof(IconBrush),
                typeof(Brush),
                typeof(FolderBackground),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnPenDirty));

        /// <summary>
        /// Target length of an icon's longer bounds side before size variation. It also sets the
        /// grid spacing and how far the grid overhangs each edge.
        /// </summary>
        public static readonly DependencyProperty IconSizeProperty =
            DependencyProperty.Register(
                nameof(IconSize),
                typeof(double),
                typeof(FolderBackground),
                new FrameworkPropertyMetadata(
                    56.0,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnLayoutDirty));

        /// <summary>
        /// Intended on-screen stroke width; GetPen divides it by each icon's size multiplier before
        /// building the pen.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register(
                nameof(StrokeThickness),
                typeof(double),
                typeof(FolderBackground),
                new FrameworkPropertyMetadata(
                    1.5,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnPenDirty));

        /// <summary>
        /// Spread of the random size multiplier, which runs from 1 - v/2 up to 1 + v/2; with the
        /// default 0.5 that is 0.75 to 1.25.
        /// </summary>
        public static readonly DependencyProperty SizeVariationProperty =
            DependencyProperty.Register(
                nameof(SizeVariation),
                typeof(double),
                typeof(FolderBackground),
                new FrameworkPropertyMetadata(
                    0.5,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnLayoutDirty));

        /// <summary>
        /// A negative value, including the default -1, makes RebuildPlacements use the per-instance
        /// _seed instead of this value.
        /// </summary>
        public static readonly DependencyProperty SeedProperty =
            DependencyProperty.Register(
                nameof(Seed),
                typeof(int),
                typeof(FolderBackground),
                new FrameworkPropertyMetadata(
                    -1,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnLayoutDirty));

        private static readonly string[] FileManagerIconResourceKeys =
        {
            "BgIcon_FM_Folder", "BgIcon_FM_FolderOpen", "BgIcon_FM_FolderSymlink",
            "BgIcon_FM_File", "BgIcon_FM_FileText", "BgIcon_FM_FileZip", "BgIcon_FM_Archive",
            "BgIcon_FM_Image", "BgIcon_FM_Music", "BgIcon_FM_Video", "BgIcon_FM_Camera",
            "BgIcon_FM_Cloud", "BgIcon_FM_CloudUpload", "BgIcon_FM_CloudDownload",
            "BgIcon_FM_Server", "BgIcon_FM_Globe", "BgIcon_FM_Wifi", "BgIcon_FM_Signal",
            "BgIcon_FM_Database", "BgIcon_FM_Lock", "BgIcon_FM_Plug", "BgIcon_FM_Terminal",
            "BgIcon_FM_Download", "BgIcon_FM_Upload", "BgIcon_FM_Transfer", "BgIcon_FM_Refresh",
            "BgIcon_FM_Share", "BgIcon_FM_Link", "BgIcon_FM_Search", "BgIcon_FM_Star",
            "BgIcon_FM_Clock", "BgIcon_FM_HardDrive", "BgIcon_FM_Edit", "BgIcon_FM_Trash",
            "BgIcon_FM_Copy", "BgIcon_FM_Bookmark", "BgIcon_FM_Filter", "BgIcon_FM_Rocket",
        };

        private static readonly string[] RssReaderIconResourceKeys =
        {
            "BgIcon_RSS_Feed", "BgIcon_RSS_Newspaper", "BgIcon_RSS_Bookmark", "BgIcon_RSS_Bell", "BgIcon_RSS_Star",
            "BgIcon_RSS_Search", "BgIcon_RSS_Clock", "BgIcon_RSS_Heart", "BgIcon_RSS_Share", "BgIcon_RSS_Tag",
            "BgIcon_RSS_Comment", "BgIcon_RSS_Link", "BgIcon_RSS_Eye", "BgIcon_RSS_Refresh", "BgIcon_RSS_List",
            "BgIcon_RSS_Globe", "BgIcon_RSS_Sports", "BgIcon_RSS_Tech", "BgIcon_RSS_AI", "BgIcon_RSS_Health",
            "BgIcon_RSS_Finance", "BgIcon_RSS_Arts", "BgIcon_RSS_Nature", "BgIcon_RSS_Science", "BgIcon_RSS_Society",
            "BgIcon_RSS_Crypto", "BgIcon_RSS_Computers", "BgIcon_RSS_Software", "BgIcon_RSS_Auto", "BgIcon_RSS_Travel",
            "BgIcon_RSS_Food", "BgIcon_RSS_Entertainment", "BgIcon_RSS_Education", "BgIcon_RSS_Photography",
            "BgIcon_RSS_Music", "BgIcon_RSS_Gaming", "BgIcon_RSS_Lifestyle", "BgIcon_RSS_Career", "BgIcon_RSS_Weather",
            "BgIcon_RSS_Security", "BgIcon_RSS_Legal", "BgIcon_RSS_Medicine", "BgIcon_RSS_Astronomy", "BgIcon_RSS_Markets",
            "BgIcon_RSS_Research", "BgIcon_RSS_Local", "BgIcon_RSS_Fashion", "BgIcon_RSS_Photo", "BgIcon_RSS_Trending",
            "BgIcon_RSS_Podcast", "BgIcon_RSS_Video", "BgIcon_RSS_Books", "BgIcon_RSS_Robotics", "BgIcon_RSS_Fitness",
            "BgIcon_RSS_Energy", "BgIcon_RSS_Audio", "BgIcon_RSS_Physics", "BgIcon_RSS_Data", "BgIcon_RSS_Garden",
            "BgIcon_RSS_Internet", "BgIcon_RSS_Geopolitics", "BgIcon_RSS_Running", "BgIcon_RSS_Cooking", "BgIcon_RSS_Innovation",
            "BgIcon_RSS_EV", "BgIcon_RSS_Maritime", "BgIcon_RSS_Media", "BgIcon_RSS_Animals", "BgIcon_RSS_Outdoors",
            "BgIcon_RSS_SciFi", "BgIcon_RSS_Biotech", "BgIcon_RSS_Aerospace",
            "BgIcon_RSS_Mail", "BgIcon_RSS_Megaphone", "BgIcon_RSS_Idea", "BgIcon_RSS_Flag", "BgIcon_RSS_Map",
            "BgIcon_RSS_Chat", "BgIcon_RSS_Crown", "BgIcon_RSS_Broadcast", "BgIcon_RSS_Blog", "BgIcon_RSS_Reviews",
            "BgIcon_RSS_Explore", "BgIcon_RSS_Sun", "BgIcon_RSS_Wand", "BgIcon_RSS_Cycling", "BgIcon_RSS_Architecture",
            "BgIcon_RSS_Puzzle", "BgIcon_RSS_Anchor", "BgIcon_RSS_Signal",
        };

        private static readonly string[] TradingIconResourceKeys =
        {
            "BgIcon_TR_Candlestick", "BgIcon_TR_TrendUp", "BgIcon_TR_TrendDown", "BgIcon_TR_BarChart", "BgIcon_TR_AreaChart",
            "BgIcon_TR_Volume", "BgIcon_TR_DepthChart", "BgIcon_TR_MovingAvg", "BgIcon_TR_BollingerBands", "BgIcon_TR_RSI",
            "BgIcon_TR_MACD", "BgIcon_TR_PivotPoint", "BgIcon_TR_Fibonacci", "BgIcon_TR_SupportResistance", "BgIcon_TR_Histogram",
            "BgIcon_TR_ChartLine", "BgIcon_TR_Pulse", "BgIcon_TR_ChartDots", "BgIcon_TR_Bitcoin", "BgIcon_TR_Ethereum",
            "BgIcon_TR_Litecoin", "BgIcon_TR_USDT", "BgIcon_TR_BNB", "BgIcon_TR_Solana", "BgIcon_TR_XRP", "BgIcon_TR_ADA",
            "BgIcon_TR_DOGE", "BgIcon_TR_AltCoin", "BgIcon_TR_Stablecoin", "BgIcon_TR_Token", "BgIcon_TR_Blockchain",
            "BgIcon_TR_Heatmap", "BgIcon_TR_Screener", "BgIcon_TR_Ranking", "BgIcon_TR_Percent", "BgIcon_TR_Bull",
            "BgIcon_TR_Bear", "BgIcon_TR_OrderBook", "BgIcon_TR_Swap", "BgIcon_TR_Timeframe", "BgIcon_TR_PriceAlert",
            "BgIcon_TR_PnL", "BgIcon_TR_RiskReward", "BgIcon_TR_Correlation", "BgIcon_TR_Dollar", "BgIcon_TR_Scale",
            "BgIcon_TR_Lightning", "BgIcon_TR_ChartPie", "BgIcon_TR_Graph", "BgIcon_TR_TrendUp2", "BgIcon_TR_TrendDown2",
            "BgIcon_TR_ChartBubble", "BgIcon_TR_Timeline", "BgIcon_TR_WaveArrow",
        };

        private static readonly string[] MissingImageIconResourceKeys =
        {
            "BgIcon_MI_Image", "BgIcon_MI_Camera",
        };

        private static readonly string[] MonitoringIconResourceKeys =
        {
            "BgIcon_MN_Globe", "BgIcon_MN_Server", "BgIcon_MN_ServerStack", "BgIcon_MN_Cloud", "BgIcon_MN_Wifi",
            "BgIcon_MN_WifiOff", "BgIcon_MN_Signal", "BgIcon_MN_Plug", "BgIcon_MN_PlugOff", "BgIcon_MN_World",
            "BgIcon_MN_Satellite", "BgIcon_MN_Antenna", "BgIcon_MN_Heartbeat", "BgIcon_MN_Pulse", "BgIcon_MN_Activity",
            "BgIcon_MN_Bell", "BgIcon_MN_BellAlert", "BgIcon_MN_Shield", "BgIcon_MN_ShieldCheck", "BgIcon_MN_AlertTriangle",
            "BgIcon_MN_Check", "BgIcon_MN_X", "BgIcon_MN_Clock", "BgIcon_MN_History", "BgIcon_MN_Eye", "BgIcon_MN_Radar",
            "BgIcon_MN_Gauge", "BgIcon_MN_ChartLine", "BgIcon_MN_Bug", "BgIcon_MN_Lock", "BgIcon_MN_Refresh", "BgIcon_MN_Webhook",
        };

        private static readonly string[] SecureNotesIconResourceKeys =
        {
            "BgIcon_SN_Lock", "BgIcon_SN_Unlock", "BgIcon_SN_Shield", "BgIcon_SN_ShieldLock", "BgIcon_SN_ShieldCheck",
            "BgIcon_SN_Key", "BgIcon_SN_Scan", "BgIcon_SN_EyeOff", "BgIcon_SN_Spy", "BgIcon_SN_Keyhole", "BgIcon_SN_Safe",
            "BgIcon_SN_Binary", "BgIcon_SN_Password", "BgIcon_SN_LockSquare", "BgIcon_SN_LockAccess", "BgIcon_SN_Ghost", "BgIcon_SN_WifiOff",
            "BgIcon_SN_Fingerprint", "BgIcon_SN_FaceId", "BgIcon_SN_Auth2fa", "BgIcon_SN_LockBolt", "BgIcon_SN_LockCode", "BgIcon_SN_LockPassword",
            "BgIcon_SN_ShieldHalf", "BgIcon_SN_ShieldKeyhole", "BgIcon_SN_FileShredder", "BgIcon_SN_FileCertificate", "BgIcon_SN_SquareKey",
            "BgIcon_SN_UserShield", "BgIcon_SN_Brain", "BgIcon_SN_Radar", "BgIcon_SN_TextRecognition", "BgIcon_SN_Writing", "BgIcon_SN_Note",
            "BgIcon_SN_Notebook", "BgIcon_SN_Pencil", "BgIcon_SN_Pen", "BgIcon_SN_Clipboard", "BgIcon_SN_FileText", "BgIcon_SN_Notes",
            "BgIcon_SN_Eraser", "BgIcon_SN_Book", "BgIcon_SN_CodeBlock", "BgIcon_SN_Link", "BgIcon_SN_Highlight", "BgIcon_SN_Moon",
            "BgIcon_SN_Sun", "BgIcon_SN_Contrast", "BgIcon_SN_Layers", "BgIcon_SN_Search", "BgIcon_SN_Tag", "BgIcon_SN_Pin", "BgIcon_SN_Clock",
            "BgIcon_SN_Calendar", "BgIcon_SN_Check", "BgIcon_SN_Checkbox", "BgIcon_SN_Hash", "BgIcon_SN_Paperclip", "BgIcon_SN_Archive",
            "BgIcon_SN_Trash", "BgIcon_SN_Copy", "BgIcon_SN_Save", "BgIcon_SN_FolderLock", "BgIcon_SN_Infinity", "BgIcon_SN_Heart", "BgIcon_SN_Flame",
            "BgIcon_SN_Diamond", "BgIcon_SN_Stamp", "BgIcon_SN_Hourglass", "BgIcon_SN_Certificate",
        };

        /// <summary>
        /// Maps an icon set to its key table, the same mapping LoadGeometries applies; any value
        /// not listed gets the file-manager keys. The static array itself is returned, typed as
        /// read-only.
        /// </summary>
        public static IReadOnlyList<string> GetIconKeys(FolderBackgroundIconSet iconSet)
        {
            switch (iconSet)
            {
                case FolderBackgroundIconSet.RssReader: return RssReaderIconResourceKeys;
                case FolderBackgroundIconSet.SecureNotes: return SecureNotesIconResourceKeys;
                case FolderBackgroundIconSet.ImagePlaceholder: return MissingImageIconResourceKeys;
                case FolderBackgroundIconSet.Trading: return TradingIconResourceKeys;
                case FolderBackgroundIconSet.Monitoring: return MonitoringIconResourceKeys;
                default: return FileManagerIconResourceKeys;
            }
        }

        public FolderBackgroundIconSet IconSet
        {
            get => (FolderBackgroundIconSet)GetValue(IconSetProperty);
            set => SetValue(IconSetProperty, value);
        }

        public Brush IconBrush
        {
            get => (Brush)GetValue(IconBrushProperty);
            set => SetValue(IconBrushProperty, value);
        }

        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public double SizeVariation
        {
            get => (double)GetValue(SizeVariationProperty);
            set => SetValue(SizeVariationProperty, value);
        }

        public int Seed
        {
            get => (int)GetValue(SeedProperty);
            set => SetValue(SeedProperty, value);
        }

        /// <summary>
        /// Frozen pens keyed by size-multiplier bucket. The cache is cleared whenever the pen brush
        /// is rebuilt, so no pen keeps an old brush or thickness.
        /// </summary>
        private readonly Dictionary<int, Pen> _penCache = new Dictionary<int, Pen>();
        /// <summary>
        /// Fixed at construction. With a negative Seed, every rebuild of this instance starts from
        /// the same random sequence, so an unchanged size reproduces the same layout.
        /// </summary>
        private readonly int _seed = new Random().Next();

        // Generated placements: each entry is a fully-baked transform plus the geometry
        // index it should draw and its size multiplier (used to look up the cached pen).
        private List<(MatrixTransform Transform, int GeometryIndex, double SizeMultiplier)> _placements;
        /// <summary>
        /// Loaded lazily by RebuildPlacements. Each placement's GeometryIndex indexes this list,
        /// which can be shorter than its key table.
        /// </summary>
        private List<Geometry> _geometries;

        /// <summary>
        /// Private frozen copy of the resolved brush; while it is null, OnRender draws nothing.
        /// </summary>
        private SolidColorBrush _penBrush;

        public FolderBackground()
        {
            // Icons are placed up to IconSize beyond every edge, so clipping keeps that overhang
            // from drawing outside the element.
            ClipToBounds = true;
        }

        // Layout-affecting and pen-affecting properties each carry a dirty flag so a new
        // IconSet, IconBrush, or IconSize can't reuse a stale placements/pen cache.
        private bool _placementsDirty = true;
        /// <summary>
        /// Both flags start true so that the first OnRender builds the brush, the pens and the
        /// placements.
        /// </summary>
        private bool _penDirty = true;

        private static void OnIconSetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (FolderBackground)d;
            self._geometries = null;     // re-resolve the freshly selected icon library
            self._placementsDirty = true; // geometries list changes count/identity
        }

        /// <summary>
        /// Used by IconSize, SizeVariation and Seed; the actual rebuild waits for the next
        /// OnRender.
        /// </summary>
        private static void OnLayoutDirty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FolderBackground)d)._placementsDirty = true;
        }

        /// <summary>
        /// Used by IconBrush and StrokeThickness, which are both baked into the cached pens.
        /// </summary>
        private static void OnPenDirty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FolderBackground)d)._penDirty = true;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Spacing does not depend on size, but the row and column counts and the loop bounds
            // depend on ActualWidth and ActualHeight, so the grid is regenerated for the new size.
            _placementsDirty = true;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            // The brush and the placements are rebuilt independently, so either flag can be set
            // without the other.
            if (_penDirty)
            {
                _penBrush = BuildPenBrush();
                _penCache.Clear();
                _penDirty = false;
            }
            // The flag is cleared even when RebuildPlacements returns early (zero size, no
            // geometries, non-positive spacing); in that case _placements keeps whatever list it
            // held before.
            if (_placementsDirty)
            {
                RebuildPlacements();
                _placementsDirty = false;
            }

            var placements = _placements;
            var geometries = _geometries;
            // Nothing is drawn when there are no placements, no loaded geometries, or no brush
            // from IconBrush or the resource lookup.
            if (placements == null || placements.Count == 0 ||
                geometries == null || geometries.Count == 0 ||
                _penBrush == null)
                return;

            foreach (var p in placements)
            {
                // Each push is matched by the Pop below, so every transform applies only to its
                // own geometry.
                dc.PushTransform(p.Transform);
                dc.DrawGeometry(null, GetPen(p.SizeMultiplier), geometries[p.GeometryIndex]);
                dc.Pop();
            }
        }

        /// <summary>
        /// Called whenever the pen flag is set. It resolves IconBrush first, then the
        /// FolderBackgroundIconBrush resource through the element's resource lookup.
        /// </summary>
        private SolidColorBrush BuildPenBrush()
        {
            var brush = IconBrush ?? TryFindResource("FolderBackgroundIconBrush") as Brush;
            if (brush == null)
                return null;

            // Capture the color and opacity into a brush owned by this element;
            // non-solid brushes fall back to gray.
            SolidColorBrush solid = brush as SolidColorBrush;
            // Only Color and Opacity are copied, so later changes to the source brush show up only
            // after IconBrush or StrokeThickness changes again. Any non-solid brush, such as a
            // gradient, becomes plain gray at full opacity.
            SolidColorBrush owned = solid != null
                ? new SolidColorBrush(solid.Color) { Opacity = solid.Opacity }
                : new SolidColorBrush(Colors.Gray);
            // Freezing lets one brush be shared by every cached pen, and lets the pens built on it
            // be frozen as well.
            owned.Freeze();
            return owned;
        }

        // Pen cache keyed by sizeMultiplier bucket — only needed because StrokeThickness is
        // divided by sizeMultiplier below so the stroke stays visually constant after
        // the scale transform is applied.
        private Pen GetPen(double sizeMultiplier)
        {
            // Multipliers are bucketed in steps of 1/200. For example, 0.873 gives Round(174.6) =
            // 175, and multipliers from about 0.8725 to 0.8775 all reuse that pen.
            int key = (int)Math.Round(sizeMultiplier * 200);
            Pen pen;
            if (_penCache.TryGetValue(key, out pen))
                return pen;

            // The pen strokes the geometry before the placement transform scales it by IconSize *
            // multiplier / longer bounds side. The drawn width is therefore StrokeThickness *
            // IconSize / longer bounds side for every multiplier. With StrokeThickness 1.5 and
            // multiplier 0.75, the pen is 2.0 wide.
            pen = new Pen(_penBrush, StrokeThickness / sizeMultiplier)
            {
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round,
                LineJoin = PenLineJoin.Round,
            };
            // A frozen pen can be shared by every placement in the same bucket.
            pen.Freeze();
            _penCache[key] = pen;
            return pen;
        }

        // TryFindResource (not FindResource) so a missing key skips that one icon instead of
        // throwing.
        private List<Geometry> LoadGeometries()
        {
            string[] keys;
            // Same mapping as GetIconKeys: any set not listed uses the file-manager keys.
            switch (IconSet)
            {
                case FolderBackgroundIconSet.RssReader: keys = RssReaderIconResourceKeys; break;
                case FolderBackgroundIconSet.SecureNotes: keys = SecureNotesIconResourceKeys; break;
                case FolderBackgroundIconSet.ImagePlaceholder: keys = MissingImageIconResourceKeys; break;
                case FolderBackgroundIconSet.Trading: keys = TradingIconResourceKeys; break;
                case FolderBackgroundIconSet.Monitoring: keys = MonitoringIconResourceKeys; break;
                default: keys = FileManagerIconResourceKeys; break;
            }

            var list = new List<Geometry>(keys.Length);
            foreach (var key in keys)
            {
                // A resource that is missing, or that is not a Geometry, yields null and is
                // skipped.
                var geometry = TryFindResource(key) as Geometry;
                if (geometry != null)
                {
                    // Freeze is only called when allowed, since it throws on an object that cannot
                    // be frozen; resources that are already frozen are left as they are.
                    if (geometry.CanFreeze && !geometry.IsFrozen)
                        geometry.Freeze();
                    list.Add(geometry);
                }
            }
            // The result may hold fewer entries than the key table, or none at all.
            return list;
        }

        private void RebuildPlacements()
        {
            // With no size there is no grid to fill; OnRender still clears the dirty flag.
            if (ActualWidth <= 0 || ActualHeight <= 0)
                return;

            // A null list (new instance or new IconSet) is reloaded, and so is an empty one from
            // an earlier load, so resources that become available later are picked up.
            if (_geometries == null || _geometries.Count == 0)
                _geometries = LoadGeometries();
            // If no icon loaded at all, _placements is left unchanged.
            if (_geometries.Count == 0)
                return;

            // A non-negative Seed gives a reproducible layout; otherwise a per-instance
            // random seed is used.
            var random = new Random(Seed >= 0 ? Seed : _seed);
            double baseSize = IconSize;
            double variation = SizeVariation;
            // maxScale is the largest multiplier the random draw can produce, 1 + SizeVariation /
            // 2.
            double maxScale = 1.0 + variation * 0.5;
            // The cell fits the largest possible icon plus a margin of 20% of IconSize. With the
            // defaults 56 and 0.5 this is 56 * 1.25 + 11.2 = 81.2, so spacing is 81.2 / 0.64 =
            // 126.875 and jitter is about 22.84 each way.
            double halfSpread = baseSize * maxScale + baseSize * 0.2;

            // Same spacing horizontally and vertically; odd rows are offset by half a cell.
            double spacing = halfSpread / 0.64;
            // A zero or negative spacing (IconSize 0, or a very low SizeVariation) would never
            // advance the loops below.
            if (spacing <= 0)
                return;

            // Small random offset of each icon from its cell center.
            double jitter = spacing * 0.18;

            // Built in a new list and only assigned at the end, so an early return never leaves a
            // half-filled layout.
            var placements = new List<(MatrixTransform Transform, int GeometryIndex, double SizeMultiplier)>();

            int rowIndex = 0;
            // Rows run from one IconSize above the top to one IconSize below the bottom, so icons
            // cut by the edges still appear; the column loop does the same horizontally.
            for (double y = -baseSize; y < ActualHeight + baseSize; y += spacing)
            {
                // Every odd row is shifted right by half a cell, which staggers the grid.
                double offsetX = (rowIndex % 2 == 1) ? spacing * 0.5 : 0.0;
                rowIndex++;
                for (double x = -baseSize + offsetX; x < ActualWidth + baseSize; x += spacing)
                {
                    // Each cell draws its random values in a fixed order (index, size, two
                    // jitters, angle). This order is why the same seed and size reproduce the same
                    // layout.
                    int geometryIndex = random.Next(_geometries.Count);
                    var geometry = _geometries[geometryIndex];
                    var b = geometry.Bounds;
                    // A geometry with empty or zero-size bounds cannot be centered or scaled, so
                    // that cell stays blank and its remaining draws are skipped.
                    if (b.IsEmpty || b.Width <= 0 || b.Height <= 0)
                        continue;

                    // Uniform in [1 - v/2, 1 + v/2). With v = 0.5, a draw of 0.4 gives 0.75 + 0.2
                    // = 0.95.
                    double sizeMultiplier = 1.0 - variation * 0.5 + random.NextDouble() * variation;
                    // Each offset is uniform within plus or minus the jitter distance.
                    double jitterX = (random.NextDouble() - 0.5) * 2 * jitter;
                    double jitterY = (random.NextDouble() - 0.5) * 2 * jitter;
                    // The tilt is uniform between -20 and +20 degrees.
                    double angle = (random.NextDouble() - 0.5) * 40.0;

                    // Scales so the longer bounds side becomes IconSize times the multiplier. For
                    // example, a 24-unit icon at size 56 and multiplier 1.0 gets scale 56 / 24 ≈
                    // 2.33.
                    double scale = baseSize * sizeMultiplier / Math.Max(b.Width, b.Height);
                    double centerX = b.X + b.Width * 0.5;
                    double centerY = b.Y + b.Height * 0.5;

                    // Each Matrix call appends to the previous ones, so the steps apply in order:
                    // move the geometry's center to the origin, scale and rotate about that
                    // center, then move it to the jittered cell point.
                    var matrix = Matrix.Identity;
                    matrix.Translate(-centerX, -centerY);
                    matrix.Scale(scale, scale);
                    matrix.Rotate(angle);
                    matrix.Translate(x + jitterX, y + jitterY);

                    var transform = new MatrixTransform(matrix);
                    // Frozen because the same transform is reused on every render until the next
                    // rebuild.
                    transform.Freeze();
                    placements.Add((transform, geometryIndex, sizeMultiplier));
                }
            }

            // Replaced in a single assignment, which OnRender reads after this method returns.
            _placements = placements;
        }
    }
}
