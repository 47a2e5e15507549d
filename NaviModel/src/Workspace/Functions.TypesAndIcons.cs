/*
 * Describes the commands a workspace offers to menus and toolbars, and the icons they show. A
 * WorkspaceFunction bundles display text, a category, an optional icon source and optional
 * delegates. Each delegate takes a string-to-string dictionary, and they run the command or decide
 * whether it is enabled, checked, visible or which icon to use. WorkSpaceContainer reuses that
 * shape for a submenu whose children come from a callback, and WorkSpaceSeparator carries nothing.
 * Icons come through IWorkspaceIcon: ResourceIcon asks the current theme for a bitmap by name,
 * while HardIcon hands back one fixed bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NaviModel.Workspace
{
    /// <summary>
    /// Base Class for workspace functions
    /// </summary>
    public partial class Functions
    {
        public class WorkspaceFunction
        {
            public string Text { get; internal set; }
            public string Description { get; internal set; }
            /// <summary>
            /// Set only by the main constructor, so it stays null for containers and separators.
            /// </summary>
            public string category;
            public bool ImageScaling { get; internal set; }

            /// <summary>
            /// May be null, in which case Icon and IconName both yield null through the
            /// null-conditional calls.
            /// </summary>
            private IWorkspaceIcon iconClass;

            /// <summary>
            /// Always requests a 32-pixel icon; getIcon passes any other size through.
            /// </summary>
            public Bitmap Icon { get { return iconClass?.Icon(32); } }
            public string IconName { get { return iconClass?.IconName(); } }

            public Func<Dictionary<string, string>, string> IconFunc { get; internal set; }
            /// <summary>
            /// Each of these delegates stays null unless a value is passed to the constructor.
            /// </summary>
            public Func<Dictionary<string, string>, bool> IsEnabled { get; internal set; }
            public Func<Dictionary<string, string>, bool> IsChecked { get; internal set; }
            public Func<Dictionary<string, string>, bool> IsVisible { get; internal set; }

            public Action<Dictionary<string, string>> Functionality { get; internal set; }

            public WorkspaceFunction(string text, string category, Action<Dictionary<string, string>> functionality, string shortDescription = null,
                IWorkspaceIcon icon = null, Func<Dictionary<string, string>,
                    bool> isEnabled = null, Func<Dictionary<string, string>,
                    bool> isChecked = null, Func<Dictionary<string, string>,
                        bool> isVisible = null, bool imageScaling = true, Func<Dictionary<string, string>, string> iconFunc = null)
            {
                Text = text;
                Description = shortDescription;
                this.iconClass = icon;

                IconFunc = iconFunc;

                IsEnabled = isEnabled;
                IsChecked = isChecked;
                IsVisible = isVisible;

                ImageScaling = imageScaling;
                this.category = category;

                this.Functionality = functionality;

                // A null or empty short description falls back to the text, so new
                // WorkspaceFunction("Open", cat, act, "") ends up with Description "Open".
                if (string.IsNullOrEmpty(Description))
                {
                    Description = text;
                }
            }

            public Bitmap getIcon(int size)
            {
                return iconClass.Icon(size);
            }

            /// <summary>
            /// Leaves every member at its default, so the description fallback above does not
            /// apply. The container and separator subclasses build on this constructor.
            /// </summary>
            internal WorkspaceFunction()
            {
            }
        }

        public delegate void WorkSpaceContainerUpdate();

        /// <summary>
        /// A worksapce function container containing other workspace function
        /// </summary>
        public class WorkSpaceContainer : WorkspaceFunction
        {
            /// <summary>
            /// The container keeps no child list of its own; this callback yields the child
            /// functions each time it is invoked.
            /// </summary>
            public Func<List<WorkspaceFunction>> GetSubItemsFunc { get; set; }
            public WorkSpaceContainerUpdate UpdateItems;

            /// <summary>
            /// A worksapce function container containing other workspace function
            /// </summary>
            public WorkSpaceContainer(string text, Func<List<WorkspaceFunction>> getSubItemsFunc, ref WorkSpaceContainerUpdate onRecentMenuUpdate,
                Func<Dictionary<string, string>, bool> isEnabled = null)
            {
                Text = text;
                IsEnabled = isEnabled;
                GetSubItemsFunc = getSubItemsFunc;

                // Delegates are immutable, so the caller's variable is passed by ref to make it
                // hold the combined delegate after this subscription. Raising it later forwards to
                // UpdateItems.
                onRecentMenuUpdate += () =>
                {
                    // UpdateItems is read when the event fires, not when the container is built,
                    // so a handler can be attached after construction; with none attached the call
                    // does nothing.
                    if (UpdateItems != null)
                    {
                        UpdateItems();
                    }
                };
            }

            /// <summary>
            /// A worksapce function container containing other workspace function
            /// </summary>
            public WorkSpaceContainer(string text, Func<List<WorkspaceFunction>> getSubItemsFunc, Func<Dictionary<string, string>, bool> isEnabled = null)
            {
                // This overload takes no update hook, so UpdateItems is only ever called by
                // whoever sets and raises it directly.
                Text = text;
                IsEnabled = isEnabled;
                GetSubItemsFunc = getSubItemsFunc;
            }
        }

        /// <summary>
        /// Built through the parameterless base constructor, so its text, icon and delegates are
        /// all null.
        /// </summary>
        public class WorkSpaceSeparator : WorkspaceFunction { }
    }

    /// <summary>
    /// Icon taken from the Resource folder
    /// </summary>
    public class ResourceIcon : IWorkspaceIcon
    {
        string resource;

        public ResourceIcon(string resource)
        {
            this.resource = resource;
        }

        /// <summary>
        /// Icon with width/height
        /// </summary>
        /// <param name="size">width and height</param>
        public Bitmap Icon(int size)
        {
            // The resource name and size go to the theme manager, so the bitmap depends on the
            // theme active at call time.
            return ThemeManager.current.GetThemeBitmap(resource, size);
        }

        public string IconName()
        {
            // This is the name WorkspaceFunction.IconName reports.
            return resource;
        }
    }

    /// <summary>
    /// Icon that is not stored on file - hard coded
    /// </summary>
    public class HardIcon : IWorkspaceIcon
    {
        Bitmap bm;

        public HardIcon(Bitmap bm)
        {
            this.bm = bm;
        }

        /// <summary>
        /// Icon with width/height
        /// </summary>
        /// <param name="size">width and height</param>
        public Bitmap Icon(int size)
        {
            // The size is ignored and the same bitmap instance is returned on every call.
            return bm;
        }

        public string IconName()
        {
            // With no resource name, WorkspaceFunction.IconName is null for hard-coded icons.
            return null;
        }

    }
}
