/*
 * Provides a WPF tree control base for Genetec SDK entities, with its own multi-item selection,
 * check propagation, keyword search and refresh on SDK changes. Subclasses supply the TreeView and
 * build items in LoadTree. Items are registered in a Guid-to-items map so that SDK
 * EntitiesInvalidated notifications can find them and call Update on the dispatcher. Selection
 * lives in the attached IsItemSelected property on each GenetecTreeItem, whose change callback
 * keeps the tree's m_selectedItems list in step. Left clicks on a TreeView with
 * IsMultipleSelection set go through single, Ctrl or Shift selection, and SelectedItemsChanged is
 * raised only when the selected set differs. Initialize must receive an engine before SDK events
 * can arrive, and Dispose detaches them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AICameraClient.Model;
using AICameraCommon;
using Genetec.Sdk;
using Genetec.Sdk.WeakEventManagers;

namespace AICameraClient.Controls
{
    /// <summary>
    /// Abstract: subclasses provide the TreeView and LoadTree. IDisposable exists here only to
    /// detach the SDK handlers attached in Initialize.
    /// </summary>
    public abstract class GenetecTree : Control, IDisposable
    {
        static GenetecTree()
        {
            // Every tree takes its template from the GenetecTree style of Themes/Generic.xaml.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GenetecTree), new FrameworkPropertyMetadata(typeof(GenetecTree)));
        }

        /// <summary>
        /// CLR wrapper over a bubbling routed event. Handlers receive the previous selection as a
        /// List copy in OldValue and the tree's live selection list in NewValue.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> SelectedItemsChanged
        {
            add { AddHandler(SelectedItemsChangedEvent, value); }
            remove { RemoveHandler(SelectedItemsChangedEvent, value); }
        }
        /// <summary>
        /// Identifies the <see cref="SelectedItemsChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent SelectedItemsChangedEvent =
          EventManager.RegisterRoutedEvent("SelectedItemsChanged", RoutingStrategy.Bubble,
          typeof(RoutedPropertyChangedEventHandler<object>), typeof(GenetecTree));

        #region Attached properties
        /// <summary>
        /// Plain dependency property defaulting to false. The click handling itself is switched by
        /// the attached IsMultipleSelection property set on a TreeView.
        /// </summary>
        public static readonly DependencyProperty EnableMultipleSelectionProperty =
            DependencyProperty.Register("EnableMultipleSelection", typeof(bool), typeof(GenetecTree),
            new PropertyMetadata(false));

        public bool EnableMultipleSelection
        {
            get { return (bool)GetValue(EnableMultipleSelectionProperty); }
            set { SetValue(EnableMultipleSelectionProperty, value); }
        }

        /// <summary>
        /// Attached to a TreeView. Turning it on hooks that TreeView's left clicks into the custom
        /// selection logic below.
        /// </summary>
        public static readonly DependencyProperty IsMultipleSelectionProperty =
            DependencyProperty.RegisterAttached("IsMultipleSelection", typeof(bool), typeof(GenetecTree),
            new PropertyMetadata(false, OnMultipleSelectionPropertyChanged));

        public static bool GetIsMultipleSelection(DependencyObject target)
        {
            return (bool)target.GetValue(IsMultipleSelectionProperty);
        }

        public static void SetIsMultipleSelection(DependencyObject target, bool value)
        {
            target.SetValue(IsMultipleSelectionProperty, value);
        }

        /// <summary>
        /// Reacts only when the target is a TreeView. The handler is added with handledEventsToo
        /// set to true, so clicks that a TreeViewItem already marked handled still arrive. Removal
        /// passes a new delegate for the same static method; it compares equal, so it detaches the
        /// one added earlier.
        /// </summary>
        private static void OnMultipleSelectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TreeView treeView && e.NewValue is bool)
            {
                if ((bool)e.NewValue)
                {
                    treeView.AddHandler(TreeView.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnTreeViewItemClicked), true);
                }
                else
                {
                    treeView.RemoveHandler(TreeView.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnTreeViewItemClicked));
                }
            }
        }
        /// <summary>
        /// Mutable box passed down the recursive parent walk, so the walk can report back whether
        /// it crossed an element named Expander.
        /// </summary>
        public class MeetExpanderObj
        {
            public bool MeetExpander { get; set; }
        }

        #region Custom treeView.

        /// <summary>
        /// Handles every left click on a multi-selection TreeView. Clicks on an expander are
        /// ignored, so expanding does not change the selection. The modifier tests use equality, so
        /// Ctrl+Shift or any other combination falls through to single selection. The selection is
        /// copied before the change so the routed event can compare the old and new sets.
        /// </summary>
        private static void OnTreeViewItemClicked(object sender, MouseButtonEventArgs e)
        {
            var meetExpanderObj = new MeetExpanderObj();

            var treeViewItem = FindTreeViewItemAndCheckExpander(e.OriginalSource as DependencyObject, meetExpanderObj);
            if (meetExpanderObj.MeetExpander)
            {
                return;
            }
            var treeView = sender as TreeView;

            if (treeViewItem != null && treeView != null)
            {
                var genetecTreeItem = treeViewItem.DataContext as GenetecTreeItem;
                if (genetecTreeItem == null || genetecTreeItem.Tree == null)
                {
                    return;
                }

                var oldValue = new HashSet<GenetecTreeItem>(genetecTreeItem.Tree.SelectedItems);

                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    SelectMultipleItemsRandomly(genetecTreeItem);
                }
                else if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    SelectMultipleItemsContinuously(genetecTreeItem);
                }
                else
                {
                    SelectSingleItem(genetecTreeItem);
                }

                // Raises nothing when the set is unchanged. For example, a plain click on the only
                // selected item, which has no children, leaves the same one-item set.
                RaiseSelectedItemsChangedEvent(oldValue, genetecTreeItem.Tree);
            }
        }

        /// <summary>
        /// Walks visual parents from the clicked element up to the first TreeViewItem, marking the
        /// box if any parent on the way is named Expander. Returns null when the walk runs off the
        /// top of the visual tree without finding one, as for a click on empty space below the last
        /// item.
        /// </summary>
        private static TreeViewItem FindTreeViewItemAndCheckExpander(DependencyObject dependencyObject, MeetExpanderObj meetExpanderObj)
        {
            if (dependencyObject == null || meetExpanderObj == null)
            {
                return null;
            }

            if (dependencyObject is TreeViewItem)
            {
                return dependencyObject as TreeViewItem;
            }
            else
            {
                var parent = VisualTreeHelper.GetParent(dependencyObject);
                if (parent is FrameworkElement element
                    && element.Name == "Expander")
                {
                    meetExpanderObj.MeetExpander = true;
                }
                return FindTreeViewItemAndCheckExpander(parent, meetExpanderObj);
            }
        }
        /// <summary>
        /// Clears every item in the tree, selects the clicked item, makes it the anchor for later
        /// Shift clicks, then selects all of its descendants. Because the clear goes through the
        /// selection callback, each old item leaves the list, so only the clicked subtree remains
        /// selected.
        /// </summary>
        private static void SelectSingleItem(GenetecTreeItem genetecTreeItem)
        {
            if (genetecTreeItem == null)
            {
                return;
            }

            if (genetecTreeItem.Tree == null)
            {
                return;
            }

            var tree = genetecTreeItem.Tree;

            SetSelectAllItems(tree, null, false);
            SetIsItemSelected(genetecTreeItem, true);

            SetStartItem(tree, genetecTreeItem);

            SetSelectAllItems(null, genetecTreeItem, true);
        }

        /// <summary>
        /// Sets IsItemSelected depth first, either on every item in the tree (when a tree is
        /// passed) or on every descendant of one item (when the tree is null). The item passed in
        /// is not itself changed. Children are read through ChildrenView, so the walk follows the
        /// view's order and any filter on it, and entries that are not GenetecTreeItem are skipped.
        /// </summary>
        private static void SetSelectAllItems(GenetecTree genetecTree, GenetecTreeItem genetecTreeItem, bool isSelect)
        {
            if (genetecTree != null)
            {
                for (var i = 0; i < genetecTree.Items.Count; i++)
                {
                    var item = genetecTree.Items[i];

                    if (item is null)
                    {
                        continue;
                    }

                    SetIsItemSelected(item, isSelect);
                    SetSelectAllItems(null, item, isSelect);
                }
            }
            else
            {
                foreach (var item in genetecTreeItem.ChildrenView)
                {
                    var childItem = item as GenetecTreeItem;

                    if (childItem is null)
                    {
                        continue;
                    }

                    SetIsItemSelected(childItem, isSelect);
                    SetSelectAllItems(null, childItem, isSelect);
                }
            }
        }

        /// <summary>
        /// The same descendant walk as the overload above, for one item, open to subclasses.
        /// </summary>
        protected static void SetSelectAllItems(GenetecTreeItem genetecTreeItem, bool isSelect)
        {
            foreach (var item in genetecTreeItem.ChildrenView)
            {
                var childItem = item as GenetecTreeItem;

                if (childItem is null)
                {
                    continue;
                }

                SetIsItemSelected(childItem, isSelect);
                SetSelectAllItems(childItem, isSelect);
            }
        }

        public static bool GetIsItemSelected(GenetecTreeItem element)
        {
            return (bool)element.GetValue(IsItemSelectedProperty);
        }

        /// <summary>
        /// Each actual change runs OnIsItemSelectedPropertyChanged, which updates the owning tree's
        /// selection list.
        /// </summary>
        public static void SetIsItemSelected(GenetecTreeItem element, bool value)
        {
            element.SetValue(IsItemSelectedProperty, value);
        }

        /// <summary>
        /// Registered as attached but stored on GenetecTreeItem data objects, not on visual
        /// elements. It is the source of truth for selection, and the tree's list is derived from
        /// it.
        /// </summary>
        public static readonly DependencyProperty IsItemSelectedProperty =
            DependencyProperty.RegisterAttached("IsItemSelected", typeof(bool), typeof(GenetecTree),
            new PropertyMetadata(false, OnIsItemSelectedPropertyChanged));

        /// <summary>
        /// Mirrors the flag into the owning tree's SelectedItems list. WPF calls this only when the
        /// value actually changes, so setting true twice adds the item once. Items with no Tree, or
        /// whose tree has no list, are not tracked anywhere.
        /// </summary>
        private static void OnIsItemSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var genetecTreeItem = d as GenetecTreeItem;

            if (genetecTreeItem is null)
            {
                return;
            }

            var genetecTree = genetecTreeItem.Tree;
            if (genetecTree != null)
            {
                var selectedItems = genetecTree.SelectedItems;
                if (selectedItems != null)
                {
                    if (GetIsItemSelected(genetecTreeItem))
                    {
                        selectedItems.Add(genetecTreeItem);
                    }
                    else
                    {
                        selectedItems.Remove(genetecTreeItem);
                    }
                }
            }
        }

        /// <summary>
        /// Walks visual parents until it reaches a TreeView, returning null if there is none.
        /// </summary>
        private static TreeView FindTreeView(DependencyObject dependencyObject)
        {
            if (dependencyObject == null)
            {
                return null;
            }

            if (dependencyObject is TreeView)
            {
                return dependencyObject as TreeView;
            }
            else
            {
                return FindTreeView(VisualTreeHelper.GetParent(dependencyObject));
            }
        }

        /// <summary>
        /// Private dependency property that the constructor points at m_selectedItems. Static
        /// callbacks reach the tree's list through it via an item's Tree.
        /// </summary>
        private static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(IList<GenetecTreeItem>), typeof(GenetecTree),
            new PropertyMetadata());

        private IList<GenetecTreeItem> SelectedItems
        {
            get { return (IList<GenetecTreeItem>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        /// <summary>
        /// Attached to the tree, it is the anchor item for Shift ranges. It is set by single clicks
        /// and by the first Ctrl selection.
        /// </summary>
        private static readonly DependencyProperty StartItemProperty =
            DependencyProperty.RegisterAttached("StartItem", typeof(GenetecTreeItem), typeof(GenetecTree));
        private static GenetecTreeItem GetStartItem(GenetecTree element)
        {
            return (GenetecTreeItem)element.GetValue(StartItemProperty);
        }
        private static void SetStartItem(GenetecTree element, GenetecTreeItem value)
        {
            element.SetValue(StartItemProperty, value);
        }

        /// <summary>
        /// Ctrl+click toggles the clicked item. The anchor is set only if none exists and the item
        /// became selected. If an anchor exists and the toggle leaves nothing selected, the anchor
        /// is cleared. Finally all descendants take the item's new state, so Ctrl-clicking a group
        /// toggles the whole subtree.
        /// </summary>
        private static void SelectMultipleItemsRandomly(GenetecTreeItem genetecTreeItem)
        {
            if (genetecTreeItem == null)
            {
                return;
            }

            if (genetecTreeItem.Tree == null)
            {
                return;
            }

            SetIsItemSelected(genetecTreeItem, GetIsItemSelected(genetecTreeItem) == false);

            if (GetStartItem(genetecTreeItem.Tree) == null)
            {
                if (GetIsItemSelected(genetecTreeItem))
                {
                    SetStartItem(genetecTreeItem.Tree, genetecTreeItem);
                }
            }
            else
            {
                // Example with a leaf A and nothing selected: Ctrl-click on A selects it and makes
                // it the anchor. Ctrl-click on A again deselects it, the list is empty here, and
                // the anchor is reset.
                var tree = genetecTreeItem.Tree;

                // Reset the starting point if all items are deselected.
                if (tree.SelectedItems.Count == 0)
                {
                    SetStartItem(tree, null);
                }
            }

            SetSelectAllItems(null, genetecTreeItem, GetIsItemSelected(genetecTreeItem));
        }

        /// <summary>
        /// Shift+click first clears everything, then selects every item between the anchor and the
        /// clicked item in depth-first order, each together with its descendants. Nothing happens
        /// without an anchor. Shift-clicking the anchor itself acts as a plain click.
        /// </summary>
        private static void SelectMultipleItemsContinuously(GenetecTreeItem genetecTreeItem)
        {
            if (genetecTreeItem.Tree == null)
            {
                return;
            }

            var genetecTree = genetecTreeItem.Tree;
            var startItem = GetStartItem(genetecTree);

            if (startItem != null)
            {
                if (startItem == genetecTreeItem)
                {
                    SelectSingleItem(genetecTreeItem);
                    return;
                }

                ICollection<GenetecTreeItem> allItems = new List<GenetecTreeItem>();
                GetAllItems(genetecTree, null, allItems);

                SetSelectAllItems(genetecTree, null, false);

                // Flips on reaching either endpoint, so the range works whichever endpoint comes
                // first. Example with order A, A1, B, C, anchor A1 and a click on C: A1 turns the
                // flag on and is selected, B is selected, and C turns it off but is still
                // selected. A stays unselected.
                var isSelectableRange = false;

                foreach (var item in allItems)
                {
                    if (item == genetecTreeItem || item == startItem)
                    {
                        isSelectableRange = !isSelectableRange;

                        SetIsItemSelected(item, true);
                        // The value read back is true after the line above, so the descendants of
                        // each endpoint are selected too.
                        SetSelectAllItems(item, GetIsItemSelected(item));
                    }
                    else if (isSelectableRange)
                    {
                        SetIsItemSelected(item, true);
                        SetSelectAllItems(item, GetIsItemSelected(item));
                    }
                }
            }
        }

        /// <summary>
        /// Collects every item in depth-first pre-order, each item before its descendants: roots in
        /// Items order, children in ChildrenView order. A tree or a null tree chooses the starting
        /// point the same way as in SetSelectAllItems.
        /// </summary>
        private static void GetAllItems(GenetecTree genetecTree, GenetecTreeItem genetecTreeItem, ICollection<GenetecTreeItem> allItems)
        {
            if (genetecTree != null)
            {
                for (var i = 0; i < genetecTree.Items.Count; i++)
                {
                    var item = genetecTree.Items[i];

                    if (item is null)
                    {
                        continue;
                    }

                    allItems.Add(item);

                    GetAllItems(null, item, allItems);
                }
            }
            else
            {
                foreach (var item in genetecTreeItem.ChildrenView)
                {
                    var childItem = item as GenetecTreeItem;

                    if (childItem is null)
                    {
                        continue;
                    }

                    allItems.Add(childItem);
                    GetAllItems(null, childItem, allItems);
                }
            }
        }

        /// <summary>
        /// Compares the copied set with the live list. Equal counts with every new item found in
        /// the old set means no change and no event. Example: a selection of {A, B} replaced by {A,
        /// C} has matching counts, but C is missing from the old set, so the event fires.
        /// </summary>
        private static void RaiseSelectedItemsChangedEvent(HashSet<GenetecTreeItem> oldValue, GenetecTree genetecTree)
        {
            var newValue = genetecTree.SelectedItems;

            if (oldValue.Count == newValue.Count)
            {
                var isChange = false;

                foreach (var item in newValue)
                {
                    if (oldValue.Contains(item) == false)
                    {
                        isChange = true;
                        break;
                    }
                }

                if (isChange == false)
                {
                    return;
                }
            }

            // OldValue is a fresh List of the copy. NewValue is the tree's own list, which later
            // clicks keep changing.
            var eventArgs = new RoutedPropertyChangedEventArgs<object>(oldValue.ToList(), newValue);
            eventArgs.RoutedEvent = SelectedItemsChangedEvent;
            genetecTree.RaiseEvent(eventArgs);
        }

        /// <summary>
        /// The constructor sets this to false as a local value, so instances start uncheckable
        /// despite the registered default of true.
        /// </summary>
        public static readonly DependencyProperty IsCheckableProperty =
            DependencyProperty.Register("IsCheckable", typeof(bool),
            typeof(GenetecTree), new PropertyMetadata(true));

        public bool IsCheckable
        {
            get { return (bool)GetValue(IsCheckableProperty); }
            set { SetValue(IsCheckableProperty, value); }
        }

        public static readonly DependencyProperty ShowConnectionStatusProperty =
            DependencyProperty.Register("ShowConnectionStatus", typeof(bool), typeof(GenetecTree),
                new PropertyMetadata(false));

        public bool ShowConnectionStatus
        {
            get { return (bool)GetValue(ShowConnectionStatusProperty); }
            set { SetValue(ShowConnectionStatusProperty, value); }
        }

        /// <summary>
        /// Read-only view over m_rootItems. Roots added to m_rootItems appear here.
        /// </summary>
        public ReadOnlyObservableCollection<GenetecTreeItem> Items { get; private set; }
        /// <summary>
        /// Guid of the last GenetecTreeItem chosen through the TreeView's own selection. It keeps
        /// its value when that selection becomes something that is not a GenetecTreeItem.
        /// </summary>
        public Guid SelectedItem
        {
            get { return (Guid)GetValue(SelectedItemPropertyKey.DependencyProperty); }
            private set { SetValue(SelectedItemPropertyKey, value); }
        }

        /// <summary>
        /// Walks every root and its descendants and returns the Guids of checked items. The HashSet
        /// keeps each Guid once, even when the same entity appears at several places.
        /// </summary>
        public ICollection<Guid> CheckedItems
        {
            get
            {
                var result = new HashSet<Guid>();
                foreach (var item in m_rootItems)
                {
                    GetCheckedItems(item, result);
                }
                return result;
            }
        }

        /// <summary>
        /// Guids of the items in the custom multi-selection list, with duplicates removed the same
        /// way.
        /// </summary>
        public ICollection<Guid> SelectedItemGuidList
        {
            get
            {
                var result = new HashSet<Guid>(m_selectedItems.Count);

                foreach (var item in m_selectedItems)
                {
                    GetSelectedItems(item, result);
                }

                return result;
            }
        }

        /// <summary>
        /// Current search mode
        /// </summary>
        public bool IsSearchMode
        {
            get; set;
        }

        /// <summary>
        /// Search keyword
        /// </summary>
        public string SearchKeyword
        {
            get
            {
                return (string)GetValue(SearchKeywordProperty);
            }
            set
            {
                SetValue(SearchKeywordProperty, value);
            }
        }
        /// <summary>
        /// Defaults to an empty string. The search code calls ToUpper on it.
        /// </summary>
        public static readonly DependencyProperty SearchKeywordProperty =
        DependencyProperty.Register("SearchKeyword", typeof(string), typeof(GenetecTree),
            new PropertyMetadata(""));
        /// <summary>
        /// Visible on the search button
        /// </summary>
        public bool IsVisibleSearchBtn
        {
            get
            {
                return (bool)GetValue(IsVisibleSearchBtnProperty);
            }
            set
            {
                SetValue(IsVisibleSearchBtnProperty, value);
            }
        }
        public static readonly DependencyProperty IsVisibleSearchBtnProperty =
        DependencyProperty.Register("IsVisibleSearchBtn", typeof(bool), typeof(GenetecTree),
            new PropertyMetadata(true));
        /// <summary>
        /// Set to true by TextBox_TextChanged and to false there or by ShowDefaultTree.
        /// TextBox_KeyUp ignores Enter and Escape while it is false.
        /// </summary>
        public bool IsVisibleSearchBtnArea
        {
            get
            {
                return (bool)GetValue(IsVisibleSearchBtnAreaPropertyKey.DependencyProperty);
            }
            private set
            {
                SetValue(IsVisibleSearchBtnAreaPropertyKey, value);
            }
        }
        private static readonly DependencyPropertyKey IsVisibleSearchBtnAreaPropertyKey =
            DependencyProperty.RegisterReadOnly("IsVisibleSearchBtnArea",
                                                typeof(bool), typeof(GenetecTree),
                                                new PropertyMetadata(false));
        #region Public implementation
        /// <summary>
        /// Set by Initialize. It is also the engine whose events SubscribeSdk and UnsubscribeSdk
        /// attach and detach.
        /// </summary>
        protected IEngine m_sdkEngine { get; set; }
        /// <summary>
        /// Passed to LoadTree when searching and when resetting. A LoadTree after log on or log off
        /// receives null instead.
        /// </summary>
        public AICameraCommon.PluginConfig m_pluginConfig;
        public event EventHandler SelectedItemChanged;
        public event EventHandler ItemCheckedChanged;
        protected readonly ObservableCollection<GenetecTreeItem> m_rootItems = new ObservableCollection<GenetecTreeItem>();
        /// <summary>
        /// Maps an entity Guid to every item showing that entity, since one entity can appear under
        /// several parents. Used to find the items to Update on SDK invalidation.
        /// </summary>
        private readonly Dictionary<Guid, List<GenetecTreeItem>> m_items = new Dictionary<Guid, List<GenetecTreeItem>>();
        /// <summary>
        /// Backing list of the custom selection. Static code reaches it through SelectedItems, and
        /// the IsItemSelected callback keeps it in step.
        /// </summary>
        private readonly List<GenetecTreeItem> m_selectedItems = new List<GenetecTreeItem>();
        private bool m_isDragging;
        private Point m_lastMouseDown;

        protected abstract TreeView TreeView { get; }

        /// <summary>
        /// Sets up Items and SelectedItems before any item exists, since item selection callbacks
        /// read Tree.SelectedItems.
        /// </summary>
        public GenetecTree()
        {
            IsCheckable = false;
            Items = new ReadOnlyObservableCollection<GenetecTreeItem>(m_rootItems);
            SelectedItems = m_selectedItems;
        }
        public void Dispose()
        {
            UnsubscribeSdk();
        }
        /// <summary>
        /// Throws on a null engine. It only subscribes to login and invalidation events and does
        /// not load the tree itself.
        /// </summary>
        public void Initialize(IEngine sdkEngine)
        {
            if (sdkEngine == null)
            {
                throw new ArgumentNullException("sdkEngine");
            }
            m_sdkEngine = sdkEngine;
            SubscribeSdk();
        }
        /// <summary>
        /// Reloads the tree with IsSearchMode set, then drops root items left with no children,
        /// removing each from the Guid map and from the roots. It iterates a copy because removing
        /// from m_rootItems while enumerating it would throw.
        /// </summary>
        public void Search()
        {
            IsSearchMode = true;
            LoadTree(m_pluginConfig);
            List<GenetecTreeItem> tempRootItems = m_rootItems.ToList();
            foreach (var item in tempRootItems)
            {
                if (item.Children.Count == 0)
                {
                    RemoveItem(item);
                    m_rootItems.Remove(item);
                }
            }
        }
        /// <summary>
        /// Returns whether the item or any descendant matches SearchKeyword, ignoring case, pruning
        /// the subtree on the way. Children are searched first, so pruning runs bottom-up, and they
        /// are iterated from a copy because the loop removes from the collection. A child whose
        /// subtree has no match is removed when the item's ContainsSearchStr is false; when it is
        /// true, the child is kept but collapsed.
        /// </summary>
        public virtual bool SearchRecursiveFrom(GenetecTreeItem item)
        {
            bool containsSearch = item.Name.ToUpper().Contains(SearchKeyword.ToUpper());
            if (item.Children.Count == 0)
            {
                return containsSearch;
            }
            bool result = false;
            List<GenetecTreeItem> tempItemChildren = item.Children.ToList();
            foreach (GenetecTreeItem subItem in tempItemChildren)
            {
                // Example with keyword "lobby": parent "Floor 1", with ContainsSearchStr false,
                // and leaf children "Lobby cam" and "Stairs cam". The first child is kept, the
                // second is removed from the map and the children, and the call returns true.
                bool containsSearchSubItem = SearchRecursiveFrom(subItem);
                // If parent doesn't contain search and sub doesn't
                if (item.ContainsSearchStr == false && containsSearchSubItem == false)
                {
                    // Remove all non matching child
                    RemoveItem(subItem);
                    item.RemoveFromChildren(subItem);
                }
                else if (item.ContainsSearchStr == true && containsSearchSubItem == false)
                {
                    // parent contains search str, collapse the non-matching child
                    subItem.IsExpanded = false;
                }
                // Becomes true at the first matching child and then stays true.
                if (result == false)
                {
                    result = containsSearchSubItem;
                }
            }
            return result || containsSearch;
        }
        public abstract void LoadTree(AICameraCommon.PluginConfig pluginConfig);
        #endregion
        /// <summary>
        /// Entity changes from the SDK arrive off the UI thread. Matching items are gathered and
        /// updated on the dispatcher, where the tree also changes its item map, since the items
        /// are DependencyObjects bound to the UI thread.
        /// </summary>
        protected virtual void OnEngineEntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs e)
        {
            Dispatcher?.BeginInvoke(
                new Action(() =>
                {
                    var items = new List<GenetecTreeItem>();
                    // An entity with no tree items is skipped. One that maps to several items adds
                    // all of them.
                    foreach (var item in e.Entities)
                    {
                        if (m_items.TryGetValue(item.EntityGuid, out List<GenetecTreeItem> genetecItems))
                        {
                            items.AddRange(genetecItems);
                        }
                    }
                    foreach (var item in items)
                    {
                        item.Update();
                    }
                }));
        }
        /// <summary>
        /// Handler for the TreeView's own selection change. If the new TreeView selection is not a
        /// GenetecTreeItem, SelectedItem keeps its previous Guid, but SelectedItemChanged is still
        /// raised.
        /// </summary>
        protected virtual void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var item = TreeView.SelectedItem as GenetecTreeItem;
            if (item != null)
            {
                SelectedItem = item.Guid;
            }
            OnSelectedItemChanged(SelectedItem);
        }

        protected void OnTreeViewItemMouseDown(object sender, MouseEventArgs e)
        {
            // Stores the press position relative to the element that raised the event.
            m_lastMouseDown = e.GetPosition((IInputElement)sender);
        }

        protected void OnTreeViewItemMouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Hides the search area only when not in search mode and the keyword is empty. While a
        /// search result is shown, clearing the text keeps the area visible. Any other change shows
        /// the search button again.
        /// </summary>
        protected void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsSearchMode == false && String.IsNullOrEmpty(SearchKeyword) == true)
            {
                IsVisibleSearchBtnArea = false;
                return;
            }
            IsVisibleSearchBtn = true;
            IsVisibleSearchBtnArea = true;
        }
        protected void Image_MouseDownSearch(object sender, MouseButtonEventArgs e)
        {
            ShowSearchTree();
        }
        protected void Image_MouseDownClear(object sender, MouseButtonEventArgs e)
        {
            ShowDefaultTree();
        }
        /// <summary>
        /// Enter searches only while both the area and the search button are visible.
        /// ShowSearchTree hides the button, so a second Enter does nothing until the text changes.
        /// Escape restores the full tree whenever the area is shown.
        /// </summary>
        protected void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (IsVisibleSearchBtnArea == false || IsVisibleSearchBtn == false)
                {
                    return;
                }
                ShowSearchTree();
            }
            else if (e.Key == Key.Escape)
            {
                if (IsVisibleSearchBtnArea == false)
                {
                    return;
                }
                ShowDefaultTree();
            }
        }
        #region Internal virtual
        /// <summary>
        /// Raises SelectedItemChanged. The Guid argument is not passed on to handlers.
        /// </summary>
        private void OnSelectedItemChanged(Guid item)
        {
            SelectedItemChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Items call this only for check changes not made through InheritCheck. The item argument
        /// is not passed on to handlers.
        /// </summary>
        private void OnItemCheckedChanged(GenetecTreeItem item)
        {
            ItemCheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Logging off and logging on both rebuild the tree through LoadTree with a null config.
        /// </summary>
        private void OnEngineLoggedOff(object sender, LoggedOffEventArgs e)
        {
            LoadTree(null);
        }
        private void OnEngineLoggedOn(object sender, LoggedOnEventArgs e)
        {
            LoadTree(null);
        }
        #endregion
        #region Private implementation
        /// <summary>
        /// An empty keyword behaves like clearing. After either path the search button is hidden;
        /// after a search the area stays visible.
        /// </summary>
        private void ShowSearchTree()
        {
            if (String.IsNullOrEmpty(SearchKeyword) == true)
            {
                ShowDefaultTree();
            }
            else
            {
                Search();
            }
            IsVisibleSearchBtn = false;
        }
        /// <summary>
        /// Leaves search mode, empties the keyword, rebuilds the full tree with the stored config,
        /// then hides the search area.
        /// </summary>
        private void ShowDefaultTree()
        {
            IsSearchMode = false;
            SearchKeyword = String.Empty;
            LoadTree(m_pluginConfig);
            IsVisibleSearchBtnArea = false;
        }
        /// <summary>
        /// Registers the item under its Guid. Adding the same item twice lists it twice.
        /// </summary>
        internal void AddItem(GenetecTreeItem item)
        {
            GetItemList(item.Guid).Add(item);
        }
        /// <summary>
        /// Empties the whole Guid map and leaves m_rootItems as it is.
        /// </summary>
        internal void ClearItems()
        {
            m_items.Clear();
        }
        /// <summary>
        /// Removes only this item, not its descendants, and keeps an empty list under the Guid when
        /// it was the last one.
        /// </summary>
        internal void RemoveItem(GenetecTreeItem item)
        {
            GetItemList(item.Guid).Remove(item);
        }
        /// <summary>
        /// Returns the live list for id, creating and storing an empty one for an unknown id, so
        /// the result is never null.
        /// </summary>
        internal List<GenetecTreeItem> GetItem(Guid id)
        {
            return GetItemList(id);
        }
        /// <summary>
        /// Resets the Shift anchor and empties the selection list.
        /// </summary>
        protected void ClearSelectedItems()
        {
            SetStartItem(this, null);
            m_selectedItems.Clear();
        }
        /// <summary>
        /// Pre-order walk: adds the item's Guid when it is checked, then recurses into each child
        /// in ChildrenView.
        /// </summary>
        private static void GetCheckedItems(GenetecTreeItem item, ICollection<Guid> checkedItems)
        {
            if (item.IsChecked)
            {
                checkedItems.Add(item.Guid);
            }

            if (item.ChildrenView != null)
            {
                foreach (var child in item.ChildrenView)
                {
                    GetCheckedItems((GenetecTreeItem)child, checkedItems);
                }
            }
        }

        /// <summary>
        /// Adds only this item's Guid; descendants are not visited.
        /// </summary>
        private void GetSelectedItems(GenetecTreeItem item, ICollection<Guid> selectedItems)
        {
            selectedItems.Add(item.Guid);
        }

        /// <summary>
        /// Lookup that inserts an empty list on a miss, shared by AddItem, RemoveItem and GetItem.
        /// </summary>
        private List<GenetecTreeItem> GetItemList(Guid id)
        {
            List<GenetecTreeItem> items;
            if (m_items.ContainsKey(id))
            {
                items = m_items[id];
            }
            else
            {
                items = new List<GenetecTreeItem>();
                m_items.Add(id, items);
            }
            return items;
        }

        /// <summary>
        /// Attaches the log on, log off and invalidation handlers, and does nothing without an
        /// engine.
        /// </summary>
        private void SubscribeSdk()
        {
            if (m_sdkEngine != null)
            {
                m_sdkEngine.LoginManager.LoggedOn += OnEngineLoggedOn;
                m_sdkEngine.LoginManager.LoggedOff += OnEngineLoggedOff;
                m_sdkEngine.EntitiesInvalidated += OnEngineEntitiesInvalidated;
            }
        }
        /// <summary>
        /// Detaches the same three handlers. Dispose calls this.
        /// </summary>
        private void UnsubscribeSdk()
        {
            if (m_sdkEngine != null)
            {
                m_sdkEngine.LoginManager.LoggedOn -= OnEngineLoggedOn;
                m_sdkEngine.LoginManager.LoggedOff -= OnEngineLoggedOff;
                m_sdkEngine.EntitiesInvalidated -= OnEngineEntitiesInvalidated;
            }
        }
        #endregion
        #region Nested types
        /// <summary>
        /// Bindable node for one entity in the tree. Subclasses set Guid, Name, Icon and
        /// Description and implement Update and ApplySearching. Check state flows from parent to
        /// children. Selection is tracked by the outer class's attached IsItemSelected property on
        /// each node.
        /// </summary>
        public abstract class GenetecTreeItem : DependencyObject
        {
            public static readonly DependencyProperty IsCheckableProperty =
      DependencyProperty.Register("IsCheckable", typeof(bool), typeof(GenetecTreeItem),
      new PropertyMetadata(false, OnPropertyIsCheckableChanged));
            public static readonly DependencyProperty IsCheckedProperty =
                DependencyProperty.Register("IsChecked", typeof(bool), typeof(GenetecTreeItem),
                new PropertyMetadata(false, OnPropertyIsCheckedChanged));
            public static readonly DependencyProperty IsExpandedProperty =
                DependencyProperty.Register("IsExpanded", typeof(bool), typeof(GenetecTreeItem),
                new PropertyMetadata(false, OnPropertyIsExpandedChanged));

            /// <summary>
            /// Each change re-derives ConnectionStatusImage and ConnectionStatusTooltipMessage.
            /// </summary>
            public static readonly DependencyProperty ConnectionStatusProperty =
                DependencyProperty.Register("ConnectionStatus", typeof(CameraConnectionStatus), typeof(GenetecTreeItem),
                new PropertyMetadata(CameraConnectionStatus.None, OnPropertyConnectionStatusChanged));

            private static readonly DependencyPropertyKey DescriptionPropertyKey = DependencyProperty.RegisterReadOnly("Description",
                typeof(string), typeof(GenetecTreeItem), new PropertyMetadata());
            /// <summary>
            /// Registered under the name IsRedFontColor, which matches the CLR property below. Only
            /// code in this class can write it through the key.
            /// </summary>
            private static readonly DependencyPropertyKey FontColorPropertyKey = DependencyProperty.RegisterReadOnly("IsRedFontColor",
                typeof(bool), typeof(GenetecTreeItem), new PropertyMetadata());
            private static readonly DependencyPropertyKey IconPropertyKey = DependencyProperty.RegisterReadOnly("Icon",
                typeof(ImageSource), typeof(GenetecTreeItem), new PropertyMetadata(null));
            private static readonly DependencyPropertyKey NamePropertyKey = DependencyProperty.RegisterReadOnly("Name",
                typeof(string), typeof(GenetecTreeItem), new PropertyMetadata());
            private static readonly DependencyPropertyKey ConnectionStatusImagePropertyKey = DependencyProperty.RegisterReadOnly("ConnectionStatusImage",
                typeof(ImageSource), typeof(GenetecTreeItem), new PropertyMetadata(null));
            private static readonly DependencyPropertyKey ConnectionStatusTooltipMessagePropertyKey = DependencyProperty.RegisterReadOnly("ConnectionStatusTooltipMessage",
                typeof(string), typeof(GenetecTreeItem), new PropertyMetadata(null));

            protected readonly IEngine m_sdkEngine;
            protected readonly PluginConfig m_pluginConfig;
            /// <summary>
            /// The item's own child list. Children and ChildrenView both wrap this same collection,
            /// so any change shows in both.
            /// </summary>
            public readonly ObservableCollection<GenetecTreeItem> m_children = new ObservableCollection<GenetecTreeItem>();
            /// <summary>
            /// True only while InheritCheck copies the parent's state, so OnIsCheckedChanged can
            /// tell that the change was not made directly.
            /// </summary>
            private bool m_internalCheck;
            public abstract void ApplySearching();
            public abstract void Update();
            /// <summary>
            /// Shorthand for a root item: no parent and not checkable.
            /// </summary>
            internal GenetecTreeItem(IEngine sdkEngine, PluginConfig pluginConfig, GenetecTree tree, bool isStartNode)
                : this(sdkEngine, pluginConfig, tree, null, false, isStartNode)
            {
            }
            /// <summary>
            /// Throws on a null engine before any state is set.
            /// </summary>
            internal GenetecTreeItem(IEngine sdkEngine, PluginConfig pluginConfig, GenetecTree tree, GenetecTreeItem parent, bool bCheckable, bool isStartNode)
            {
                if (sdkEngine == null)
                {
                    throw new ArgumentNullException("sdkEngine");
                }
                Children = new ReadOnlyObservableCollection<GenetecTreeItem>(this.m_children);
                ChildrenView = new ListCollectionView(this.m_children);
                m_sdkEngine = sdkEngine;
                m_pluginConfig = pluginConfig;
                Tree = tree;
                Parent = parent;
                IsCheckable = bCheckable;
            }
            /// <summary>
            /// Leaves Children, ChildrenView and Tree null and the engine unset.
            /// </summary>
            public GenetecTreeItem()
            {
            }
            public ReadOnlyObservableCollection<GenetecTreeItem> Children { get; private set; }
            public ICollectionView ChildrenView { get; private set; }
            public string Description
            {
                get { return (string)GetValue(DescriptionPropertyKey.DependencyProperty); }
                protected set { SetValue(DescriptionPropertyKey, value); }
            }

            public bool IsRedFontColor
            {
                get { return (bool)GetValue(FontColorPropertyKey.DependencyProperty); }
                set { SetValue(FontColorPropertyKey, value); }
            }
            public Guid Guid { get; protected set; }

            public bool IsCheckable
            {
                get { return (bool)GetValue(IsCheckableProperty); }
                set { SetValue(IsCheckableProperty, value); }
            }

            public bool IsChecked
            {
                get { return (bool)GetValue(IsCheckedProperty); }
                set { SetValue(IsCheckedProperty, value); }
            }

            public bool IsExpanded
            {
                get { return (bool)GetValue(IsExpandedProperty); }
                set { SetValue(IsExpandedProperty, value); }
            }

            public CameraConnectionStatus ConnectionStatus
            {
                get { return (CameraConnectionStatus)GetValue(ConnectionStatusProperty); }
                set { SetValue(ConnectionStatusProperty, value); }
            }

            public string Name
            {
                get { return (string)GetValue(NamePropertyKey.DependencyProperty); }
                protected set { SetValue(NamePropertyKey, value); }
            }
            public ImageSource Icon
            {
                get { return (ImageSource)GetValue(IconPropertyKey.DependencyProperty); }
                protected set { SetValue(IconPropertyKey, value); }
            }
            public ImageSource ConnectionStatusImage
            {
                get { return (ImageSource)GetValue(ConnectionStatusImagePropertyKey.DependencyProperty); }
                private set { SetValue(ConnectionStatusImagePropertyKey, value); }
            }
            public string ConnectionStatusTooltipMessage
            {
                get { return (string)GetValue(ConnectionStatusTooltipMessagePropertyKey.DependencyProperty); }
                private set { SetValue(ConnectionStatusTooltipMessagePropertyKey, value); }
            }


            /// Gets or sets the parent item.
            public GenetecTreeItem Parent
            {
                get;
                set;
            }

            /// Gets the tree who contains the item.
            public GenetecTree Tree
            {
                get;
                private set;
            }
            public bool ContainsSearchStr { get; set; }

            #region Private statics

            /// <summary>
            /// Computed once per type. The pack URI for the warning image uses the executing
            /// assembly's name, with a fixed name as fallback, and the disconnected tooltip text is
            /// read once from the localization instance.
            /// </summary>
            private static readonly string s_appName = Assembly.GetExecutingAssembly() != null ? Assembly.GetExecutingAssembly().GetName().Name : "AICameraClient";
            private static readonly ImageSource s_warning = new BitmapImage(new Uri("pack://application:,,,/" + s_appName + ";component/Image/HTWListWarning.png"));
            private static readonly string s_disconnectedTooltipMessage = AICameraClient.Localization.Language.GetInstance().GetText("IDS_CMS_DISCONNECTED");
            #endregion

            #region Properties changed callbacks
            private static void OnPropertyIsCheckableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                var item = d as GenetecTreeItem;
                item?.OnIsCheckableChanged();
            }

            private static void OnPropertyIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                var item = d as GenetecTreeItem;
                item?.OnIsCheckedChanged();
            }

            private static void OnPropertyIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                var item = d as GenetecTreeItem;
                item?.OnIsExpandedChanged();
            }

            /// <summary>
            /// Updates the icon first, then the tooltip. Both use the same status mapping.
            /// </summary>
            private static void OnPropertyConnectionStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                ChangeConnectionStatusImage(d, e);
                ChangeConnectionStatusTooltipMessage(d, e);
            }

            /// <summary>
            /// Only the two AnotherServer statuses map to the warning icon; every other value
            /// leaves no icon. An exception while casting or assigning also leaves no icon.
            /// </summary>
            private static void ChangeConnectionStatusImage(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                var item = d as GenetecTreeItem;
                if (item is null)
                {
                    return;
                }
                try
                {
                    if (e.NewValue is null)
                    {
                        item.ConnectionStatusImage = null;
                        return;
                    }
                    var status = (CameraConnectionStatus)e.NewValue;

                    ImageSource image = null;
                    switch (status)
                    {
                        case CameraConnectionStatus.AnotherServerLaunching:
                        case CameraConnectionStatus.AnotherServerCommunicationError:
                            image = s_warning;
                            break;
                    }
                    item.ConnectionStatusImage = image;
                }
                catch (Exception)
                {
                    item.ConnectionStatusImage = null;
                }
            }

            /// <summary>
            /// Same mapping as the icon: the two AnotherServer statuses get the localized
            /// disconnected text, and all others get null.
            /// </summary>
            private static void ChangeConnectionStatusTooltipMessage(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                var item = d as GenetecTreeItem;
                if (item is null)
                {
                    return;
                }
                try
                {
                    if (e.NewValue is null)
                    {
                        item.ConnectionStatusTooltipMessage = null;
                        return;
                    }
                    var status = (CameraConnectionStatus)e.NewValue;

                    string message = null;
                    switch (status)
                    {
                        case CameraConnectionStatus.AnotherServerLaunching:
                        case CameraConnectionStatus.AnotherServerCommunicationError:
                            message = s_disconnectedTooltipMessage;
                            break;
                    }
                    item.ConnectionStatusTooltipMessage = message;
                }
                catch (Exception)
                {
                    item.ConnectionStatusTooltipMessage = null;
                }
            }
            #endregion

            #region Property value handling
            private void OnIsCheckableChanged()
            {
            }

            /// <summary>
            /// Pushes the new state down to each direct child, and each child's own callback pushes
            /// it further, so a check reaches the whole subtree. WPF skips the callback for a child
            /// whose value already matches, which stops the push at that child. Only the item
            /// changed directly notifies the tree, because children change with m_internalCheck
            /// set.
            /// </summary>
            private void OnIsCheckedChanged()
            {
                foreach (var child in m_children)
                {
                    child.InheritCheck();
                }
                if (m_internalCheck == false)
                {
                    Tree.OnItemCheckedChanged(this);
                }
            }

            /// <summary>
            /// Only the change to collapsed does anything; expanding needs no work here.
            /// </summary>
            private void OnIsExpandedChanged()
            {
                if (IsExpanded == false)
                {
                    Collapse();
                }
            }


            public void Collapse()
            {
            }

            /// <summary>
            /// Does nothing on an empty list, and removing an item that is not a child leaves the
            /// list unchanged. It does not touch the tree's Guid map; SearchRecursiveFrom calls
            /// RemoveItem for that.
            /// </summary>
            public void RemoveFromChildren(GenetecTreeItem item)
            {
                if (m_children == null || m_children.Count == 0)
                {
                    return;
                }
                m_children.Remove(item);
            }
            protected virtual int StringNumberCompare(String x, String y)
            {
                // The capturing group makes Regex.Split keep each digit run as its own element. A
                // split that takes longer than 500 ms throws RegexMatchTimeoutException.
                var pattern = "(\\d+)";
                var xArray = System.Text.RegularExpressions.Regex.Split(x, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(500));
                var yArray = System.Text.RegularExpressions.Regex.Split(y, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(500));

                var result = 0;

                // Walks segment pairs from Regex.Split on digit runs, comparing runs as integers
                // and text ordinally. Example: "Cam10" vs "Cam9" splits to ["Cam","10",""] and
                // ["Cam","9",""]; "Cam" ties, then 10 > 9 gives 1. The loop bound is the larger
                // segment count, and the segment-count check ends it once either split array runs
                // out.
                for (int count = Math.Max(xArray.Length, yArray.Length), i = 0; i < count; i++)
                {
                    // Example: "Cam" vs "Cam1" splits to ["Cam"] and ["Cam","1",""]. After "Cam"
                    // ties, x has run out, and the longer array sorts after, giving -1.
                    if (xArray.Length < i + 1 || yArray.Length < i + 1)
                    {
                        result = xArray.Length > yArray.Length ? 1 : xArray.Length < yArray.Length ? -1 : 0;
                        break;
                    }

                    int xNum, yNum;
                    // A digit run too long for int fails TryParse and falls through to the text
                    // comparison below, as do empty segments.
                    if (int.TryParse(xArray[i], out xNum) == true
                        && int.TryParse(yArray[i], out yNum) == true)
                    {
                        if (xNum == yNum)
                        {
                            continue;
                        }

                        result = xNum > yNum ? 1 : -1;
                        break;
                    }

                    // String.Compare with two arguments uses the current culture and is
                    // case-sensitive.
                    result = String.Compare(xArray[i], yArray[i]);

                    if (result != 0)
                    {
                        break;
                    }
                }
                return result;
            }
            /// <summary>
            /// Copies the parent's IsChecked with m_internalCheck raised, so the resulting callback
            /// skips the tree notification. The finally block lowers the flag even if a handler
            /// throws. A root item has no parent and keeps its state.
            /// </summary>
            protected virtual void InheritCheck()
            {
                if (Parent != null)
                {
                    try
                    {
                        m_internalCheck = true;
                        IsChecked = Parent.IsChecked;
                    }
                    finally
                    {
                        m_internalCheck = false;
                    }
                }
            }
            /// <summary>
            /// Copies the parent's attached selection flag, which in turn adds or removes this item
            /// in the tree's selection list.
            /// </summary>
            protected virtual void InheritSelect()
            {
                if (Parent != null)
                {
                    var isSelected = GetIsItemSelected(Parent);
                    SetIsItemSelected(this, isSelected);
                }
            }
            #endregion
        }
        #endregion
        #region Dependency properties: SelectedItem (Guid)
        /// <summary>
        /// Read-only key behind SelectedItem, so only this class can set its value.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedItemPropertyKey =
            DependencyProperty.RegisterReadOnly("SelectedItem", typeof(Guid),
            typeof(GenetecTree), new PropertyMetadata(default(Guid)));
        #endregion
        #endregion
        #endregion
    }
}
