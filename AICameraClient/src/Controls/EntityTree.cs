/*
 * A tree control that shows the activated cameras of a plugin configuration under one root item
 * for the system configuration. OnApplyTemplate finds the template's search box, search and clear
 * images and tree view, and hooks their events. LoadTree rebuilds all items on the dispatcher from
 * the configuration's activated camera list, keeps only entities whose type is in EntityFilter,
 * and reapplies a running search. Each EntityItem takes its name and icon from its SDK entity in
 * Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AICameraClient.Helper;
using AICameraCommon;
using Genetec.Sdk;

namespace AICameraClient.Controls
{
    /// <summary>
    /// Tree of the cameras activated in the plugin configuration, under the system's root item;
    /// only entities of the types in EntityFilter are shown.
    /// </summary>
    [TemplatePart(Name = "PART_SearchTextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_SearchImage", Type = typeof(Image))]
    [TemplatePart(Name = "PART_ClearImage", Type = typeof(Image))]
    [TemplatePart(Name = "PART_TreeView", Type = typeof(TreeView))]
    public class EntityTree : GenetecTree
    {
        private TreeView m_treeView;

        public ICollection<EntityType> EntityFilter { get; set; } = new List<EntityType> { EntityType.Camera };

        protected override TreeView TreeView => m_treeView;

        public override void OnApplyTemplate()
        {
            if (Template != null)
            {
                if (Template.FindName("PART_SearchTextBox", this) is TextBox searchTextBox)
                {
                    // Each handler is detached before being attached, so applying the template
                    // again does not hook it twice.
                    searchTextBox.TextChanged -= TextBox_TextChanged;
                    searchTextBox.KeyUp -= TextBox_KeyUp;
                    searchTextBox.TextChanged += TextBox_TextChanged;
                    searchTextBox.KeyUp += TextBox_KeyUp;
                }

                if (Template.FindName("PART_SearchImage", this) is Image searchImage)
                {
                    searchImage.MouseDown -= Image_MouseDownSearch;
                    searchImage.MouseDown += Image_MouseDownSearch;
                }

                if (Template.FindName("PART_ClearImage", this) is Image clearImage)
                {
                    clearImage.MouseDown -= Image_MouseDownClear;
                    clearImage.MouseDown += Image_MouseDownClear;
                }

                // Stays null if the template has no tree view part; the base class reads it
                // through the TreeView property.
                m_treeView = Template.FindName("PART_TreeView", this) as TreeView;
                if (m_treeView != null)
                {
                    m_treeView.SelectedItemChanged -= OnSelectedItemChanged;
                    m_treeView.SelectedItemChanged += OnSelectedItemChanged;
                }
            }

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Rebuilds the tree from the configuration on the dispatcher; a null configuration leaves
        /// it empty.
        /// </summary>
        public override void LoadTree(PluginConfig pluginConfig)
        {
            // While no engine is set, the call returns without storing the configuration or
            // touching the items.
            if (m_sdkEngine == null)
            {
                return;
            }

            m_pluginConfig = pluginConfig;
            DispatcherService.Invoke(() =>
            {
                ClearSelectedItems();
                ClearItems();
                m_rootItems.Clear();
                if (pluginConfig == null)
                {
                    return;
                }

                // The root's parent is null, so the base is told it is a root and its Update uses
                // the system entity's own icon.
                var root = new EntityItem(m_sdkEngine, pluginConfig, this, SdkGuids.SystemConfiguration, null, IsCheckable);
                AddItem(root);
                foreach (var cameraInfo in pluginConfig.lstActivateCamera)
                {
                    var entity = m_sdkEngine.GetEntity(cameraInfo.Guid);
                    // Cameras that no longer resolve, or whose type is outside EntityFilter, are
                    // skipped. The root is still added when no camera remains.
                    if (entity == null || !EntityFilter.Contains(entity.EntityType))
                    {
                        continue;
                    }

                    var item = new EntityItem(m_sdkEngine, pluginConfig, this, entity.Guid, root, IsCheckable);
                    AddItem(item);
                    // Children are added before root.Update runs, so the root expands only if at
                    // least one camera passed the filter.
                    root.m_children.Add(item);
                    item.Update();
                    // Case-insensitive through upper-casing both sides; for example the keyword
                    // "door" matches "Front Door". Outside search mode this is false.
                    item.ContainsSearchStr = IsSearchMode && item.Name.ToUpper().Contains(SearchKeyword.ToUpper());
                }

                root.Update();
                if (IsSearchMode)
                {
                    // A null root name is treated as empty, which matches only an empty keyword.
                    root.ContainsSearchStr = (root.Name ?? string.Empty).ToUpper().Contains(SearchKeyword.ToUpper());
                    root.ApplySearching();
                }
                m_rootItems.Add(root);
            });
        }

        /// <summary>
        /// Hides the base GetItem and returns only the EntityItem entries for the GUID, as a new
        /// list.
        /// </summary>
        internal new List<EntityItem> GetItem(Guid id)
        {
            return base.GetItem(id).OfType<EntityItem>().ToList();
        }

        public sealed class EntityItem : GenetecTreeItem
        {
            internal EntityItem(IEngine sdkEngine, PluginConfig pluginConfig, EntityTree tree, Guid guid, EntityItem parent, bool bCheckable)
                : base(sdkEngine, pluginConfig, tree, parent, bCheckable, parent == null)
            {
                Guid = guid;
            }

            public override void ApplySearching()
            {
                Tree.SearchRecursiveFrom(this);
            }

            /// <summary>Takes the entity's current name and icon.</summary>
            public override void Update()
            {
                var entity = m_sdkEngine.GetEntity(Guid);
                // An entity that cannot be resolved keeps its previous name and icon.
                if (entity == null)
                {
                    return;
                }

                Name = entity.Name;
                // The root shows its entity's own icon; every camera row shares the video unit
                // image.
                Icon = Parent == null ? entity.GetIcon(true) : ResourceImageProvider.UnitVideoImage;
                // Camera items built by LoadTree get no children, so they stay collapsed; the root
                // expands only when it holds at least one camera.
                IsExpanded = m_children.Count > 0;
            }
        }
    }
}
