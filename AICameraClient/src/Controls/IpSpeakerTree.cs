using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using AICameraCommon;
using AICameraCommon.Log;
using AICameraClient.Helper;
using Genetec.Sdk.Entities;
using Genetec.Sdk;

namespace AICameraClient.Controls
{
  [TemplatePart(Name = "PART_SearchTextBox", Type = typeof(TextBox))]
  [TemplatePart(Name = "PART_SearchImage", Type = typeof(Image))]
  [TemplatePart(Name = "PART_ClearImage", Type = typeof(Image))]
  [TemplatePart(Name = "PART_TreeView", Type = typeof(TreeView))]
  public class IpSpeakerTree : GenetecTree
  {
    /// <summary>
    /// Gets the tree view.
    /// </summary>
    private TreeView m_treeView;

    /// <summary>
    /// Gets or sets the entity filter.
    /// </summary>
    /// <value>
    /// The entity filter.
    /// </value>
    public ICollection<EntityType> EntityFilter { get; set; }

    /// <summary>Gets the tree view.</summary>
    protected override TreeView TreeView => this.m_treeView;

        /// <summary>
        /// If the template is absent, only the base behaviour runs. Otherwise the named parts are
        /// looked up and wired before base.OnApplyTemplate, and each part may be missing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (Template == null)
            {
                base.OnApplyTemplate();
                return;
            }

            // 1. Obtain needed part from the instance of the GenetecTree class
            this.RegisterEventHandler_SearchTextBox((Template.FindName("PART_SearchTextBox", this) as TextBox));
            this.RegisterEventHandler_SearchImage((Template.FindName("PART_SearchImage", this) as Image));
            this.RegisterEventHandler_ClearImage((Template.FindName("PART_ClearImage", this) as Image));

            // 2. Create handlers to forward events from different parts to the inner tree.
            this.m_treeView = Template.FindName("PART_TreeView", this) as TreeView;
            // The field is assigned before wiring so the TreeView override already returns the
            // inner tree.
            this.RegisterEventHandler_TreeView(this.m_treeView);

            base.OnApplyTemplate();
        }

        /// <summary>
        /// 검색 박스 이벤트 핸들러 등록
        /// </summary>
        private void RegisterEventHandler_SearchTextBox(TextBox searchTextBox)
        {
            // 1. Check searchTextBox validation.
            if (searchTextBox == null)
            {
                return;
            }

            // 2. In order to prevent bad register, unregister TextChanged, KeyUp event handler.
            searchTextBox.TextChanged -= this.TextBox_TextChanged;
            searchTextBox.KeyUp -= this.TextBox_KeyUp;

            // 3. Register TextChanged, KeyUp event handler.
            searchTextBox.TextChanged += this.TextBox_TextChanged;
            searchTextBox.KeyUp += this.TextBox_KeyUp;
        }

        /// <summary>
        /// 검색 버튼 이벤트 핸들러 등록
        /// </summary>
        private void RegisterEventHandler_SearchImage(Image searchImage)
        {
            // 1. Check searchImage validation.
            if (searchImage == null)
            {
                return;
            }

            // 2. In order to prevent bad register, unregister MouseDown event handler.
            searchImage.MouseDown -= this.Image_MouseDownSearch;

            // 3. Register MouseDown event handler.
            searchImage.MouseDown += this.Image_MouseDownSearch;
        }

        /// <summary>
        /// 지우기 버튼 이벤트 핸들러 등록
        /// </summary>
        private void RegisterEventHandler_ClearImage(Image clearImage)
        {
            // 1. Check clearImage validation.
            if (clearImage == null)
            {
                return;
            }

            // 2. In order to prevent bad register, unregister MouseDown event handler.
            clearImage.MouseDown -= this.Image_MouseDownClear;

            // 3. Register MouseDown event handler.
            clearImage.MouseDown += this.Image_MouseDownClear;
        }

        /// <summary>
        /// 트리 이벤트 핸들러 등록
        /// </summary>
        private void RegisterEventHandler_TreeView(TreeView treeView)
        {
            // 1. Check treeView validation.
            if (treeView == null)
            {
                return;
            }

            // 2. In order to prevent bad register, unregister SelectedItemChanged, MouseDown, MouseMove event handler.
            treeView.SelectedItemChanged -= this.OnSelectedItemChanged;
            // Removing before adding keeps the handlers single when the template is applied more
            // than once. RemoveHandler matches by delegate target and method, so fresh delegate
            // instances still detach the earlier ones.
            treeView.RemoveHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(this.OnTreeViewItemMouseDown));
            treeView.RemoveHandler(UIElement.MouseMoveEvent, new MouseEventHandler(this.OnTreeViewItemMouseMove));

