// Stand-in for the AbGui library: the panel that hosts open dialogs over a window's content.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace AbGui.Controls.Dialogs.AbMessageBox.View
{
    /// <summary>Placed over a window's content; open dialogs are added to its <see cref="MainPanel"/>.</summary>
    public class AbMessageBoxPanel : Grid
    {
        /// <summary>The panels that are loaded now.</summary>
        internal static readonly List<AbMessageBoxPanel> LoadedPanels = new List<AbMessageBoxPanel>();

        /// <summary>Creates the panel and registers it while it is loaded.</summary>
        public AbMessageBoxPanel()
        {
            Children.Add(MainPanel);
            Loaded += (_, _) => LoadedPanels.Add(this);
            Unloaded += (_, _) => LoadedPanels.Remove(this);
        }

        /// <summary>Holds the open dialogs, the newest on top.</summary>
        public DialogHostPanel MainPanel { get; } = new DialogHostPanel();

        /// <summary>Whether a dialog is open.</summary>
        public bool HasChildren => MainPanel.DialogCount > 0;
    }

    /// <summary>A grid that raises <see cref="ChildrenChanged"/> when a dialog is added or removed.</summary>
    public class DialogHostPanel : Grid
    {
        /// <summary>Raised after a dialog was added or removed.</summary>
        public event EventHandler ChildrenChanged;

        /// <summary>The number of dialogs; counted here because Children.Count still includes a child while it is being removed.</summary>
        internal int DialogCount { get; private set; }

        /// <inheritdoc/>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            DialogCount += (visualAdded != null ? 1 : 0) - (visualRemoved != null ? 1 : 0);
            ChildrenChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
