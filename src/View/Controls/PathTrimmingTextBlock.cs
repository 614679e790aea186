using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using EasyFirewall.View.Extensions;

namespace EasyFirewall.View.Controls
{
    /// <summary>
    /// A text block with C:\foFolder\barFolder\…\directory\file.exe ellipsized form
    /// TextWrapping and TextTrimming properties are ignored!
    /// </summary>
    public class PathTrimmingTextBlock : TextBlock
    {
        #region Dependency Properties

        public static readonly DependencyProperty SetToolTipWhenTrimmedProperty = DependencyProperty.Register(
            nameof(SetToolTipWhenTrimmed), typeof(bool), typeof(PathTrimmingTextBlock), new UIPropertyMetadata(true));
        public static readonly DependencyProperty MaxInitialWidthProperty = DependencyProperty.Register(
            nameof(MaxInitialWidth), typeof(double), typeof(PathTrimmingTextBlock), new UIPropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register(
            nameof(Path), typeof(string), typeof(PathTrimmingTextBlock), new UIPropertyMetadata(null, PathChanged));
        public static readonly DependencyProperty ExpandEnvironmentVariablesProperty = DependencyProperty.Register(
            nameof(ExpandEnvironmentVariables), typeof(bool), typeof(PathTrimmingTextBlock), new PropertyMetadata(false)
        );

        #endregion

        #region Properties

        /// <summary>
        /// Whether the ToolTip should be set to the untrimmed path if it is trimmed.
        /// Defaults to true.
        /// </summary>
        public bool SetToolTipWhenTrimmed
        {
            get => (bool)GetValue(SetToolTipWhenTrimmedProperty);
            set => SetValue(SetToolTipWhenTrimmedProperty, value);
        }

        /// <summary>
        /// The maximum width the TextBlock has before trimming the first time.
        /// It's not advised to change this value later than at TextBlock construction. 
        /// </summary>
        public double MaxInitialWidth
        {
            get => (double)GetValue(MaxInitialWidthProperty);
            set => SetValue(MaxInitialWidthProperty, value);
        }

        /// <summary>
        /// The path which should be shown.
        /// </summary>
        public string Path
        {
            get => (string)GetValue(PathProperty);
            set => SetValue(PathProperty, value);
        }

        /// <summary>
        /// Expand environment variables in the Path property.
        /// </summary>
        public bool ExpandEnvironmentVariables
        {
            get => (bool)GetValue(ExpandEnvironmentVariablesProperty);
            set => SetValue(ExpandEnvironmentVariablesProperty, value);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Split a path into an optional uppercase drive prefix such as "C:\", a directory
        /// (everything up to the last backslash, greedy), and an optional "name.ext" file part. A
        /// path without any backslash does not match, and SplitPath then returns four empty parts.
        /// </summary>
        private static readonly Regex _pathSplitRegex = new Regex("^(?<Drive>[A-Z]+\\:\\\\)?((?<Directory>.+)\\\\)((?<FileName>.+)\\.(?<Extension>.+))?$");

        #endregion

        #region Constructors

        public PathTrimmingTextBlock()
        {
            Loaded += OnLoaded;
        }

        #endregion

        #region Event & Methods

        /// <summary>
        /// Before the control is loaded, the trimmed text is set synchronously so the first render
        /// never shows the full path. After loading, trimming is queued to the dispatcher so that
        /// the measured size is current.
        /// </summary>
        private static void PathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ptb = (PathTrimmingTextBlock)d;

            if (!ptb.IsLoaded)
            {
                var path = e.NewValue as string;

                // we need to expand any environment variables and trim it right now
                // because otherwise the text will default to the untrimmed path
                if (ptb.ExpandEnvironmentVariables && path != null)
                {
                    path = Environment.ExpandEnvironmentVariables(path);
                }

                // trim sync before loaded else it will flicker 
                if (ptb.MaxInitialWidth < double.PositiveInfinity)
                {
                    ptb.Text = ptb.TrimPath(path, maxWidth: ptb.MaxInitialWidth);
                }
                else
                {
                    ptb.Text = path;
                }
            }
            else
            {
                ptb.TrimPathAsync();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // SizeChanged is subscribed only after the first trim. Resizes before loading are
            // covered by the synchronous trim in PathChanged.
            TrimPathAsync();

            SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            TrimPathAsync();
        }

        /// <summary>
        /// Task.Run returns at once, so the actual trim runs later at DataBind priority on the UI
        /// thread. Several quick changes each queue their own trim, and the last one to run sets
        /// Text.
        /// </summary>
        private void TrimPathAsync()
        {
            Task.Run(() =>
            {
                Dispatcher.Invoke(
                    () => { Text = TrimPath(); },
                    DispatcherPriority.DataBind
                );
            });
        }

        #endregion

        #region Trimming Methods

        /// <summary>
        /// A null path means "use Path", which is expanded here the same way as in PathChanged.
        /// Null maxWidth and maxHeight are passed on to TextBlockHelper.NeedsTrim unchanged.
        /// </summary>
        private string TrimPath(string path = null, double? maxWidth = null, double? maxHeight = null)
        {
            if (path == null)
            {
                if (Path == null)
                {
                    return null;
                }

                path = Path;
                if (ExpandEnvironmentVariables)
                {
                    path = Environment.ExpandEnvironmentVariables(path);
                }
            }

            var setToolTipWhenTrimmed = SetToolTipWhenTrimmed;

            // With SetToolTipWhenTrimmed set, ToolTip is cleared when the text fits and set to the
            // full path when it does not. A tooltip assigned from outside is therefore
            // overwritten.
            if (!TextBlockHelper.NeedsTrim(this, path, maxWidth, maxHeight))
            {
                if (setToolTipWhenTrimmed)
                {
                    ToolTip = null;
                }

                return path;
            }

            if (setToolTipWhenTrimmed)
            {
                ToolTip = path;
            }


            var trimmedPath = path;

            // The parts are passed by ref so that each ReducePathLength call continues from the
            // previous shortening. The loop stops only when NeedsTrim is false, and it relies on
            // the reduction reaching string.Empty at some point.
            var (drive, directory, fileName, extension) = SplitPath(trimmedPath);
            //since ReducePathLength changes the variables to shorten the path, the NeedsTrim condition has to be checked at the end
            do
            {
                trimmedPath = ReducePathLength(ref drive, ref directory, ref fileName, ref extension);
            } while (TextBlockHelper.NeedsTrim(this, trimmedPath, maxWidth, maxHeight));


            return trimmedPath;
        }

        /// <summary>
        /// Shortens the path by one character each call
        /// The current shortening priority is:
        /// shorten the directories first
        /// </summary>
        /// <param name="drive">the drive letter in the full path</param>
        /// <param name="directory">the folder structure in the full path</param>
        /// <param name="fileName">the name of the file in the full path</param>
        /// <param name="extension">the file extension in the full path</param>
        /// <returns>the trimmed path</returns>
        private string ReducePathLength(ref string drive, ref string directory, ref string fileName, ref string extension)
        {
            // priority 1: trim as much of the folder structure as possible
            if (!string.IsNullOrEmpty(directory))
            {
                // Each call drops the first character of the directory, after leading whitespace
                // is removed. For example, "Windows\System32" becomes "indows\System32" and is
                // shown as "C:\…indows\System32\name.ext".
                directory = directory.TrimStart().Substring(1);
                return System.IO.Path.Combine(drive, $@"{'…'}{directory}", $@"{fileName}.{extension}");
            }

            // priority 2: hide the drive (this is for e.g. network paths) because drive + \\ still takes up some space
            if (!string.IsNullOrEmpty(drive))
            {
                drive = null;
                // Once the directory is exhausted and the drive is dropped, only "…\name.ext"
                // remains. Clearing the drive sends later calls on to file-name trimming.
                return $@"{'…'}\{fileName}.{extension}";
            }

            // priority 3: trim the file name, but keep the extension
            if (!string.IsNullOrEmpty(fileName) && fileName.Length > extension.Length)
            {
                fileName = fileName.TrimEnd().Substring(0, fileName.Length - 1);
                return $@"{'…'}{fileName}{'…'}{extension}";
            }

            // priority 4: trim the extension
            if (!string.IsNullOrEmpty(extension))
            {
                extension = extension.Substring(0, extension.Length - 1);
                return $@"{'…'}{fileName}.{extension}{'…'}";
            }

            // priority 5: start trimming the file name to the bone
            if (!string.IsNullOrEmpty(fileName))
            {
                fileName = fileName.TrimEnd().Substring(0, fileName.Length - 1);
                return $"{fileName}{'…'}";
            }

            // Returning the empty string once every part is used up ends the loop in TrimPath,
            // because empty text will fit.
            return string.Empty;
        }

        private (string drive, string directory, string fileName, string extension) SplitPath(string text)
        {
            var match = _pathSplitRegex.Match(text);

            if (!match.Success)
            {
                return (string.Empty, string.Empty, string.Empty, string.Empty);
            }

            // Optional groups that did not take part in the match yield "" as their Value, so
            // every part comes back as a string and never as null.
            return (match.Groups["Drive"]?.Value,
                match.Groups["Directory"]?.Value,
                match.Groups["FileName"]?.Value,
                match.Groups["Extension"]?.Value);
        }
        #endregion
    }

    /// <summary>
    /// A ToggleButton that changes its tooltip to match IsChecked (true, false or null) and shows
    /// DisabledToolTip while it is disabled.
    /// </summary>
    public class TriStateToggleButton : ToggleButton
    {
        public static readonly DependencyProperty UncheckedContentProperty =
            DependencyProperty.Register(
                nameof(UncheckedContent),
                typeof(object),
                typeof(TriStateToggleButton),
                new PropertyMetadata(null));

        public static readonly DependencyProperty UncheckedToolTipProperty =
            DependencyProperty.Register(
                nameof(UncheckedToolTip),
                typeof(object),
                typeof(TriStateToggleButton),
                new PropertyMetadata(null));

        public static readonly DependencyProperty CheckedContentProperty =
            DependencyProperty.Register(
                nameof(CheckedContent),
                typeof(object),
                typeof(TriStateToggleButton),
                new PropertyMetadata(null));

        public static readonly DependencyProperty CheckedToolTipProperty =
            DependencyProperty.Register(
                nameof(CheckedToolTip),
                typeof(object),
                typeof(TriStateToggleButton),
                new PropertyMetadata(null));

        public static readonly DependencyProperty IndeterminateContentProperty =
            DependencyProperty.Register(
                nameof(IndeterminateContent),
                typeof(object),
                typeof(TriStateToggleButton),
                new PropertyMetadata(null));

        public static readonly DependencyProperty IndeterminateToolTipProperty =
            DependencyProperty.Register(
                nameof(IndeterminateToolTip),
                typeof(object),
                typeof(TriStateToggleButton),
                new PropertyMetadata(null));

        public static readonly DependencyProperty DisabledToolTipProperty =
            DependencyProperty.Register(
                nameof(DisabledToolTip),
                typeof(object),
                typeof(TriStateToggleButton),
                new PropertyMetadata(null));

        public object UncheckedContent
        {
            get => GetValue(UncheckedContentProperty);
            set => SetValue(UncheckedContentProperty, value);
        }

        public object UncheckedToolTip
        {
            get => GetValue(UncheckedToolTipProperty);
            set => SetValue(UncheckedToolTipProperty, value);
        }

        public object CheckedContent
        {
            get => GetValue(CheckedContentProperty);
            set => SetValue(CheckedContentProperty, value);
        }

        public object CheckedToolTip
        {
            get => GetValue(CheckedToolTipProperty);
            set => SetValue(CheckedToolTipProperty, value);
        }

        public object IndeterminateContent
        {
            get => GetValue(IndeterminateContentProperty);
            set => SetValue(IndeterminateContentProperty, value);
        }

        public object IndeterminateToolTip
        {
            get => GetValue(IndeterminateToolTipProperty);
            set => SetValue(IndeterminateToolTipProperty, value);
        }

        public object DisabledToolTip
        {
            get => GetValue(DisabledToolTipProperty);
            set => SetValue(DisabledToolTipProperty, value);
        }

        /// <summary>
        /// Whether the tooltip was explicitly set.
        /// </summary>
        private bool _explicitToolTipSet;

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A ToolTip already present when the template is applied counts as explicit, and
            // automatic updates are then skipped for the life of the control. A value that
            // UpdateToolTip set before (a current value) does not count.
            _explicitToolTipSet = ToolTip != null && !DependencyPropertyHelper.GetValueSource(this, ToolTipProperty).IsCurrent;
            UpdateToolTip();
        }

        /// <summary>
        /// Provides class handling for the <see cref="E:System.Windows.Controls.Primitives.ToggleButton.Indeterminate" /> routed event that
        /// occurs when the <see cref="P:System.Windows.Controls.Primitives.ToggleButton.IsChecked" /> property
        /// becomes <see langword="null" />. This event is available only when <see cref="P:System.Windows.Controls.Primitives.ToggleButton.IsThreeState" />
        /// is <see langword="true" />.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnIndeterminate(RoutedEventArgs e)
        {
            base.OnIndeterminate(e);
            UpdateToolTip();
        }

        /// <summary>
        /// Provides class handling for the <see cref="E:System.Windows.Controls.Primitives.ToggleButton.Checked" /> routed event that
        /// occurs when the <see cref="P:System.Windows.Controls.Primitives.ToggleButton.IsChecked" /> property
        /// becomes <see langword="true" />.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            UpdateToolTip();
        }

        /// <summary>
        /// Provides class handling for the <see cref="E:System.Windows.Controls.Primitives.ToggleButton.Unchecked" /> routed event that
        /// occurs when the <see cref="P:System.Windows.Controls.Primitives.ToggleButton.IsChecked" /> property
        /// becomes <see langword="false" />.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            UpdateToolTip();
        }

        private void UpdateToolTip()
        {
            // State-driven tooltips are applied only when neither a ToolTip nor
            // UncheckedContent/CheckedContent is set.
            if (_explicitToolTipSet || UncheckedContent != null || CheckedContent != null)
            {
                return;
            }

            var toolTip = IsChecked != null
                ? (IsChecked == true ? CheckedToolTip : UncheckedToolTip)
                : IndeterminateToolTip;

            // The disabled tooltip takes precedence over the state tooltip. It is checked only
            // here, on template application and state changes, not when IsEnabled changes.
            if (!IsEnabled)
            {
                toolTip = DisabledToolTip;
            }

            // SetCurrentValue keeps any binding or style value on ToolTip in place rather than
            // replacing it with a local value.
            SetCurrentValue(ToolTipProperty, toolTip);
        }
    }
}
