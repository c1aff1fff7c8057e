// Stand-in of MMC 3.0 (Microsoft.ManagementConsole): the snap-in and its scope nodes, as the
// snap-in calls them. ConsoleWindow.cs plays MMC's part with them.
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SnapInSettingsAttribute : Attribute
    {
        public SnapInSettingsAttribute(string guid)
        {
            Guid = new Guid(guid);
        }

        public Guid Guid { get; private set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Vendor { get; set; }
    }

    public abstract class SnapIn
    {
        internal readonly ImageList Images = new ImageList { ColorDepth = ColorDepth.Depth32Bit };

        protected SnapIn()
        {
            Console = new Advanced.Console();
        }

        public ImageList.ImageCollection SmallImages
        {
            get { return Images.Images; }
        }

        public ScopeNode RootNode { get; set; }

        public Advanced.Console Console { get; private set; }

        // Called once when the snap-in is added; false keeps it out of the console.
        protected internal virtual bool OnShowInitializationWizard()
        {
            return true;
        }

        protected internal virtual void OnShutdown(AsyncStatus status)
        {
        }
    }

    public class ScopeNode
    {
        public ScopeNode()
        {
            Children = new ScopeNodeCollection();
            ViewDescriptions = new ViewDescriptionCollection();
        }

        public string DisplayName { get; set; }
        public int ImageIndex { get; set; }
        public int SelectedImageIndex { get; set; }
        public ScopeNodeCollection Children { get; private set; }
        public ViewDescriptionCollection ViewDescriptions { get; private set; }
    }

    public sealed class ScopeNodeCollection : Collection<ScopeNode>
    {
        // Returns the index of the added node.
        public new int Add(ScopeNode node)
        {
            base.Add(node);
            return Count - 1;
        }
    }

    public sealed class ViewDescriptionCollection : Collection<ViewDescription>
    {
        public int DefaultIndex { get; set; }
    }

    public abstract class ViewDescription
    {
        public string DisplayName { get; set; }
        public Type ViewType { get; set; }
    }

    [Flags]
    public enum MmcListViewOptions
    {
        None = 0,
        ExcludeScopeNodes = 8
    }

    public sealed class MmcListViewDescription : ViewDescription
    {
        /// <summary>
        /// Options are never read here: child scope nodes never appear in the list, as if
        /// ExcludeScopeNodes were always set, unlike MMC, which lists them by default.
        /// </summary>
        public MmcListViewOptions Options { get; set; }
    }

    public sealed class AsyncStatus
    {
        internal AsyncStatus()
        {
        }
    }

    public sealed class SyncStatus
    {
        internal SyncStatus()
        {
        }
    }
}