            // 3. Register SelectedItemChanged, MouseDown, MouseMove event handler.
            treeView.SelectedItemChanged += this.OnSelectedItemChanged;
            treeView.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(this.OnTreeViewItemMouseDown));
            treeView.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(this.OnTreeViewItemMouseMove));
        }

    /// <summary>
    /// Initializes a new instance of the <see cref="IpSpeakerTree" /> class.
    /// </summary>
    public IpSpeakerTree() { }


        /// <summary>
        /// This rebuilds the whole tree from pluginConfig on the dispatcher. It does nothing
        /// without an engine. A null config or device list leaves the tree empty after clearing.
        /// Exceptions are only logged.
        /// </summary>
        public override void LoadTree(PluginConfig pluginConfig)
        {
            if (m_sdkEngine == null)
            {
                return;
            }
            GenetecLogger.WriteLine("LoadTree-IpSpeakerTree Start");

            // 1. Obtain pluginConfig for local ExternalDeviceInfo list.
            m_pluginConfig = pluginConfig;

            try
            {
                // 2. Obtain the root items.
                DispatcherService.Invoke(() =>
                {
                    ClearSelectedItems();
                    ClearItems();
                    m_rootItems.Clear();
                    if (m_pluginConfig == null || m_pluginConfig.lstExternalDevice == null) return;

                    // The wrapper always succeeds, so one synthetic root is always added when the
                    // list exists, even if the list is empty.
                    if (GetHierarchicalExternalDeviceInfo(m_pluginConfig.lstExternalDevice) is HierachicalExternalDeviceInfo hierarchicalExternalDeviceInfo)
                    {
                        var rootItem = BuildRootEntityItem(hierarchicalExternalDeviceInfo);

                        // 3. Check search mode.
                        if (this.IsSearchMode)
                        {
                            rootItem.ApplySearching();
                        }

                        rootItem.Sort();

                        m_rootItems.Add(rootItem);
                    }
                });
            }
            catch (Exception ex)
            {
                GenetecLogger.WriteLine($"LoadTree-IpSpeakerTree::Exception {ex}");
            }
            finally
            {
                GenetecLogger.WriteLine("LoadTree-IpSpeakerTree End");
            }
        }

        /// <summary>
        /// Builds the root entity item.
        /// </summary>
        /// <param name="hierachicalDeviceInfo">The root device info holding all devices.</param>
        /// <returns>The item representing the root entity.</returns>
        public IpSpeakerTreeItem BuildRootEntityItem(HierachicalExternalDeviceInfo hierachicalDeviceInfo)
        {
            IpSpeakerTreeItem node = null;
            try
            {
                node = new IpSpeakerTreeItem(this.m_sdkEngine, m_pluginConfig, this, hierachicalDeviceInfo, null, this.IsCheckable, false);

                // Add all the system all cameras
                foreach (var child in hierachicalDeviceInfo.Children)
                {
                    var exDevItem = new IpSpeakerTreeItem(this.m_sdkEngine, m_pluginConfig, this, child, null, this.IsCheckable, false);
                    AddItem(exDevItem);
                    // Parent and the m_children entry are set before Update, because Update
                    // expands the item based on m_children.Count.
                    exDevItem.Parent = node;
                    node.m_children.Add(exDevItem);
                    exDevItem.Update();

                    if (IsSearchMode)
                    {
                        // The match is a case-insensitive substring test on the display name set
                        // by Update, so it must run after Update.
                        bool result = exDevItem.Name.ToUpper().Contains(SearchKeyword.ToUpper());
                        exDevItem.ContainsSearchStr = result;
                    }
                }

                AddItem(node);
                node.Update();

                if (IsSearchMode)
                {
                    bool result = node.Name.ToUpper().Contains(SearchKeyword.ToUpper());
                    node.ContainsSearchStr = result;
                }
            }
            catch (Exception ex)
            {
                GenetecLogger.WriteLine($"EntityTree::BuildRootEntityItem exception {ex}");
            }

            return node;
        }

        /// <summary>
        /// This wraps the flat device list under a synthetic root with an empty Guid and empty
        /// text. Update recognizes the root by this subtype.
        /// </summary>
        private AICameraCommon.ExternalDeviceInfo GetHierarchicalExternalDeviceInfo(List<ExternalDeviceInfo> lstExternalDevice)
        {
            var hierachicalDeviceInfo = new HierachicalExternalDeviceInfo()
            {
                Guid = Guid.Empty,
                IpAddr = string.Empty,
                MACAddr = string.Empty,
                UserId = string.Empty,
                Password = string.Empty,
                Description = string.Empty,
            };

            foreach (ExternalDeviceInfo info in lstExternalDevice)
            {
                hierachicalDeviceInfo.Children.Add(info);
            }
            return hierachicalDeviceInfo;
        }

        /// <summary>
		/// Entity tree item
		/// </summary>
		public sealed class IpSpeakerTreeItem : GenetecTreeItem
        {
            private static readonly DependencyPropertyKey ExternalDeviceInfoPropertyKey = DependencyProperty.RegisterReadOnly(
                nameof(ExternalDeviceInfo), typeof(ExternalDeviceInfo), typeof(IpSpeakerTreeItem), new PropertyMetadata());

            public ExternalDeviceInfo ExternalDeviceInfo
            {
                get { return (ExternalDeviceInfo)this.GetValue(ExternalDeviceInfoPropertyKey.DependencyProperty); }
                private set { this.SetValue(ExternalDeviceInfoPropertyKey, value); }
            }

            internal IpSpeakerTreeItem(IEngine sdkEngine, PluginConfig pluginConfig, IpSpeakerTree tree, ExternalDeviceInfo exDevInfo, bool isStartNode)
              : this(sdkEngine, pluginConfig, tree, exDevInfo, null, false, isStartNode)
            { }

            internal IpSpeakerTreeItem(IEngine sdkEngine, PluginConfig pluginConfig, IpSpeakerTree tree, ExternalDeviceInfo exDevInfo, IpSpeakerTreeItem parent, bool bCheckable, bool isStartNode)
              : base(sdkEngine, pluginConfig, tree, parent, bCheckable, isStartNode)
            {
                if (exDevInfo == null)
                {
                    throw new ArgumentNullException("exDevInfo");
                }

                this.ExternalDeviceInfo = exDevInfo;
                base.Guid = exDevInfo.Guid;
            }

            /// <summary>
            /// Prevents a default instance of the <see cref="IpSpeakerTreeItem"/> class from being created.
            /// </summary>
            private IpSpeakerTreeItem()
            {
            }

            /// <summary>
            /// There are two passes. The first pass marks every ancestor of a matching item as
            /// matching, so the path stays visible. The second pass removes non-matching items and
            /// collapses the children of matching leaves.
            /// </summary>
            public override void ApplySearching()
            {
                // 1. Create stack.
                Stack<Tuple<List<IpSpeakerTreeItem>, IpSpeakerTreeItem>> stackExDevItemList = new Stack<Tuple<List<IpSpeakerTreeItem>, IpSpeakerTreeItem>>();

                // 2. Add first item.
                stackExDevItemList.Push(new Tuple<List<IpSpeakerTreeItem>, IpSpeakerTreeItem>(new List<IpSpeakerTreeItem>(), this));

                // 3. Loop till stack is empty.
                while (stackExDevItemList.Count > 0)
                {
                    // 4. Pop ExternalDeviceItem.
                    var removeItem = stackExDevItemList.Pop();
                    // Item1 is the chain of ancestors not yet marked. Clearing it after marking
                    // means later matches under the same ancestors do not remark them.
                    var parentList = removeItem.Item1;
                    var currentExDevItem = removeItem.Item2;

                    // 5. Check list non-null and children non-null.
                    if (parentList != null && currentExDevItem.Children != null)
                    {
                        // 6. Check children contain search string.
                        if (currentExDevItem.Children.Any(x => x.ContainsSearchStr))
                        {
                            // 7. Set all true on contained list.
                            currentExDevItem.ContainsSearchStr = true;
                            foreach (var item in parentList)
                            {
                                item.ContainsSearchStr = true;
                            }

                            parentList.Clear();
                        }

                        // 8. Loop children.
                        foreach (var rawChild in currentExDevItem.Children)
                        {
                            if (rawChild is IpSpeakerTreeItem child)
                            {
                                // 9. Push ex-dev-item
                                stackExDevItemList.Push(new Tuple<List<IpSpeakerTreeItem>, IpSpeakerTreeItem>(
                                    new List<IpSpeakerTreeItem>(parentList)
                                    {
                                        currentExDevItem
                                    }, child));
                            }
                        }
                    }
                }

                // 10. Create stack.
                Stack<IpSpeakerTreeItem> stackExDevItem = new Stack<IpSpeakerTreeItem>();
                HashSet<Guid> contains = new HashSet<Guid>();

                // 11. Add first item.
                stackExDevItem.Push(this);

                // 12. Loop till stack is empty.
                while (stackExDevItem.Count > 0)
                {
                    var remove = stackExDevItem.Pop();

                    // 13. Check children non-null.
                    if (remove.Children != null)
                    {
                        // 14. Check currentExDevItem not contains search.
                        if (!remove.ContainsSearchStr)
                        {
                            // 15. Check contains.
                            if (contains.Contains(remove.Guid))
                            {
                                foreach (var child in remove.m_children)
                                {
                                    // 16. Collapse children.
                                    child.IsExpanded = false;
                                    contains.Add(child.Guid);
                                }
                            }
                            else
                            {
                                // 17. Remove from list.
                                if (remove.Parent != null)
                                {
                                    remove.Parent.m_children.Remove(remove);
                                }

                                // The item and its children are removed from the tree before
                                // m_children is cleared.
                                this.Tree.RemoveItem(remove);
                                foreach (var child in remove.m_children)
                                {
                                    this.Tree.RemoveItem(child);
                                }
                                remove.m_children.Clear();
                            }
                        }
                        else
                        {
                            // 18. Check children not contain search.
                            if (!remove.m_children.Any(x => x.ContainsSearchStr))
                            {
                                foreach (var child in remove.m_children)
                                {
                                    // 19. Collapse children.
                                    child.IsExpanded = false;
                                    contains.Add(child.Guid);
                                }
                            }
                        }

                        // 20. Loop children.
                        foreach (var rawChild in remove.Children)
                        {
                            if (rawChild is IpSpeakerTreeItem child)
                            {
                                // 21. Push exDevItem.
                                stackExDevItem.Push(child);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Sort
            /// </summary>
            public void Sort()
            {
                // 1. Create stack.
                Stack<IpSpeakerTreeItem> stackExDevItem = new Stack<IpSpeakerTreeItem>();

                // 2. Add first item.
                stackExDevItem.Push(this);

                // 3. Loop till stack is empty.
                while (stackExDevItem.Count > 0)
                {
                    var removeItem = stackExDevItem.Pop();

                    // 4. Check childrenView, children non-null.
                    if (removeItem.ChildrenView != null && removeItem.Children != null)
                    {
                        // 5. Sort.
                        ((ListCollectionView)removeItem.ChildrenView).CustomSort = new IpSpeakerTreeItemSortComparer(this);

                        // 6. Loop children.
                        foreach (var rawChild in removeItem.Children)
                        {
                            if (rawChild is IpSpeakerTreeItem child)
                            {
                                // 7. Push child.
                                stackExDevItem.Push(child);
                            }
                        }
                    }
                }
            }

            public class IpSpeakerTreeItemSortComparer : IComparer
            {
                private readonly IpSpeakerTreeItem m_speakerTreeItem;

                public IpSpeakerTreeItemSortComparer(IpSpeakerTreeItem speakerTreeItem)
                {
                    this.m_speakerTreeItem = speakerTreeItem;
                }

                /// <summary>
                /// Non-tree-item entries compare as equal, so they keep their relative place
                /// instead of throwing during the sort.
                /// </summary>
                public int Compare(object x, object y)
                {
                    // 1. Convert x,y to IpSpeakerTreeItem
                    IpSpeakerTreeItem xDevInfo = x as IpSpeakerTreeItem;
                    IpSpeakerTreeItem yDevInfo = y as IpSpeakerTreeItem;

                    // 2. Check x,y device inof non-null.
                    if (xDevInfo == null || yDevInfo == null)
                    {
                        GenetecLogger.WriteLine("Compare::x or y are null");
                        return 0;
                    }

                    // 7. Compare two numeric strings
                    return this.m_speakerTreeItem.StringNumberCompare(xDevInfo.Name, yDevInfo.Name);
                }
            }
            public override string ToString()
            {
                if (ExternalDeviceInfo == null) return string.Empty;
                return $"{ExternalDeviceInfo.Description} ({ExternalDeviceInfo.MACAddr})";
            }

            /// <summary>Updates this instance.</summary>
            public override void Update()
            {
                try
                {
                    // 1. Check exDeviceInfo type
                    if (ExternalDeviceInfo is HierachicalExternalDeviceInfo)
                    {
                        // 2. Get the system configuration entity for the root name and icon.
                        Entity rootEntity = this.m_sdkEngine.GetEntity(SdkGuids.SystemConfiguration);
                        // Without the system entity, the root keeps its name and icon and skips
                        // the expand step.
                        if (rootEntity == null) return;
                        this.Name = rootEntity.Name;
                        this.Icon = rootEntity.GetIcon(true);
                    }
                    else
                    {
                        this.Name = ExternalDeviceInfo.Description;
                        this.Icon = ResourceImageProvider.UnitVideoImage;
                    }

                    // 4. Auto expanded when has children.
                    this.IsExpanded = this.m_children.Count > 0;
                }
                catch (Exception)
                {
                    // Ignore errors, at this stage some information might not be accessible.
                }
            }
        }
    }

    public class HierachicalExternalDeviceInfo : AICameraCommon.ExternalDeviceInfo
    {
        public List<ExternalDeviceInfo> Children { get; set; } = new List<ExternalDeviceInfo>();
    }
}
